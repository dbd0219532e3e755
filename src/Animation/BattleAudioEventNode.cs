/*
 * Plays a random battle voice line for the unit behind the parent object. It walks from the
 * object's EntityBridge to its entity's BattleUnit, picks the voice list that matches voiceType,
 * and sends a SoundEventArgs whose path fills TalkAudioPath with one randomly chosen name. A
 * missing parent, bridge, entity or unit ends the call without a message.
 */
using UnityEngine;
using Fenratro.Audio;
using Fenratro.Flow;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Utility;

namespace Fenratro.Animation
{
    [EventNode("播放音效 (戰鬥)")]
    public class BattleAudioEventNode : AnimatorEventNode
    {
        [InputField("聲音類型")]
        public BattleVoiceType voiceType;

        public override void Execute(GameObject parent)
        {
            if (!parent)
                return;

            var bridge = parent.GetComponent<EntityBridge>();
            if (bridge == null || bridge.Entity == null)
                return;

            var unit = bridge.Entity.GetComponent<BattleUnit>();
            if (unit == null)
                return;

            // Left null when voiceType matches none of the cases below.
            System.Collections.Generic.List<string> names = null;
            switch (voiceType)
            {
                case BattleVoiceType.Short:
                    names = unit.Voices.SkillShort;
                    break;

                case BattleVoiceType.Long:
                    names = unit.Voices.SkillLong;
                    break;

                case BattleVoiceType.Dead:
                    names = unit.Voices.Dead;
                    break;

                default:
                    break;
            }


            // When the chosen list has no names, the error is logged with the unit id and nothing
            // plays.
            if (!names.HasData())
            {
                Logger.LogError($"{unit.Id} 找不到類型為 {voiceType} 的聲音 !!");
                return;
            }
            // The chosen name fills the TalkAudioPath format to form the sound path.
            var randomName = names.Random();

            var args = new SoundEventArgs()
            {
                SoundPath = string.Format(GameConfig.TalkAudioPath, randomName),
                Parent = parent,
            };
            Game.Event.Send(args);
        }
        
        /// <summary>
        /// Each value selects one of the unit's three voice lists used above.
        /// </summary>
        public enum BattleVoiceType
        {
            [DisplayName("短")]
            Short,

            [DisplayName("長")]
            Long,

            [DisplayName("死")]
            Dead
        }
    }
}
