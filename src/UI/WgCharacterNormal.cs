/*
 * Shows one normal buffer from the play data: icon, name, a description with its value and the
 * remaining time. It hides itself in Awake and whenever the given id has no buffer, and redraws
 * with that buffer's id when a buffer is added or changed.
 */
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.Utility;
using Logger = Fenratro.Logger;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgCharacterNormal : UIWidget
    {
        [SerializeField]
        private Image iconImage = default;
        [SerializeField]
        private Text nameText = default;
        [SerializeField]
        private Text descText = default;
        [SerializeField]
        private Text timeText = default;


        protected override void Awake()
        {
            // Subscribed here and removed in OnDestroy.
            var buffers = Game.PlayData.NormalBuffers;
            buffers.ItemAdded += NormalBuffers_ItemAdded;
            buffers.ValueChanged += NormalBuffers_ValueChanged;
            Hide();
        }

        

        private void NormalBuffers_ValueChanged(string Id, (string Type, int Time, bool Opposite) arg2, (string Type, int Time, bool Opposite) arg3)
        {
            SetCharacterId(Id);
        }

        protected override void OnDestroy()
        {
            var buffers = Game.PlayData.NormalBuffers;
            buffers.ItemAdded -= NormalBuffers_ItemAdded;
            buffers.ValueChanged -= NormalBuffers_ValueChanged;
        }

        private void NormalBuffers_ItemAdded(string id, (string Type, int Time, bool Opposite) arg2)
        {
            SetCharacterId(id);
        }

        public void SetCharacterId(string id)
        {
            if (!Game.PlayData.NormalBuffers.ContainsKey(id))
            {
                Hide();
                return;
            }
            IDataProvider database = Game.Data;
            NormalBufferItem item = database.Get<NormalBufferItem>(Game.PlayData.NormalBuffers[id].Type);
            iconImage.overrideSprite = item.Icon;
            // The first non-zero property value is used and doubled when the buffer is Opposite;
            // for example -5 with Opposite gives -10, and the description shows 10.
            int Value = item.Property.Where(x => x.Value != 0).FirstOrDefault().Value;
            Value = Game.PlayData.NormalBuffers[id].Opposite ? Value * 2 : Value;
            descText.text = string.Format(item.Description, Mathf.Abs(Value));

            nameText.text = item.Name;
            var Time = Game.PlayData.NormalBuffers[id].Time;
            var timeStr = string.Empty;
            // The remaining time is formatted into the UITeamResidual string; timeText is optional
            // and left alone when unassigned.
            timeStr = string.Format(database.GetString( "UITeamResidual"), Time);
            if (timeText)
            {
                timeText.text = timeStr;
            }

            Show();
        }
    }
}
