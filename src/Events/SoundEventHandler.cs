/*
 * Plays sounds requested through the event router, loading the clip from the resource provider
 * when only a path is given.
 */
using Fenratro.Audio;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Events
{
    public class SoundEventHandler : GlobalEventHandler<SoundEventArgs>
    {
        private IResourceProvider resource;

        public SoundEventHandler(EventRouter router, IResourceProvider resource) : base(router)
        {
            this.resource = resource;
        }

        /// <summary>
        /// Footstep sounds play 2D on the root object, and other sounds play 3D on Parent. The
        /// source's settings apply only when it is first added.
        /// </summary>
        public override void OnEvent(SoundEventArgs e)
        {
            // Requests with neither a clip nor a path do nothing.
            if (e.SoundPath.IsNullOrEmpty() && e.Clip == null)
            {
                return;
            }
            try
            {
                // A supplied Clip wins, and the path is loaded only when Clip is null.
                var clip = e.Clip ?? resource.Load<AudioClip>(e.SoundPath);
                var audioSource = (e.Type == GameAudioType.Footstep ? e.Parent?.transform.root : e.Parent.transform)
                 ?.gameObject.AddComponentIfNotExist<AudioSource>(source =>
                 {
                     source.spatialBlend = e.Type == GameAudioType.Footstep ? 0 : 1;
                     Game.Audio.SetOutput(source, e.Type == GameAudioType.Footstep ? GameAudioType.Footstep : GameAudioType.Ambient);
                 });

                // A delayed sound replaces the source's clip and plays it after Delay seconds. An
                // immediate one uses PlayOneShot, which leaves the clip field alone and can
                // overlap other sounds.
                if (e.Delay > 0f)
                {
                    audioSource.clip = clip;
                    audioSource.PlayDelayed(e.Delay);
                }
                else
                {
                    audioSource.PlayOneShot(clip);
                }
            }
            catch (System.Exception ex)
            {
                // Load or playback failures are logged rather than thrown back to the sender.
                Logger.LogError(ex);
            }
        }
    }
}
