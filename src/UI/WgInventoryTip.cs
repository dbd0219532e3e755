/*
 * Fills a tooltip from an InventoryEx by writing rows in sequence through a cursor, idx. Rows 0
 * and 1 hold the name and the level. Each item kind then writes its stat and effect rows.
 * DisableBaseCell pads up to row 8 and DisableEffectCell pads up to row 13, so effect rows always
 * begin at 8 and the warning row falls at 13. SetCell toggles the effectBlock children as rows 2,
 * 4 and 6 are written, and the show flag decides whether the partition line and the effect block
 * appear.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 背包物品说明Tooltip
    /// </summary>
    public class WgInventoryTip : WgTip
    {
        #region // Unity 引擎回调方法，生命周期方法
        /// <summary>
        /// Hides the tip during Awake so that it starts invisible until ShowTip is called.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            this.Hide();
        }
        #endregion

        /// <summary>
        /// 隐藏说明面板
        /// </summary>
        public override void Hide()
        {
            if (coroutine != null) this.StopCoroutine(coroutine);
            coroutine = null;
            base.Hide();
        }
        /// <summary>
        /// 显示物品信息
        /// </summary>
        /// <param name="targetTransform">对应物品Transform</param>
        /// <param name="itemEx">对应物品</param>
        public void ShowTip(RectTransform targetTransform, InventoryEx itemEx)
        {
            // A null item deactivates the GameObject directly instead of calling Hide.
            if (itemEx == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Restarts the cursor so that every call rewrites the rows from row 0.
            idx = 0;
            bool show = true;
            var item = itemEx.Item;
            var itemQualityTitle = itemEx.QualityTitle == string.Empty ? string.Empty : itemEx.QualityTitle;

            // 层数不同字体颜色
            SetColor(itemEx.LevelColor, Color.white);
            // The preceding SetColor recolours row 0, because idx only advances inside SetCell.
            SetCell(null, itemQualityTitle + item.Name, item.Description);

            // Level
            SetColor(itemEx.LevelColor, Color.white);
            SetCell(null, StringTable("InventoryLevel" + (int)itemEx.Level), string.Empty);

            // 装备 || 传家宝
            if (item is EquipInventoryItem)
            {
                EquipInventoryItem equipItem = item as EquipInventoryItem;
                if (itemEx.Hurt != null && itemEx.Hurt.HasData()) // 攻击
                {
                    bool isOrigin = false;
                    int count = 1;
                    foreach (var h in itemEx.Hurt)
                    {
                        if (h.Value == 0) continue;
                        if ((int)h.Key >= 7 && (int)h.Key <= 10) // 八卦伤害加成
                        {
                            continue;
                        }
                        var (min, max) = itemEx.GetHurt(h.Key);
                        SetCell(null, StringTable("Hurt" + (int)h.Key), min + "-" + max);
                        count++;
                        isOrigin = true;
                    }
                    // count starts at 1 and grows by one per written row, so count < 3 means
                    // exactly one row was written. A blank row is then added so the section fills
                    // two rows.
                    if (count < 3 && isOrigin)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }
                }

                if (equipItem.Property != null)
                {
                    bool isOrigin = false;
                    int count = 1;
                    foreach (var property in equipItem.Property)
                    {
                        if (property.Value != 0)
                        {
                            // Positive values get a "+" prefix, negative values keep their own
                            // minus sign, and zeros are skipped.
                            string value = property.Value > 0 ? "+" + property.Value : property.Value.ToString();
                            SetCell(null, StringTable("CharacterProperty" + (int)property.Key), value);
                            count++;
                            isOrigin = true;
                        }
                    }
                    if (count < 3 && isOrigin)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }
                }

                //设置装备的特有属性
                SetCell(null, StringTable("Weight"), itemEx.Weight.ToString());
                SetCell(null, StringTable("Durability"), itemEx.Durability + "/" + itemEx.MaxDurability);
                SetCell(null, StringTable("UIQuenchHoleCountTitle"), itemEx.QuenchHoleCount.ToString());

                // A false value for show turns the partition line and the effect block on at the
                // end.
                show = false;

                //禁用基础属性
                DisableBaseCell();

                //显示角色装备Effect的Buffer
                if (itemEx.EffectId.HasData())
                {
                    foreach (var id in itemEx.EffectId)
                    {
                        // Empty ids and "0" are skipped, and ids with no BufferItem are logged and
                        // skipped, so only resolvable effects take rows.
                        if (id.IsNullOrEmpty() || id.Equals("0"))
                        {
                            continue;
                        }
                        var buffer = Game.Data.Get<BufferItem>(id);
                        if (buffer == null)
                        {
                            Logger.LogError($"找不到 ID = { id } 的 Buffer");
                            continue;
                        }
                        SetCell(null, buffer.Name, buffer.Desc);
                        show = false;
                    }
                }

                //显示Effect的Buffer
                if (itemEx.QuenchEffect.Count > 0)
                {
                    foreach (var id in itemEx.QuenchEffect)
                    {
                        if (id.IsNullOrEmpty() || id.Equals("0"))
                        {
                            continue;
                        }
                        var buffer = Game.Data.Get<BufferItem>(id);
                        if (buffer == null)
                        {
                            Logger.LogError($"找不到 ID = { id } 的 Buffer");
                            continue;
                        }
                        SetCell(null, buffer.Name, buffer.Desc);
                        show = false;
                    }
                }

                //禁用Effect的Buffer
                DisableEffectCell();

                DisableWarning();
            }
            else if (item is NormalInventoryItem)
            {
                NormalInventoryItem normalItem = item as NormalInventoryItem;

                //属性
                if (normalItem.Property != null)
                {
                    int count = 1;
                    foreach (var property in normalItem.Property)
                    {
                        if (property.Value != 0)
                        {
                            SetCell(null, StringTable("CharacterProperty" + (int)property.Key), property.Value.ToString());
                            count++;
                        }
                    }
                    // Unlike the equipment branch, there is no isOrigin check here. If every
                    // property is 0, count stays at 1 and a single blank row is still written.
                    if (count < 3)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }

                    //不是装备
                    show = false;
                }
                int type = (int)normalItem.Type;
                // Only the listed type values get the hardness, weight and durability rows.
                if ((type >= 701 && type <= 702) || (type >= 704 && type <= 706))
                {
                    SetCell(null, StringTable("Hardness"), normalItem.Hardness.ToString());
                    SetCell(null, StringTable("Weight"), normalItem.Weight.ToString());
                    SetCell(null, StringTable("Durability"), normalItem.Durability.ToString());

                    //不是装备
                    show = false;
                }

                //禁用基础属性
                DisableBaseCell();

                //显示角色装备Effect的Buffer
                if (itemEx.EffectId.HasData())
                {
                    foreach (var id in itemEx.EffectId)
                    {
                        if (id.IsNullOrEmpty() || id.Equals("0"))
                        {
                            continue;
                        }

                        var buffer = Game.Data.Get<BufferItem>(id);
                        if (buffer == null)
                        {
                            Logger.LogError($"找不到 ID = { id } 的 Buffer");
                            continue;
                        }
                        SetCell(null, buffer.Name, buffer.Desc);
                        show = false;
                    }
                }

                // 显示对应状态的持续时间
                if (normalItem.normalBuffer != null)
                {
                    string time = string.Format(StringTable("UITeamDuration"), normalItem.normalBuffer.TotalTime);
                    // Uses the first property with a nonzero Value and formats its absolute value
                    // into the buff description, then appends the duration text.
                    int value = normalItem.normalBuffer.Property.Where(buff => buff.Value != 0).FirstOrDefault().Value;
                    string des = string.Format(normalItem.normalBuffer.Description, Mathf.Abs(value)) + "，" + time;
                    SetCell(null, normalItem.Name, des);
                    show = false;
                }

                //禁用Effect的Buffer
                DisableEffectCell();

                // 说明栏显示使用时机提示
                if (normalItem.UseTIme == InventoryUseTime.Battle || normalItem.UseTIme == default(InventoryUseTime))
                {
                    SetCell(warnimgImage, " ", StringTable("InventoryTip" + (int)normalItem.UseTIme));
                    show = false;
                }
                else if (normalItem.Type == InventoryType.Smear_Poison || normalItem.Type == InventoryType.Grass_Poison)
                {
                    SetCell(warnimgImage, " ", StringTable("InventoryTip"));
                    show = false;
                }
                DisableWarning();
            }
            else //武学
            {
                SkillTreeItem skillItem = item as SkillTreeItem;

                //禁用基础装备属性
                DisableBaseCell();
                DisableEffectCell();

                // Builds the InventoryTip99 text followed by each character name plus "、", then
                // drops the last character. For example, names A and B give the prefix followed by
                // "A、B". The Contains check skips duplicates and also skips empty names, because
                // every string contains the empty string.
                if (skillItem.CharacterOnlyList.HasData())
                {
                    string names = StringTable("InventoryTip99");
                    foreach (var id in skillItem.CharacterOnlyList)
                    {
                        string name = string.Empty;
                        // A player tag, in any letter case, resolves to the player's surname plus
                        // name. Other ids are looked up as CharacterData, and an unknown id yields
                        // an empty name.
                        if (id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
                        {
                            name = Game.PlayData.Player.SurName + Game.PlayData.Player.Name;
                        }
                        else
                        {
                            var character = Game.EntityManager.GetComponent<CharacterData>(id);
                            name = character?.Name ?? string.Empty;
                        }
                        if (!names.Contains(name))
                        {
                            names = names + name + "、";
                        }
                    }
                    names = names.Substring(0, names.Length - 1);
                    SetCell(warnimgImage, " ", names);
                    show = false;
                }
                DisableWarning();
            }

            // These are shown whenever any branch wrote a stat, effect or warning row.
            partitionLine.SetActive(!show);
            effectBlock.SetActive(!show);
            target = targetTransform;
            Show();
        }

        /// <summary>
        /// Waits for the end of a frame before enabling the layout group, then waits again for the
        /// resized rect. It treats position.y minus the rect height as the bottom edge and shifts
        /// the tip up by any amount below 0. For example, y 100 and height 150 give -50, so the tip
        /// moves to y 150.
        /// </summary>
        IEnumerator UpdateLayout()
        {
            yield return new WaitForEndOfFrame();
            GetComponent<VerticalLayoutGroup>().enabled = true;
            yield return new WaitForEndOfFrame();
            float yPos = transform.position.y - GetComponent<RectTransform>().rect.height;
            float diff = 0.0f - yPos;
            if (diff > 0.0f)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + diff, 0.0f);
            }
        }

        /// <summary>
        /// Colours the row under the cursor without advancing, and does nothing once the cursor
        /// passes the last cell.
        /// </summary>
        void SetColor(Color color1, Color color2)
        {
            if (cells.Count <= idx)
                return;
            cells[idx].Color_1 = color1;
            cells[idx].Color_2 = color2;
        }

        /// <summary>
        /// Writes the row under the cursor and advances. Writes past the last cell are ignored
        /// without moving idx, so later padding loops do not advance either.
        /// </summary>
        void SetCell(Sprite sprite, string str1, string str2)
        {
            if (cells.Count <= idx)
                return;
            cells[idx].Image = sprite;
            cells[idx].Text_1 = str1;
            cells[idx].Text_2 = str2;
            if (idx == 2)
                effectBlock.transform.GetChild(0).gameObject.SetActive(true);

            if (idx == 4)
                effectBlock.transform.GetChild(1).gameObject.SetActive(true);

            if (idx == 6)
                effectBlock.transform.GetChild(2).gameObject.SetActive(true);

            idx++;
        }

        /// <summary>
        /// Blanks rows from the cursor up to row 7. SetCell turns a divider on at rows 2, 4 and 6,
        /// and the checks here turn it back off, because padded rows need no divider. For example,
        /// idx 5 blanks rows 5 to 7, hides child 2 and leaves idx at 8.
        /// </summary>
        void DisableBaseCell()
        {
            for (int i = idx; i < 8; ++i)
            {
                SetCell(null, string.Empty, string.Empty);
                if (i == 2)
                    effectBlock.transform.GetChild(0).gameObject.SetActive(false);

                if (i == 4)
                    effectBlock.transform.GetChild(1).gameObject.SetActive(false);

                if (i == 6)
                    effectBlock.transform.GetChild(2).gameObject.SetActive(false);
            }
            idx = Math.Max(idx, 8);
        }

        /// <summary>
        /// The heading is shown only when idx is past 8, that is, when at least one effect row was
        /// written. The loop then pads the remaining rows up to 12.
        /// </summary>
        void DisableEffectCell()
        {
            effectTitle.text = StringTable("BaseEffect");
            effectTitle.gameObject.SetActive(idx > 8);
            for (int i = idx; i < 13; ++i)
            {
                SetCell(null, string.Empty, string.Empty);
            }
            idx = Math.Max(idx, 13);
        }

        /// <summary>
        /// When idx is 13 or less, no warning row was written at 13, so this blanks the row at the
        /// cursor.
        /// </summary>
        void DisableWarning()
        {
            if (idx > 13)
                return;
            SetCell(null, string.Empty, string.Empty);
        }

        [SerializeField]
        private GameObject effectBlock;

        [SerializeField]
        private GameObject partitionLine;

        [SerializeField]
        private Sprite warnimgImage;

        [SerializeField]
        private Text effectTitle;

        private Coroutine coroutine;

        /// <summary>
        /// The next row to write, reset to 0 by ShowTip.
        /// </summary>
        private int idx;
    }
}
