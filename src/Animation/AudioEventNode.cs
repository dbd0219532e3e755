/*
 * Animator event node that asks for the sound at clipPath to be played on the given object after
 * delay, by sending a SoundEventArgs through Game.Event.
 */
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Audio;
using Fenratro.Events;
using Fenratro.Flow;

namespace Fenratro.Animation
{
    [EventNode("播放音效")]
    public class AudioEventNode : AnimatorEventNode
    {
        /// <summary>
        /// 音效路徑
        /// </summary>
        public string clipPath = string.Empty;
        
        /// <summary>
        /// 延遲
        /// </summary>
        [InputField("延遲")]
        public float delay;
        
        [JsonIgnore]
        public AudioClip clip;

        public override void Execute()
        {
            // The parameterless form only defers to the base node; a sound is sent only by the
            // overload that receives a parent.
            base.Execute();
        }

        public override void Execute(GameObject parent)
        {
            if (!parent) return;
            var args = new SoundEventArgs
            {
                Parent = parent,
                SoundPath = clipPath,
                Delay = delay,
            };
            Game.Event.Send(args);
        }
    }
}
