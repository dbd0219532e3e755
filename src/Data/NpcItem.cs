/*
 * Holds one tab-delimited NPC record that FileHelpers fills in FieldOrder order, so
 * AppearCondition and Behaviour, at 1000 and 1010, are the last columns despite their place in the
 * class. Each LinkTo column holds an id string and names a hidden object field, as TalkID names
 * TalkItem. OnAfterItemParse snapshots eight runtime-mutable values into the original fields.
 * Reset writes them back through the setters and empties Flag, returning those parts to their
 * parsed state. HeadImage loads the portrait sprite on demand through Game.Resource and keeps it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using FileHelpers;
using UnityEngine.AI;
using Fenratro.Resource;
using Fenratro.Data.Converter;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Data
{
	[DelimitedRecord("\t")]
	public class NpcItem : Item,
		IResettable,
		IAfterItemParse
	{
		[FieldOrder(5)]
		[DisplayName("名稱")]
		public string Name
		{
			get => _Name;
			set
			{
				if (string.Equals(_Name, value))
				{
					return;
				}
				_Name = value;
				OnPropertyChanged();
			}
		}
		private string _Name;

		[FieldOrder(10)]
		[DisplayName("預設動畫")]
		public string DefaultAnimation
		{
			get => _DefaultAnimation;
			set
			{
				if (string.Equals(_DefaultAnimation, value))
				{
					return;
				}
				_DefaultAnimation = value;
				OnPropertyChanged();
			}
		}
		private string _DefaultAnimation = "ml_standA00";

		[FieldHidden]
		private string originalDefaultAnimation;

		[FieldOrder(15)]
		[DisplayName("人物大頭圖")]
		public string ImageBigHeadId
		{
			get => _ImageBigHeadId;
			set
			{
				if (string.Equals(_ImageBigHeadId, value))
				{
					return;
				}
				_ImageBigHeadId = value;
				// HeadImage is derived from this id, so bound views are told to refresh HeadImage
				// as well as this property.
				OnPropertyChanged(nameof(HeadImage));
				OnPropertyChanged();
			}
		}
		private string _ImageBigHeadId;

		[FieldOrder(20)]
		[DisplayName("初始位置")]
		[FieldConverter(typeof(Vector3Converter))]
		public Vector3 Position
		{
			get => _Position;
			set
			{
				if (_Position == value)
				{
					return;
				}
				_Position = value;
				OnPropertyChanged();
			}
        }
        private Vector3 _Position;

		[FieldOrder(25)]
		[DisplayName("初始面向")]
		public float Rotation
		{
			get => _Rotation;
			set
			{
				if (_Rotation == value)
				{
					return;
				}
				_Rotation = value;
				OnPropertyChanged();
			}
        }
        private float _Rotation;

		/// <summary>
		/// Each entry is a (begin, end) pair that TimeRangeListConverter builds from this one
		/// column.
		/// </summary>
		[FieldOrder(30)]
		[DisplayName("出現時間")]
		[FieldConverter(typeof(TimeRangeListConverter))]
		public List<(int begin, int end)> AppearTimes;

		[FieldOrder(35)]
		[DisplayName("對話要不要轉向")]
		[FieldConverter(typeof(IgnoreCastBoolConverter))]
		public bool IsTurn
		{
			get => _IsTurn;
			set
			{
				if (_IsTurn == value)
				{
					return;
				}
				_IsTurn = value;
				OnPropertyChanged();
			}
		}
		private bool _IsTurn;

		[FieldHidden]
		private bool originalIsTurn;

		[FieldOrder(38)]
		[DisplayName("對話要不要出頭像")]
		[FieldConverter(typeof(IgnoreCastBoolConverter))]
		public bool IsShowImage
		{
			get => _IsShowImage;
			set
			{
				if (_IsShowImage == value)
				{
					return;
				}
				_IsShowImage = value;
				OnPropertyChanged();
			}
		}
		private bool _IsShowImage;

		[FieldOrder(40)]
		[DisplayName("對話編號")]
		[LinkTo("TalkItem")]
		public string TalkID;

		[FieldHidden]
		private string originalTalkId;

		/// <summary>
		/// Not a column; this is the object TalkID links to. OnAfterItemParse keeps whatever it
		/// holds at that moment, and Reset assigns that back.
		/// </summary>
		[Filter]
		[FieldHidden]
		public NpcTalkItem TalkItem;

		[FieldHidden]
		private NpcTalkItem originalTalkItem;

		[FieldOrder(45)]
		[DisplayName("VoiceItem編號")]
		[LinkTo("VoiceItem")]
		public string VoiceItemID;

		[FieldHidden]
		[Filter]
		public NpcVoiceItem VoiceItem;

		[FieldOrder(50)]
		[DisplayName("預設行程")]
		public string DefScheduleId
		{
			get => _DefScheduleId;
			set
			{
				if (string.Equals(_DefScheduleId, value))
				{
					return;
				}
				_DefScheduleId = value;
				OnPropertyChanged();
			}
		}
		private string _DefScheduleId;

		[FieldHidden]
		private string originalDefScheduleId;

		[FieldOrder(55)]
		[DisplayName("行走策略")]
		[LinkTo("MoveItem")]
		public string MoveStrategyId;

		[FieldHidden]
		[Filter]
		public MoveTypeItem MoveItem;

		[FieldOrder(60)]
		[DisplayName("特效名稱")]
		public string EffectFileName
		{
			get => _EffectFileName;
			set
			{
				if (string.Equals(_EffectFileName, value))
				{
					return;
				}
				_EffectFileName = value;
				OnPropertyChanged();
			}
		}
		private string _EffectFileName;

		[FieldOrder(70)]
		[DisplayName("性別")]
		[FieldConverter(typeof(EnumConverter<Gender>))]
		public Gender Gender;

		[DisplayName("區域")]
		[FieldOrder(75)]
		[FieldConverter(typeof(EnumListConverter<Area>))]
		public List<Area> Area;

		/// <summary>
		/// Reset returns this to the parsed value, since OnAfterItemParse snapshots it into
		/// originalStatus.
		/// </summary>
		[FieldOrder(78)]
		[DisplayName("互動狀態")]
		[FieldConverter(typeof(EnumConverter<NpcStatus>))]
		public NpcStatus CurrentStatus
		{
			get => _CurrentStatus;
			set
			{
				if (_CurrentStatus == value)
				{
					return;
				}
				_CurrentStatus = value;
				OnPropertyChanged();
			}
		}
		private NpcStatus _CurrentStatus;

		[FieldHidden]
		private NpcStatus originalStatus;

		[FieldOrder(80)]
		[DisplayName("外觀編號")]
		[LinkTo("Appearance")]
		public string AppearanceId;

		[FieldHidden]
		private string originalAppearanceId;

		/// <summary>
		/// Starts as AppearanceItem.Default, so the snapshot holds that object unless something
		/// replaced it before OnAfterItemParse.
		/// </summary>
		[Filter]
		[FieldHidden]
		public AppearanceItem Appearance = AppearanceItem.Default;

		[FieldHidden]
		private AppearanceItem originalAppearance;

		[FieldOrder(90)]
		[DisplayName("屬性編號")]
		[LinkTo("CharacterItem")]
		public string CharacterId;

		[FieldHidden]
		[Filter]
		public CharacterPropertyItem CharacterItem;

		[FieldOrder(95)]
		[DisplayName("作息")]
		[LinkTo("BehaviourNodes")]
		public string BehaviourID;

		[DisplayName("出現條件")]
		[FieldOrder(1000)]
		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph AppearCondition;

		[FieldOrder(1010)]
		[DisplayName("行為")]
		[FieldConverter(typeof(BaseFlowGraphConverter))]
		public BaseFlowGraph Behaviour;

		[FieldOrder(100)]
		[DisplayName("互動夥伴(一個消失其他也消失)")]
		[FieldConverter(typeof(StringListConverter))]
		public List<string> Patrners
		{
			get => _Patrners;
			set
			{
				if (_Patrners == value)
				{
					return;
				}
				_Patrners = value;
				OnPropertyChanged();
			}
		}
		private List<string> _Patrners;

		/// <summary>
		/// Starts as an empty EnumArray; the converter then supplies one int per InventoryType.
		/// Unlike Flag, Reset does not touch it.
		/// </summary>
		[FieldOrder(110)]
		[DisplayName("喜愛程度")]
		[FieldConverter(typeof(EnumIntArrayConverter<InventoryType>))]
		public EnumArray<InventoryType, int> FavoriteLevel
		{
			get => _FavoriteLevel;
			set
			{
				if (_FavoriteLevel == value)
				{
					return;
				}
				_FavoriteLevel = value;
				OnPropertyChanged();
			}
		}
		private EnumArray<InventoryType, int> _FavoriteLevel = new EnumArray<InventoryType, int>();

		[DisplayName("作息點")]
		[FieldHidden]
		[Filter]
		public List<BehaviourItem> BehaviourNodes;

		/// <summary>
		/// Hidden string-keyed map of ints that starts as an empty dictionary. Reset calls Clear on
		/// it, so it must not be set to null.
		/// </summary>
		[FieldHidden]
		[Filter]
		public Dictionary<string, int> Flag
		{
			get => _Flag;
			set
			{
				if (_Flag == value)
				{
					return;
				}
				_Flag = value;
				OnPropertyChanged();
			}
		}
		private Dictionary<string, int> _Flag = new Dictionary<string, int>();

		/// <summary>
		/// Female maps to the female controller path, Child to the child path, and any other Gender
		/// value to the male path.
		/// </summary>
		[FieldHidden]
		public string AnimatorControllerPath
			=> Gender == Gender.Female ? GameConfig.NpcFemaleAnimatorPath
			: (Gender == Gender.Child ? GameConfig.NpcChildAnimatorPath
			: GameConfig.NpcMaleAnimatorPath);

		// 同一個時間點不知道為什麼會讀好幾次圖片，所以存起來
		[FieldHidden]
		[Filter]
		public Sprite HeadImage
		{
			// A sprite is requested only while the cache is null and ImageBigHeadId is set, with
			// the id passed to GameConfig.HeadImagePath as argument 0. If the load gives null, the
			// cache stays null and the next read tries again.
			get
			{
				if (headImage == null)
				{
					if (!string.IsNullOrEmpty(ImageBigHeadId))
					{
						headImage = Game.Resource.Load<Sprite>(string.Format(GameConfig.HeadImagePath, ImageBigHeadId));
					}
					if (headImage == null)
					{
						headImage = null;
					}
				}
				return headImage;
			}
		}

		[FieldHidden]
		[Filter]
		private Sprite headImage;

		/// <summary>
		/// Must run before Reset. Until it does, every original field holds its default (null,
		/// false or the enum's zero value), and Reset would write those in.
		/// </summary>
		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			originalDefaultAnimation = DefaultAnimation;
			originalIsTurn = IsTurn;
			originalTalkId = TalkID;
			originalTalkItem = TalkItem;
			originalDefScheduleId = DefScheduleId;
			originalStatus = CurrentStatus;
			originalAppearanceId = AppearanceId;
			originalAppearance = Appearance;
		}

		/// <summary>
		/// Restores the eight snapshot values in the order they were taken, then empties Flag.
		/// Name, Position, Rotation, IsShowImage and the other columns keep their current values.
		/// </summary>
		public void Reset()
		{
			DefaultAnimation = originalDefaultAnimation;
			IsTurn = originalIsTurn;
			TalkID = originalTalkId;
			TalkItem = originalTalkItem;
			DefScheduleId = originalDefScheduleId;
			CurrentStatus = originalStatus;
			AppearanceId = originalAppearanceId;
			Appearance = originalAppearance;
			Flag.Clear();
		}

		/// <summary>
		/// Joins Id, Name, DefaultAnimation, Position and Gender, with no space after the last
		/// comma.
		/// </summary>
		public override string ToString()
		{
			return $"{Id}, {Name}, {DefaultAnimation}, {Position},{Gender}";
		}
	}
}
