/*
 * Carries a sound request: a clip or a resource path to load, the object to play it on, an
 * optional delay and the audio category.
 */
using Fenratro.Audio;
using UnityEngine;

namespace Fenratro.Events
{
    public class SoundEventArgs : System.EventArgs
    {
        public AudioClip Clip { get; set; }
        public string SoundPath { get; set; }
        public GameObject Parent { get; set; }
        public float Delay { get; set; }
        public GameAudioType Type { get; set; }
    }
}
