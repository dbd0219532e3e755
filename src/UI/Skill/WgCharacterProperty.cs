/*
 * Builds a fixed column of tip cells, each labelled with a character property name, and fills in
 * the values from a CharacterPropertyArray as they change. Property ids from 301 onward map to
 * cells in order. A property touched by the character's current normal buff is drawn in a second
 * color. CharacterID should be set before values arrive, because the buff lookup is keyed by it.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// cell1~10(cell樣式，數量隨需求遞增)
    /// </summary>
    public class WgCharacterProperty : WgTip
    {
        [SerializeField] private WgTipCell prefab = default;

        /// <summary>
        /// Number of cells created in Awake; it also sets the top of the id range that
        /// Model_ValueChanged accepts.
        /// </summary>
        [SerializeField]
        private int objectCount = 10;

        [SerializeField]
        private List<string> textNames;

        [SerializeField]
        private List<string> textValue;

        private string characterID;
        public string CharacterID
        {
            get { return characterID; }
            set
            {
                characterID = value;
            }
        }

        private CharacterPropertyArray model = null;
        /// <summary>
        /// Unsubscribes from the previous array, then subscribes to the new one and redraws every
        /// property. Assigning null leaves the cells showing their last values.
        /// </summary>
        public CharacterPropertyArray Model
        {
            get { return model; }
            set
            {
                RemoveEvent();
                model = value;
                if (model != null)
                {
                    model.ValueChanged += Model_ValueChanged;
                    UpdateView();
                }
            }
        }

        // 所列出來的公開角色屬性，會從所有狀態中，來決定他的起始位置
        private int startIndex = 301;

        /// <summary>
        /// Replaces any serialized textNames and textValue with fresh lists, then creates the
        /// cells. Cell i is named i and labelled with the string for id startIndex + i, so 10 cells
        /// cover ids 301 to 310.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            textNames = new List<string>();
            textValue = new List<string>();
            for (int i = 0; i < objectCount; ++i)
            {
                WgTipCell itemTemp = GameObject.Instantiate(prefab.gameObject, transform).GetComponent<WgTipCell>();
                itemTemp.gameObject.SetActive(true);
                itemTemp.name = i.ToString();
                string text = StringTable("CharacterProperty" + (startIndex + i));
                itemTemp.Text_1 = text;
                textNames.Add(text);
                itemTemp.Text_2 = string.Empty;
                textValue.Add(string.Empty);
                
                cells.Add(itemTemp);
            }
        }

        private void RemoveEvent()
        {
            if (model != null)
            {
                model.ValueChanged -= Model_ValueChanged;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveEvent();
        }

        /// <summary>
        /// 更新（UI）角色屬性數值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        private void Model_ValueChanged(CharacterProperty type, Property value)
        {

            List<CharacterProperty> certainList = GetPropertiesWithBuffs();
            // listIndex repeats startIndex's value. Labels from Awake and values written here line
            // up only while the two stay equal.
            int listIndex = 301;
            int lastIndex = objectCount + 301;
            // The upper bound excludes objectCount + 301, one id past the last cell, which is
            // index 301 + objectCount - 1.
            if ((int)type >= listIndex && (int)type < lastIndex)
            {
                // Example: property id 305 lands in cell 4.
                int buffIndex = (int)type - listIndex;
                // The text is read from the array itself, not from the value argument, so
                // UpdateView and live changes use the same source.
                cells[buffIndex].Text_2 = model[type].Value.ToString();
                // Properties named by the buff get a magenta color, the rest a light orange.
                if (certainList.HasData() && certainList.Exists(prop => prop == type))
                {
                    cells[buffIndex].Color_2 = new Color(1f, 0, 246f / 255f);
                }
                else
                {
                    cells[buffIndex].Color_2 = new Color(1f, 204f / 255f, 102f / 255f);
                }
            }
        }

        private void UpdateView()
        {
            Model.ForEach(item =>
            {
                Model_ValueChanged(item.Key, item.Value);
            });
        }

        /// <summary>
        /// Returns null when the character has no normal buff entry, the entry's buff id is empty,
        /// or the buff item or its Property map is missing. Otherwise it returns the properties
        /// whose buff value is nonzero.
        /// </summary>
        private List<CharacterProperty> GetPropertiesWithBuffs()
        {
            EventBasedDictionary<string, (string buffId, int turn, bool isMa)> normalBuffers = Game.PlayData.NormalBuffers;
            if (!normalBuffers.ContainsKey(characterID))
                return null;

            string normalBufferID = normalBuffers[characterID].buffId;
            if (normalBufferID.IsNullOrEmpty())
                return null;
            NormalBufferItem item = Game.Data.Get<NormalBufferItem>(normalBufferID);
            if (item == null || item.Property == null)
            {
                return null;
            }
            else
            {
                List<CharacterProperty> result = new List<CharacterProperty>();
                foreach (var prop in item.Property)
                {
                    if (prop.Value == 0)
                    {
                        continue;
                    }
                    else
                    {
                        result.Add(prop.Key);
                    }
                }
                return result;
            }
        }

    }
}
