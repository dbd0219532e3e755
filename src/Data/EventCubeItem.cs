/*
 * Defines a tab-delimited scene record for an event cube. It holds the event mode, the click
 * trigger, the collider and object scales, the repeat flag, the respawn hours, the ambient sound
 * path, and the enter and leave flow graphs. Every setter raises OnPropertyChanged only when the
 * value changes. Flow graphs compare by reference and Vector3 values by Unity's == operator. Copy
 * makes a shallow clone, so the clone shares the same graph objects as the original.
 */
using System.ComponentModel;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Data
{

    [FileHelpers.DelimitedRecord("\t")]
    public class EventCubeItem : SceneObjectItem
    {
        EventCubeMode mMode;
        [FileHelpers.FieldOrder(10), DisplayName("事件類型")]
        public EventCubeMode EventMode
        {
            get { return mMode; }
            set
            {
                if (mMode == value)
                    return;

                mMode = value;
                OnPropertyChanged("EventMode");
            }
        }

        MouseClickType mClickType;
        [FileHelpers.FieldOrder(16), DisplayName("觸發類型")]
        public MouseClickType ClickType
        {
            get { return mClickType; }
            set
            {
                if (mClickType == value)
                    return;

                mClickType = value;
                OnPropertyChanged("ClickType");
            }
        }


        /// <summary>
        /// Both scales default to Vector3.one, so a record that leaves them unchanged keeps the
        /// object at unit size.
        /// </summary>
        Vector3 mSizeScale = Vector3.one;
        [FileHelpers.FieldOrder(30), DisplayName("Collider大小")]
        [FileHelpers.FieldConverter(typeof(Vector3Converter))]
        public Vector3 SizeScale
        {
            get { return mSizeScale; }
            set
            {
                if (mSizeScale == value)
                    return;

                mSizeScale = value;
                OnPropertyChanged("SizeScale");
            }
        }

        Vector3 mObjectScale = Vector3.one;
        [FileHelpers.FieldOrder(31), DisplayName("物件大小")]
        [FileHelpers.FieldConverter(typeof(Vector3Converter))]
        public Vector3 ObjectScale
        {
            get { return mObjectScale; }
            set
            {
                if (mObjectScale == value)
                    return;

                mObjectScale = value;
                OnPropertyChanged("ObjectScale");
            }
        }

        bool mIsRepeat;
        [FileHelpers.FieldOrder(60), DisplayName("可否重複 ")]
        public bool IsRepeat
        {
            get { return mIsRepeat; }
            set
            {
                if (mIsRepeat == value)
                    return;

                mIsRepeat = value;
                OnPropertyChanged("IsRepeat");
            }
        }

        int mHours;
        [FileHelpers.FieldOrder(70), DisplayName("重生時間(小時)")]
        public int Hours
        {
            get { return mHours; }
            set
            {
                if (mHours == value)
                    return;

                mHours = value;
                OnPropertyChanged("Hours");
            }
        }

        string mAmbientPath = string.Empty;
        [FileHelpers.FieldOrder(72), DisplayName("環境音效")]
        public string AmbientPath
        {
            get { return mAmbientPath; }
            set
            {
                if (string.Equals(mAmbientPath, value))
                    return;

                mAmbientPath = value;
                OnPropertyChanged("AmbientPath");
            }
        }

        Fenratro.Flow.BaseFlowGraph mEvent;
        [FileHelpers.FieldConverter(typeof(BaseFlowGraphConverter))]
        [FileHelpers.FieldOrder(80), DisplayName("動作")]
        public BaseFlowGraph Event
        {
            get { return mEvent; }
            set
            {
                if (mEvent == value) return;
                mEvent = value;
                OnPropertyChanged("Event");
            }
        }

        BaseFlowGraph mLeaveEvent;
        [FileHelpers.FieldConverter(typeof(BaseFlowGraphConverter))]
        [FileHelpers.FieldOrder(85), DisplayName("(EventBox)離開動作")]
        public Fenratro.Flow.BaseFlowGraph LeaveEvent
        {
            get { return mLeaveEvent; }
            set
            {
                if (mLeaveEvent == value) return;
                mLeaveEvent = value;
                OnPropertyChanged("LeaveEvent");
            }
        }

        /// <summary>
        /// Two spaces separate Id and Name.
        /// </summary>
        public override string ToString()
        {
            return Id + "  " + Name;
        }

        /// <summary>
        /// MemberwiseClone copies every field in one step. Vector3 structs are copied by value,
        /// while the flow graphs are the same instances as in the original. Editing a graph through
        /// the copy therefore also changes the original.
        /// </summary>
        public EventCubeItem Copy()
        {
            var copy = (EventCubeItem)this.MemberwiseClone();

            copy.Condition = this.Condition;
            copy.Event = this.Event;
            copy.LeaveEvent = this.LeaveEvent;

            return copy;
        }

    }
}
