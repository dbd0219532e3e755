using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// Runs a conversation of talk rows for the talk window. A row whose condition fails gives way
    /// to its false branch; a shown row runs its action, plays its speaker's animations and its
    /// voice (when voices are on), and shows as narration (Aside) or as the speaker's line with the
    /// name and portrait. A row with options shows them (RefreshButton, EnterOption) and waits for
    /// one; otherwise Next goes on to the next row, and the end of the rows closes the window
    /// (EndView).
    /// </summary>
    public class CtrlTalk : Controller<NpcTalkItem>
    {
        public Action<string> AsideView;

        public Action<string, string, Sprite> DefaultView;

        public Action EndView;

        public Action EndSelect;

        public Action<int> RefreshButton;

        public Action EnterOption;

        private readonly bool voiceOn;

        private NpcTalkItem current;

        private List<NpcTalkItem> options = new List<NpcTalkItem>();

        public CtrlTalk(NpcTalkItem item, bool voiceOn) : base(item)
        {
            this.voiceOn = voiceOn;
        }

        /// <summary>Starts the conversation at the row.</summary>
        public void GetTalk(NpcTalkItem node)
        {
            Model = node;
            ShowTalk(node);
        }

        /// <summary>Goes on to the next row; while options are shown one must be chosen.</summary>
        public void Next()
        {
            if (current == null || options.Count > 0)
            {
                return;
            }
            ShowTalk(current.NextDialog);
        }

        /// <summary>Fills the option button of that index, or hides it when there is no such option.</summary>
        public void UpdateCell(WgTalkButton button, int i)
        {
            if (i >= options.Count)
            {
                button.gameObject.SetActive(false);
                return;
            }
            var option = options[i];
            button.gameObject.SetActive(true);
            button.SetCellView(new object[] { false, ReplaceMessage(option.Message) });
            button.Confrim.DownEvent.AddListener(() => Choose(option));
        }

        private void Choose(NpcTalkItem option)
        {
            if (!options.Contains(option))
            {
                return;
            }
            options.Clear();
            EndSelect?.Invoke();
            if (option.NextDialog == null)
            {
                // The option ends the talk: the window closes before the option's action runs,
                // so that a talk the action starts (news asked for) is shown in its place.
                ShowTalk(null);
                option.Action?.GetValue<bool>();
                return;
            }
            option.Action?.GetValue<bool>();
            ShowTalk(option.NextDialog);
        }

        private void ShowTalk(NpcTalkItem item)
        {
            // A failing condition sends the talk down the false branch, row after row.
            while (item != null && item.Condition != null && !item.Condition.GetValue<bool>())
            {
                item = item.NextFalseDialog;
            }
            current = item;
            options.Clear();
            if (item == null)
            {
                EndView?.Invoke();
                return;
            }

            item.Action?.GetValue<bool>();
            PlayAnimations(item);
            PlayVoice(item);

            string message = ReplaceMessage(item.Message);
            if (item.ImageDirectionType == NpcTalkItem.eImageDirectionType.Aside)
            {
                AsideView?.Invoke(message);
            }
            else
            {
                Sprite portrait = item.ImageDirectionType == NpcTalkItem.eImageDirectionType.NoPainted ? null : Portrait(item.TalkID);
                DefaultView?.Invoke(SpeakerName(item), message, portrait);
            }

            options = item.ButtonList == null ? new List<NpcTalkItem>()
                : item.ButtonList.Where(o => o != null && (o.Condition == null || o.Condition.GetValue<bool>())).ToList();
            if (options.Count > 0)
            {
                RefreshButton?.Invoke(options.Count);
                EnterOption?.Invoke();
            }
            else
            {
                EndSelect?.Invoke();
            }
        }

        /// <summary>The name set on the row, else the speaker's: the player's or the NPC's.</summary>
        private static string SpeakerName(NpcTalkItem item)
        {
            if (!string.IsNullOrEmpty(item.TalkName))
            {
                return item.TalkName;
            }
            if (string.IsNullOrEmpty(item.TalkID))
            {
                return string.Empty;
            }
            if (item.TalkID == GameConfig.PlayerTag)
            {
                var player = Game.PlayData?.Player;
                return player == null ? string.Empty : player.SurName + player.Name;
            }
            return Game.Data?.Get<NpcItem>(item.TalkID)?.Name ?? string.Empty;
        }

        private static Sprite Portrait(string talkId)
        {
            if (string.IsNullOrEmpty(talkId))
            {
                return null;
            }
            var npc = Game.Data?.Get<NpcItem>(talkId);
            if (npc == null || string.IsNullOrEmpty(npc.ImageBigHeadId))
            {
                return null;
            }
            return Game.Resource?.Load<Sprite>(string.Format(GameConfig.HeadImagePath, npc.ImageBigHeadId));
        }

        private static void PlayAnimations(NpcTalkItem item)
        {
            if (!item.Animations.HasData() || string.IsNullOrEmpty(item.TalkID) || Game.EntityManager == null)
            {
                return;
            }
            var animation = Game.EntityManager.GetComponent<NpcAnimationComponent>(item.TalkID);
            if (animation != null)
            {
                animation.SetTalkAnimation(new List<string>(item.Animations));
                animation.PlayTalkAnimation();
            }
        }

        /// <summary>The row's own recording (named after its id), when there is one.</summary>
        private void PlayVoice(NpcTalkItem item)
        {
            if (!voiceOn || Game.Audio == null || Game.Resource == null)
            {
                return;
            }
            var clip = Game.Resource.Load<AudioClip>(string.Format(GameConfig.TalkAudioPath, item.Id));
            if (clip != null)
            {
                Game.Audio.Play(GameAudioType.Voice, clip);
            }
        }

        private static string ReplaceMessage(string message)
        {
            return string.IsNullOrEmpty(message) ? string.Empty : message.Replace("<br>", "\n");
        }
    }
}
