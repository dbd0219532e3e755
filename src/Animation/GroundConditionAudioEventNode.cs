/*
 * Registers the footstep sound node under a second editor name with identical behaviour.
 */
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Audio;
using Fenratro.Events;
using Fenratro.FSM.Player;

namespace Fenratro.Animation
{
    [EventNode("播放音效 (地板類型)")]
    public class GroundConditionAudioEventNode : MoveSoundEventNode
    {
    }
}
