/*
 * Plays an inquiry dialogue. If the play data holds inquirable hearsay entries, one is drawn at
 * random and its event's talk item is copied. Placeholder words in the copy are replaced with text
 * for the event's NPC, location and item, and a talk event is sent. The drawn entry is removed
 * from the inquiry list only in the talk's callback. With no entries, a fixed default talk item is
 * copied and sent instead. In both paths, lines whose TalkID is empty or "Speaker" are assigned to
 * the speaker chosen by GetSpeakerId. StringTable and dataProvider are set at the start of
 * GetValue, and every private helper depends on them.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Artemis;
using Fenratro.Features;
using Fenratro.UI;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    [Description("傳言/打聽傳言")]
    public class InquireHearsayAction : GameAction
    {
        // 玩家的entityID : E103
        [InputField("NpcId")]
        public string entityId;
            
        /// <summary>
        /// Created anew on each GetValue call. The helpers read localized text through its indexer.
        /// </summary>
        private StringTableController StringTable;
        private IDataProvider dataProvider;

        public override bool GetValue()
        {
            // 如果不是在執行中
            if (!Application.isPlaying) return false;

            // 1. 取得語系資料
            StringTable = new StringTableController();

            // 2. 將字串以Item類型轉換
            dataProvider = Game.Data;
            var hearsayEventDetails = Game.PlayData.Hearsay.InquiryHearsay;

            // 如果有資料 Hearsay Event
            if (hearsayEventDetails.HasData())
            {
                // 3. 亂數抽取
                var itemDetails = hearsayEventDetails.Random();

                # region 取得對話

                // GetItem returns null for an empty EventId. In that case no talk is sent, but the
                // method still ends by returning base.GetValue().
                var hearsayEventItem = GetItem<HearsayEventItem>(itemDetails.EventId);
                // 4. 取得對話內容
                // entityId Target
                if (hearsayEventItem != null)
                {
                    Artemis.Entity targetEntity = null;
                    // targetEntity is filled by reference so that the talk event can face the
                    // speaker's entity.
                    string SpeakerID = GetSpeakerId(ref targetEntity);

                    // 第三句 : 關心的人在我的觀察範圍內出現過。
                    string npc = GetEventNpc(itemDetails.NpcId);

                    // 第四句 : 前往
                    // 傀儡師之石(地點)：Location
                    string location = GetEventLocation(itemDetails.LocationId);

                    // 第五句 : 道具名稱
                    string inventory = GetEventInventory(itemDetails.inventoryId);

                    // 對白內容
                    if (hearsayEventItem.TalkItem == null) return false;
                    // Speaker ids and replaced text are written into tik, the result of Copy,
                    // rather than into the event item's own TalkItem.
                    var tik = hearsayEventItem.TalkItem.Copy();
                    var info = tik.GetAllTalkItem();

                    string Talker1 = "Speaker";
                    string Talker2 = "Target";
                    string Talker3 = "Location";
                    string Talker4 = "Inventory";

                    foreach (var item in info)
                    {
                        // 自己為說話者
                        if (item.TalkID.IsNullOrEmpty())
                        {
                            item.TalkID = SpeakerID;
                        }
                        else if (item.TalkID.Equals(Talker1, StringComparison.OrdinalIgnoreCase))
                        {
                            item.TalkID = SpeakerID;
                        }

                        // 指定的NPC
                        item.Message = item.Message.Replace(Talker2, "<color=#ff2222>" + npc + "</color>");

                        // 指定地點
                        item.Message = item.Message.Replace(Talker3, "<color=#ff2222>" + location + "</color>");

                        // 指定道具
                        item.Message = item.Message.Replace(Talker4, "<color=#ff2222>" + inventory + "</color>");
                    }

                    // 發送Talk event
                    Game.Event.Send(new TalkEventArgs()
                    {
                        TalkItem = tik,
                        TargetEntity = targetEntity,
                        FaceTo = true,
                        CallBack = () =>
                        {
                            // 打聽結束的事情改成回呼
                            Game.PlayData.Hearsay.InquiryHearsay.Remove(itemDetails);
                        }
                    });
                }

                #endregion

            }
            else
            {
                Artemis.Entity targetEntity = null;
                string SpeakerID = GetSpeakerId(ref targetEntity);

                // 5. 回傳可視8999901020
                var textItem = dataProvider.Get<NpcTalkItem>("n8999901020");

                if (textItem == null)
                {
                    Logger.LogError("找不到沒有傳言時的預設對話Item :  ID = n8999901020");
                    return false;
                }

                var tik = textItem.Copy();
                var info = tik.GetAllTalkItem();
                var talker1 = "Speaker";

                foreach (var item in info)
                {
                    // 自己為說話者
                    if (item.TalkID.IsNullOrEmpty())
                    {
                        item.TalkID = SpeakerID;
                    }
                    else if (item.TalkID.Equals(talker1, StringComparison.OrdinalIgnoreCase))
                    {
                        item.TalkID = SpeakerID;
                    }
                }

                Game.Event.Send(new TalkEventArgs()
                {
                    TalkItem = tik,
                    TargetEntity = targetEntity,
                    FaceTo = true
                });
            }
            // Both paths that send a talk end here, while the early exits above return false.
            return base.GetValue();
        }

        /// <summary>
        /// An empty entityId or the player tag selects the player entity and speaker id "0". Any
        /// other id is looked up as an entity and its NPC's Id is used. If the entity is missing or
        /// has no NpcObjectComponent, the speaker id is "99". If the component has no Npc, the id
        /// is null.
        /// </summary>
        private string GetSpeakerId(ref Artemis.Entity speakerEntity)
        {
            string SpeakerId = string.Empty;

            // 0 對話發起人
            // 空字串 和 玩家的 id
            if (entityId.IsNullOrEmpty() ||
                entityId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                speakerEntity = Game.EntityManager.GetPlayerEntity();
                SpeakerId = "0";
            }
            else
            {
                speakerEntity = Game.EntityManager.GetEntity(entityId);
                NpcObjectComponent eventObject = speakerEntity?.GetComponent<NpcObjectComponent>();
                if (eventObject != null)
                {
                    SpeakerId = eventObject.Npc?.Id;
                }
                else
                {
                    SpeakerId = "99";
                }
            }


            return SpeakerId;
        }

        private string GetEventNpc(List<string> npcs)
        {
            //  第三句 : 關心的人在我的觀察範圍內出現過。
            // 事件人
            string NPCMessage = string.Empty;
            // The text starts as the no-area string so that an NPC without a usable area still
            // gets a prefix. The result is the area text, then the area unit text, then the NPC
            // name. Only the first id in the list is used.
            string areaString = StringTable["HearsayNoneArea"];
            var npcId = npcs.FirstOrDefault();

            if (!npcId.IsNullOrEmpty())
            {
                var hearsayNpc = GetItem<HearsayNpcItem>(npcId);
                if (hearsayNpc != null)
                {
                    NPCMessage = hearsayNpc.NpcItem.Name;

                    // 找出對應的區域
                    if (hearsayNpc.NpcItem.Area.HasData())
                    {
                        // 大於等於 100為不存在的area，所以不需要處理

                        var npcArea = hearsayNpc.NpcItem.Area.FindAll(a => (int)a > 0 &&
                                                                           (int)a < 100).FirstOrDefault();
                        // Only area values from 1 to 99 qualify. When none does, FirstOrDefault
                        // yields 0 and the key becomes "Area0". If the lookup throws, the catch
                        // keeps the no-area text and logs an error.
                        try
                        {
                            areaString = StringTable["Area" + (int)npcArea];
                        }
                        catch
                        {
                            Logger.LogError("傳言事件發生人" + npcId + "找不到所屬區域");
                        }
                    }
                }

            }

            areaString = areaString + StringTable["HearsayAreaUnit"];
            return areaString + NPCMessage;
        }

        /// <summary>
        /// Only the first location id is used. An empty list, an empty id or an unknown item gives
        /// an empty string.
        /// </summary>
        private string GetEventLocation(List<string> locations)
        {
            string LocationMessage = string.Empty;
            // 第四句 : 前往
            // 傀儡師之石(地點)：Location
            // 前往：偶然︰不定點/只有大區域
            // 前往：採藥園東北方/220,-411/-488,+83

            var locId = locations.FirstOrDefault();
            if (!locId.IsNullOrEmpty())
            {
                var locationItem = GetItem<HearsayLocationItem>(locId);
                if (locationItem != null)
                {
                    // 不定點
                    if ((int)locationItem.Area == 0)
                    {
                        LocationMessage = StringTable["AreaNone"];
                    }
                    else
                    {
                        LocationMessage = StringTable["Area" + (int)locationItem.Area];

                        // PlayerLocation
                        var playerLoc =
                        Game.Data.Get<AreaItem>().Where(a => a.Value.Name == locationItem.Area.ToString()).
                            Select(a => a.Value).FirstOrDefault();


                        // 找到區域
                        if (playerLoc != null)
                        {
                            LocationMessage = LocationMessage + GetIndicatorString(
                                playerLoc.Position, locationItem.Location);
                        }
                        else
                        {
                            LocationMessage = LocationMessage + StringTable["AreaNear"];
                        }
                    }
                }
            }

            return LocationMessage;
        }

        /// <summary>
        /// Only the first inventory id is used. A missing item gives an empty string.
        /// </summary>
        private string GetEventInventory(List<string> inventory)
        {
            string InventoryMessage = string.Empty;
            // 第五句 : 道具名稱
            var inv = inventory.FirstOrDefault();

            if (!inv.IsNullOrEmpty())
            {
                var hearsayInv = GetItem<HearsayInventoryItem>(inv);

                if (hearsayInv != null)
                {
                    InventoryMessage = hearsayInv.InventoryItem.Name;
                }
            }

            return InventoryMessage;
        }

        /// <summary>
        /// Returns null for an empty id without calling the provider. Otherwise the lookup result
        /// is returned as is.
        /// </summary>
        private T GetItem<T>(string id) where T : Item
        {
            if (id.IsNullOrEmpty())
            {
                return null;
            }

            return dataProvider.Get<T>(id);
        }

        private string GetIndicatorString(Vector3 center, Vector3 target)
        {
            string direction1 = StringTable["UICompassDirection1"];
            string direction2 = StringTable["UICompassDirection2"];
            string direction3 = StringTable["UICompassDirection3"];
            string direction4 = StringTable["UICompassDirection4"];
            string unit = StringTable["DirectionUnit"];
            // Only the x and z of the offset (the ground plane) are used, and zero counts as
            // direction1 or direction4. For example, an offset of (-5, 0, 3) gives direction2 +
            // direction4.
            Vector3 offset = target - center;
            string horizontal = offset.x >= 0f ? direction1 : direction2;
            string vertical = offset.z >= 0f ? direction4 : direction3;
            return horizontal + vertical + unit;
        }
    }
}
