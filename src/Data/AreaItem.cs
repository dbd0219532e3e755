/*
 * AreaItem holds one map area row. It covers a name, a position, rotation and size read from
 * Vector3 cells, background music names, a teleporter link, two flags for hiding the area on the
 * big map and the compass, and an AreaType. Each property stores a value and raises a change
 * notification only when the new value differs. TeleporterId and Teleporter are plain fields with
 * no notification.
 */
using FileHelpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Data
{
    public class AreaItem : Item, IAreaInfo, IMapInfoBase
    {
        string mName;
        Vector3 mPosition;
        Vector3 mRotation;
        Vector3 mSize;
        List<string> mMusic;
        bool misHideInBigMap;
        bool misHideInCompass;
        AreaType mType;

        [FieldOrder(5)]
        [DisplayName("名稱")]
        public string Name
        {
            get { return mName; }
            set
            {
                if (String.Equals(mName, value) == true) { return; }
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        [FieldOrder(10)]
        [FieldConverter(typeof(Vector3Converter))]
        [DisplayName("位置")]
        public Vector3 Position
        {
            get { return mPosition; }
            set
            {
                // Unity's Vector3 equality is approximate, treating vectors closer than about 1e-5
                // as equal, so a move that tiny is neither stored nor notified. Rotation and Size
                // behave the same way.
                if (mPosition == value) { return; }
                mPosition = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        [FieldOrder(15)]
        [DisplayName("旋轉")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Rotation
        {
            get { return mRotation; }
            set
            {
                if (mRotation == value) { return; }
                mRotation = value;
                OnPropertyChanged(nameof(Rotation));
            }
        }

        [FieldOrder(20)]
        [DisplayName("範圍")]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Size
        {
            get { return mSize; }
            set
            {
                if (mSize == value) { return; }
                mSize = value;
                OnPropertyChanged(nameof(Size));
            }
        }

        [FieldOrder(25)]
        [DisplayName("背景音樂")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Music
        {
            get { return mMusic; }
            set
            {
                // Compared by reference: a new list notifies even when it holds the same names,
                // while editing the current list in place does not.
                if (ReferenceEquals(mMusic, value) == true) { return; }
                mMusic = value;
                OnPropertyChanged(nameof(Music));
            }
        }

        /// <summary>
        /// TeleporterId is the column. Teleporter is FieldHidden, so it is not read from the
        /// record, and the LinkTo attribute pairs it with this id.
        /// </summary>
        [FieldOrder(30)]
        [LinkTo("Teleporter")]
        [DisplayName("傳送點 ID")]
        public string TeleporterId;

        [FieldHidden]
        public TeleporterItem Teleporter;

        [FieldOrder(35)]
        [DisplayName("於大地圖隱藏")]
        public bool IsHideInBigMap
        {
            get { return misHideInBigMap; }
            set
            {
                if (misHideInBigMap == value) { return; }
                misHideInBigMap = value;
                OnPropertyChanged(nameof(IsHideInBigMap));
            }
        }

        [FieldOrder(40)]
        [DisplayName("於方位條隱藏")]
        public bool IsHideInCompass
        {
            get { return misHideInCompass; }
            set
            {
                if (misHideInCompass == value) { return; }
                misHideInCompass = value;
                OnPropertyChanged(nameof(IsHideInCompass));
            }
        }

        [FieldOrder(50)]
        [DisplayName("區域類型")]
        public AreaType Type 
        {
            get { return mType; }
            set
            {
                if (mType == value) { return; }
                mType = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public override string ToString()
        {
            // Prints the id and the name separated by a space. A null Name leaves only the id and
            // a trailing space.
            return $"{Id} {Name}";
        }
    }
}
