/*
 * MonoBehaviour holding a serialized list of audio clips, plus runtime lists of audio sources and
 * audio effect types.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Audio
{
    class AmbientAudio : MonoBehaviour
	{
		[SerializeField]
		private List<AudioClip> clips;
		private List<AudioSource> audios = new List<AudioSource>();
		private List<AudioEffectType> effects;

        private void OnEnable()
        {
            foreach(AudioSource source in audios)
			{

			}
        }
    }
}
