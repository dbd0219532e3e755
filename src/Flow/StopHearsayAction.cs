/*
 * Ends an in-progress hearsay event. It finds the entry whose EventId equals hearsayId using ==
 * (case-sensitive, unlike the case-insensitive check action) and runs the event's FinishedAction.
 * It then drops the entry from the inquiry list, moves it from the in-progress list to the
 * completed list, and releases its locations from OccupiedLocation. If the id is not found, an
 * error is logged and base.GetValue() is still returned.
 */
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;
namespace Fenratro.Flow
{
    [Description("傳言/結束傳言事件")]
    public class StopHearsayAction : GameAction
    {
        [InputField("傳言事件ID")]
        public string hearsayId;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 傳言Id
            if (hearsayId.IsNullOrEmpty()) return false;

            var hearsayData = Game.PlayData.Hearsay;

            // 是否含有該傳言
            var hearsayItem = hearsayData.InprogressHearsay.Find(
                item => item.EventId == hearsayId);

            if (hearsayItem != null)
            {
                // 1. 依序完成傳聞結束後要做的事情
                var eventItem = Game.Data.Get<HearsayEventItem>(hearsayItem.EventId);
                // FinishedAction runs before any list changes, so anything it checks still sees
                // the event as in progress.
                if (eventItem.FinishedAction != null)
                {
                    eventItem.FinishedAction.GetValue<bool>();
                }
                RemoveInquiryIfExists(hearsayData, hearsayItem);

                // 3. 改統計類型
                hearsayData.CompletedHearsay.Add(hearsayItem);

                // 4. 改變列表類型
                hearsayData.InprogressHearsay.Remove(hearsayItem);

                // 5. 位置釋出
                if (hearsayItem.LocationId.HasData())
                {
                    foreach (var locId in hearsayItem.LocationId)
                    {
                        hearsayData.OccupiedLocation.Remove(locId);
                    }
                }

                Logger.Log("結束傳聞事件:" + hearsayId);
            }
            else
            {
                Logger.LogError("找不到發生中的傳聞事件，或已經結束了： ID = " + hearsayId);
            }

            return base.GetValue();
        }

        /// <summary>
        /// The entry object found in the in-progress list is removed, after checking that some
        /// inquiry entry has the same EventId.
        /// </summary>
        private void RemoveInquiryIfExists(HearsayData hearsayData,
                                           HearsayEventDetail item)
        {
            var isRemove = hearsayData.InquiryHearsay.Exists(
                i => i.EventId == item.EventId);
            if (isRemove)
            {
                hearsayData.InquiryHearsay.Remove(item);
            }
        }
    }
}
