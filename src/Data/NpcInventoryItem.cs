/*
 * Holds one tab-delimited record that ties a character to an item, with a like-or-dislike flag, a
 * talk id and a comma-separated list of voice ids. After FileHelpers fills the columns,
 * OnAfterItemParse turns VoiceID into loaded AudioClip objects in VoiceItem, and GetVoice later
 * picks one of them. VoiceItem is hidden from the columns and has a protected setter, so only this
 * class or a subclass replaces the list.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NpcInventoryItem : Item, IAfterItemParse
    {
        [DisplayName("CharacterID")]
        [FieldOrder(5)]
        public string CharacterID
        {
            get => _CharacterID;
            set
            {
                if (string.Equals(_CharacterID, value))
                {
                    return;
                }
                _CharacterID = value;
                OnPropertyChanged();
            }
        }
        private string _CharacterID;

        [DisplayName("物品ID")]
        [FieldOrder(10)]
        public string ItemID
        {
            get => _ItemID;
            set
            {
                if (string.Equals(_ItemID, value))
                {
                    return;
                }
                _ItemID = value;
                OnPropertyChanged();
            }
        }
        private string _ItemID;

        [DisplayName("喜歡或討厭")]
        [FieldOrder(15)]
        public bool IsLike
        {
            get => _IsLike;
            set
            {
                if (_IsLike == value)
                {
                    return;
                }
                _IsLike = value;
                OnPropertyChanged();
            }
        }
        private bool _IsLike;

        [DisplayName("對話ID")]
        [FieldOrder(20)]
        public string TalkID
        {
            get => _TalkID;
            set
            {
                if (string.Equals(_TalkID, value))
                {
                    return;
                }
                _TalkID = value;
                OnPropertyChanged();
            }
        }
        private string _TalkID;

        [DisplayName("語音ID")]
        [FieldOrder(30)]
        public string VoiceID
        {
            get => _VoiceID;
            set
            {
                if (string.Equals(_VoiceID, value))
                {
                    return;
                }
                _VoiceID = value;
                OnPropertyChanged();
            }
        }
        private string _VoiceID;

        [FieldHidden]
        public List<AudioClip> VoiceItem
        {
            get => _VoiceItem;
            protected set
            {
                if (_VoiceItem == value)
                {
                    return;
                }
                _VoiceItem = value;
                OnPropertyChanged();
            }
        }
        private List<AudioClip> _VoiceItem;

        /// <summary>
        /// Returns null when VoiceItem has no data, for example when VoiceID was empty or no clip
        /// loaded. Otherwise it returns what the Random extension gives for the list.
        /// </summary>
        public AudioClip GetVoice()
        {
            if (!VoiceItem.HasData())
            {
                return null;
            }
            return VoiceItem.Random();
        }

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // A fresh list is assigned before any early return, so after parsing VoiceItem is
            // never null, even when VoiceID is empty.
            VoiceItem = new List<AudioClip>();
            if (string.IsNullOrEmpty(VoiceID))
            {
                return;
            }
            // Entries are not trimmed, so "a, b" yields "a" and " b". Every entry, empty ones
            // included, is formatted into a path and loaded.
            var voiceID_array = VoiceID.Split(',');
            if (voiceID_array == null || voiceID_array.Length == 0)
            {
                return;
            }
            foreach (var item in voiceID_array)
            {
                // GameConfig.TalkAudioPath is a format string that takes the id as argument 0. A
                // missing clip is logged with this record's Id and skipped, so VoiceItem can end
                // up shorter than the id list.
                var videoPath = string.Format(GameConfig.TalkAudioPath, item);
                var clip = res.Load<AudioClip>(videoPath);
                if (clip == null)
                {
                    Logger.LogError($"{Id}找不到{item}的語音檔案");
                }
                else
                {
                    VoiceItem.Add(clip);
                }
            }
        }
    }
}
