/*
 * A tab-delimited data record for one NPC schedule entry: its hour, description, interaction
 * status, weapon mode, default animation, position, facing, talk and appearance ids, and behaviour
 * and condition flow graphs. FileHelpers fills the columns in FieldOrder sequence and converts
 * enums, vectors and flow graphs with the named converters; FieldHidden members are not read as
 * columns. Each property setter ignores a value equal to the current one and raises
 * OnPropertyChanged only on a real change. After parsing, OnAfterItemParse uses the parsed
 * DefaultAnimation and SchedulerId strings to load the animation clip and build the schedule graph
 * through the resource provider.
 */
using System;
using System.ComponentModel;
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// Columns are tab separated and ordered by FieldOrder value, not by declaration order, so
    /// Condition at 1000 is always the last column.
    /// </summary>
    [FileHelpers.DelimitedRecord("\t")]
    [Fenratro.Flow.Description("作息")]
    public class BehaviourItem : Item, IAfterItemParse
    {
		/// <summary>
		/// Not a file column; it starts as AppearanceItem.Default instead of null.
		/// </summary>
		[FieldHidden, Filter]
		public AppearanceItem Appearance = AppearanceItem.Default;

        private int hour;

        [FieldOrder(5), DisplayName("時間")]
        public int Hour
        {
            get { return hour; }
            set
            {
                if (hour == value) return;
                hour = value;
                OnPropertyChanged(nameof(Hour));
            }
        }

        private string desc;

        [FieldOrder(10), DisplayName("敘述")]
        public string Desc
        {
            get { return desc; }
            set
            {
                // Ordinal comparison, so a change of letter case alone counts as a change and
                // raises the event.
                if (string.Equals(desc, value, StringComparison.Ordinal))
                    return;
                desc = value;
                OnPropertyChanged(nameof(Desc));
            }
        }

		private NpcStatus status;

		[FieldOrder(12), FieldConverter(typeof(EnumConverter<NpcStatus>)), DisplayName("互動狀態")]
        public NpcStatus Status
        {
            get { return status; }
            set
            {
                if (status == value) return;
                status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        
        private TakeWeaponMode takeWeaponMode;

		[FieldOrder(14), FieldConverter(typeof(EnumConverter<TakeWeaponMode>)), DisplayName("武器裝備方式")]
        public TakeWeaponMode TakeWeaponMode
        {
            get { return takeWeaponMode; }
            set
            {
                if (takeWeaponMode == value) return;
                takeWeaponMode = value;
                OnPropertyChanged(nameof(TakeWeaponMode));
            }
        }

        private string defaultAnimation;

		[FieldOrder(15), DisplayName("預設動畫")]
        public string DefaultAnimation
        {
            get { return defaultAnimation; }
            set
            {
                if (string.Equals(defaultAnimation, value, StringComparison.Ordinal))
                    return;
                defaultAnimation = value;
                OnPropertyChanged(nameof(DefaultAnimation));
            }
        }

        private Vector3 position;

        [FieldOrder(20), DisplayName("位置")]
		[FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position
        {
            get { return position; }
            set
            {
                // Unity's Vector3 equality is approximate, so a very small move is treated as
                // equal and raises no event.
                if (position == value) return;
                position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

		private float rotation;

		[FieldOrder(25), DisplayName("面向")]
        public float Rotation
        {
            get { return rotation; }
            set 
            {
                // Exact float comparison: any difference raises the event, and NaN never equals
                // itself, so assigning NaN raises it every time.
                if (rotation != value)
                {
                    rotation = value;
                    OnPropertyChanged(nameof(Rotation));
                }
            }
        }

        private bool isTurn;

        [FieldOrder(28), DisplayName("對話要不要轉向")]
        public bool IsTurn
        {
            get { return isTurn; }
            set
            {
                if (isTurn == value) return;
                isTurn = value;
                OnPropertyChanged(nameof(IsTurn));
            }
        }

        /// <summary>
        /// A plain field rather than a property, so assigning it raises no change event.
        /// </summary>
        [FieldOrder(30), LinkTo("TalkItem"), DisplayName("對話編號")]
        public string TalkID;

        [FieldHidden, Filter]
        public NpcTalkItem TalkItem;

        private string schedulerId;

		[FieldOrder(35), DisplayName("行程")]
        public string SchedulerId
        {
            get { return schedulerId; }
            set
            {
                if (string.Equals(schedulerId, value, StringComparison.Ordinal))
                    return;
                schedulerId = value;
                OnPropertyChanged(nameof(SchedulerId));
            }
        }

        private ScheduleGraph schedule;

		[FieldHidden, Filter]
        public ScheduleGraph Schedule
        {
            get { return schedule; }
            // The private setter means only code inside this class, here OnAfterItemParse, can
            // replace the schedule.
            private set
            {
                if (schedule == value) return;
                schedule = value;
                OnPropertyChanged(nameof(Schedule));
            }
        }

        [FieldOrder(40), LinkTo("Appearance"), DisplayName("外觀編號")]
        public string AppearanceId;

        [FieldOrder(45), FieldConverter(typeof(BaseFlowGraphConverter)), DisplayName("行為")]
		public BaseFlowGraph Behaviour;

		[FieldOrder(1000), FieldConverter(typeof(BaseFlowGraphConverter)), DisplayName("條件")]
		public BaseFlowGraph Condition;

		#region Clip

		private AnimationClip clip;

		[FieldHidden, Filter]
		public AnimationClip Clip
		{
			get { return clip; }
			private set
			{
				if (clip == value) return;
				clip = value;
				OnPropertyChanged(nameof(Clip));
			}
		}

		#endregion

		/// <summary>
		/// Runs after the columns are parsed, because both loads depend on the parsed strings; for
		/// example, SchedulerId "A" reads "Config/Schedule/A.json".
		/// </summary>
		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
            // A null or empty name skips the load and leaves Clip unchanged.
            if (!DefaultAnimation.IsNullOrEmpty())
            {
                var path = GameConfig.NpcAnimationPath + DefaultAnimation + ".anim";
                Clip = res.Load<AnimationClip>(path);
            }
            if (!SchedulerId.IsNullOrEmpty())
            {
                var path = "Config/Schedule/" + SchedulerId + ".json";
				var b = res.LoadBytes(path);
				// A missing or empty file logs an error and sets Schedule to null, so any graph
				// loaded earlier is dropped.
				if (b == null || b.Length == 0)
                {
                    Logger.LogError($"找不到排程或排程資料為空 {SchedulerId} !!");
                    Schedule = null;
                    return;
                }
                
                // The bytes are decoded as UTF-8, and the text is passed with the id to the
                // ScheduleGraph constructor.
                var json = System.Text.Encoding.UTF8.GetString(b);
                Schedule = new ScheduleGraph(SchedulerId, json);
			}
		}

    }
}
