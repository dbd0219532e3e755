/*
 * Drives a timed buffer effect one time step at a time. The two-argument constructor registers the
 * action with Game.Time under the key "characterID_itemId". Each GetValue lowers the remaining
 * count stored for the character in the play data's NormalBuffers tuple. While time remains, items
 * with TriggerTime 1 fire OnEvent, and a new action is constructed to register the next step. When
 * the count reaches zero, the chain stops. The parameterless constructor registers nothing.
 */
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// 食物效果計時
    /// </summary>
    [Description("程式用/NormalBufferAction")]
    public class NormalBufferAction : GameAction
    {
        public string characterID;

        public string itemId;

        public NormalBufferAction()
        {
        }

        public NormalBufferAction(Character character, NormalBufferItem item)
        {
            characterID = character.Id;
            itemId = item.Id;
            Game.Time.Register(characterID + "_" + itemId, this, 0, 1);
        }

        public override bool GetValue()
        {
            if (characterID.IsNullOrEmpty()) return false;

            var playData = Game.PlayData;

            if (!Game.Character.ContainsKey(characterID)) return false;

            var character = Game.Character[characterID];
            if (character == null) return false;

            var bufferItem = Game.Data.Get<NormalBufferItem>(itemId);
            if (bufferItem == null) return false;

            // The buffer tuple is keyed by character only, not by itemId.
            if (!playData.NormalBuffers.ContainsKey(characterID)) return false;

            var buffer = playData.NormalBuffers[characterID];
            // Item2 is the remaining count. For example, 3 becomes 2, so the effect may fire and a
            // new step is registered. From 1 the count becomes 0, and no further action is
            // created.
            int remain = buffer.Item2 - 1;

            Logger.Log(character.SurName + character.Name + bufferItem.Name + " 食物效果觸發 剩下" + remain + "時");

            if (remain > 0)
            {
                // 每個時段觸發一次
                if (bufferItem.TriggerTime == 1)
                {
                    bufferItem.OnEvent(character, null, buffer.Item3);
                }
                // The new instance is not kept; the registration made in its constructor is what
                // schedules the next step.
                new NormalBufferAction(character, bufferItem);
            }
            else
            {
                remain = 0;
            }

            // Item1 and Item3 are kept unchanged, and the stored count never drops below 0.
            playData.NormalBuffers[characterID] = (buffer.Item1, remain, buffer.Item3);
            return base.GetValue();
        }
    }
}
