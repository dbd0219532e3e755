/*
 * Opens the talk UI for a dialogue event, turns the player toward the target entity and plays one
 * of its voice lines.
 */
using Fenratro.Features;
using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.Events
{
    public class TalkEventHandler : GlobalEventHandler<TalkEventArgs>
    {
        public TalkEventHandler(EventRouter router) : base(router)
        {

        }

        public override void OnEvent(TalkEventArgs e)
        {
            if (e.TalkItem == null)
            {
                return;
            }
            var talkUI = Game.UI.Get<UITalk>();
            // If a talk UI is already on screen, the new request is ignored, not queued.
            if (talkUI != null)
            {
                return;
            }

            // The wrapper lets CallBack be null.
            Game.UI.Open<UITalk>().SetTalk(e.TalkItem, () => e.CallBack?.Invoke());

            if (e.TargetEntity != null)
            {
                var targetPos = e.TargetEntity.GetComponent<PositionComponent>();
                // The player turns only when the target has a position and FaceTo is set.
                if (targetPos != null && e.FaceTo)
                {
                    Game.PlayerFSM.FaceTo(targetPos.Position);
                }
                var talkStatus = e.TargetEntity.GetComponent<NpcObjectComponent>()?.Npc?.CurrentStatus;
                // Sleeping or dead NPCs still show the dialogue but play no voice.
                if (talkStatus == Data.NpcStatus.Sleeping || talkStatus == Data.NpcStatus.Dead)
                {
                    return;
                }
                var voiceItem = e.TargetEntity.GetComponent<NpcObjectComponent>()?.Npc?.VoiceItem;
                if (voiceItem != null)
                {
                    // Picks a random normal voice name and builds its path from
                    // GameConfig.TalkAudioPath.
                    var v = voiceItem.Normal.Random();
                    if (!v.IsNullOrEmpty())
                    {
                        var voicePath = string.Format(GameConfig.TalkAudioPath, v);
                        var voiceClip = Game.Resource.Load<UnityEngine.AudioClip>(voicePath);
                        // Unity's object truth test treats a failed load as false, so a missing
                        // file is logged instead of played.
                        if (voiceClip)
                        {
                            Game.Audio.Play(Audio.GameAudioType.Voice, voiceClip);
                        }
                        else
                        {
                            Logger.LogError($"找不到 {voicePath} 的語音檔案");
                        }
                    }
                }
            }
        }
    }
}
