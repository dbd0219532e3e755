/*
 * Decides whether a hearsay event is in a chosen state by searching the play data's in-progress
 * and completed hearsay lists for an entry whose EventId matches hearsayId, ignoring case. The
 * exist flag turns the question around: true asks whether the event is in the chosen state, and
 * false asks whether it is not. A null or empty hearsayId always yields false.
 */
using Fenratro.Data;
using System;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    [Description("傳言/檢查傳言")]
    public class CheckHearsayAction : ConditionNode
    {
        public enum HearsaySatus
        {
            [DisplayName("未發生")]
            None,
            [DisplayName("進行中")]
            Inprogress,
            [DisplayName("已結束")]
            Finished
        }

        [InputField("傳言ID", true)]
        public string hearsayId;

        [InputField("狀態", true)]
        public HearsaySatus status;

        [InputField("存在", true)]
        public bool exist = true;

        /// <summary>
        /// Each branch works as a truth table on exist. For example, with status Inprogress and
        /// exist false, an id missing from the in-progress list gives true and an id present in it
        /// gives false.
        /// </summary>
        public override bool GetValue()
        {
            if (hearsayId.IsNullOrEmpty()) return false;

            var hearsayData = Game.PlayData.Hearsay;

            // 未發生
            if (status == HearsaySatus.None)
            {
                // 存在
                if (exist)
                {
                    // None with exist true holds only when the id is in neither list, meaning the
                    // event has not started yet.
                    return (!hearsayData.InprogressHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase))) &&
                       (!hearsayData.CompletedHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)));
                }

                // 不存在
                else
                {
                    // None with exist false is the negation of the case above: it is true as soon
                    // as the id appears in either list.
                    return (hearsayData.InprogressHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase))) ||
                       (hearsayData.CompletedHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)));
                }
            }

            // 進行中
            else if (status == HearsaySatus.Inprogress)
            {
                var doubleTure = (hearsayData.InprogressHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)) && exist);

                var doubleFalse = (!hearsayData.InprogressHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)) && !exist);

                // This compares the in-progress lookup with exist. The completed list is not
                // consulted here, so a finished event counts as not in progress.
                return doubleTure || doubleFalse;
            }

            else // (status == HearsaySatus.Finished)
            {
                var doubleTure = (hearsayData.CompletedHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)) && exist);

                var doubleFalse = (!hearsayData.CompletedHearsay.Exists(
                       id => id.EventId.Equals(hearsayId, StringComparison.OrdinalIgnoreCase)) && !exist);

                // This uses the same comparison, but checks the completed list only.
                return doubleTure || doubleFalse;
            }
        }

        public override string ToString()
        {
            // Builds the editor label from the id, the exist flag and the status enum name.
            return "檢查傳言事件" + hearsayId + (exist ? "有" : "沒有") + "存在於" + status;
        }
    }
}
