/*
 * AppearanceItem holds one character look as a tab-delimited record. It covers the model, the
 * hair, head and clothing part lists, three Scar entries, three PartColor sets, skin and hair
 * colors, wrinkle and obesity weights, and ids paired with morph, wearing, color and template
 * members. Each property setter stores a value and raises a change notification only when the
 * value differs: strings compare by content, lists and objects by reference. After parsing,
 * OnAfterItemParse overlays the template row's look when Module is set. Clone makes independent
 * copies of the part lists, scars and colors, and Default hands out one shared instance.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Fenratro.Data
{
    /// <summary>
    /// Columns are split on tab characters. FieldOrder values are spaced by 5 and run up to 200, so
    /// a new column can be placed between existing ones without renumbering them.
    /// </summary>
    [DelimitedRecord("\t")]
    public class AppearanceItem : Item, IAfterItemParse
    {
        /// <summary>
        /// These are backing fields for the notifying properties. MorphId, SkinColor, the other id
        /// fields and the hidden link members are plain public fields, so assigning them raises no
        /// change notification.
        /// </summary>
        string mDesc;
        string mModelName;
        List<string> mHair;
        Color mHairColor;
        string mHead;
        List<string> mBody;
        PartColor mBodyColor;
        List<string> mFeet;
        PartColor mFootColor;
        List<string> mFoot;
        PartColor mFeetColor;
        float mWrinkle;
        float mObesity;
        Scar mScar1;
        Scar mScar2;
        Scar mScar3;
        string mLips;
        string mMakeUp;

        #region Excel欄位

        [FieldOrder(5)]
        [DisplayName("描述")]
        public string Desc 
        { 
            get { return mDesc; }
            set
            {
                // Strings compare by value, so assigning an equal string, or null over null,
                // stores nothing and raises no notification.
                if (String.Equals(mDesc, value) == true) { return; }
                mDesc = value;
                OnPropertyChanged(nameof(Desc));
            }
        }

        /// <summary>
        /// 素體檔名
        /// </summary>
        [FieldOrder(10)]
        [DisplayName("素體名稱")]
        public string ModelName
        {
            get { return mModelName; }
            set
            {
                if (string.Equals(mModelName, value)
                    == true)
                { return; }
                mModelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }

        [FieldOrder(15)]
        [DisplayName("頭髮")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Hair
        {
            get { return mHair; }
            set
            {
                // Lists compare by reference. Assigning a new list with the same items still
                // notifies, while adding to or removing from the current list in place never does.
                if (ReferenceEquals(mHair, value) == true) { return; }
                mHair = value;
                OnPropertyChanged(nameof(Hair));
            }
        }

        [FieldOrder(20)]
        [DisplayName("上半身")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Body
        {
            get { return mBody; }
            set
            {
                if (ReferenceEquals(mBody, value) == true) { return; }
                mBody = value;
                OnPropertyChanged(nameof(Body));
            }
        }

        [FieldOrder(25)]
        [DisplayName("下半身")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Feet
        {
            get { return mFeet; }
            set
            {
                if (ReferenceEquals(mFeet, value) == true) { return; }
                mFeet = value;
                OnPropertyChanged(nameof(Feet));
            }
        }

        [FieldOrder(30)]
        [DisplayName("腳")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Foot
        {
            get { return mFoot; }
            set
            {
                if (ReferenceEquals(mFoot, value) == true) { return; }
                mFoot = value;
                OnPropertyChanged(nameof(Foot));
            }
        }

        /// <summary>
        /// Morph, Wearing, Colors and Module are FieldHidden, so they are not columns of the
        /// record. Each one is named by a LinkTo attribute on the id column just above it.
        /// </summary>
        [FieldOrder(35)]
        [LinkTo("Morph")]
        [DisplayName("臉部變形編號")]
        public string MorphId;

        /// <summary>
        /// 變形數值檔
        /// </summary>
        [FieldHidden]
        public List<MorphItem> Morph;

        [FieldOrder(40)]
        [LinkTo("Wearing")]
        [DisplayName("配件編號")]
        public string WearingId;

        [FieldHidden]
        public List<WearItem> Wearing;

        [FieldOrder(120)]
        [LinkTo("Colors")]
        [DisplayName("隨機變色編號")]
        public string ColorsId;

        [FieldHidden]
        public List<PartColorItem> Colors;

        /// <summary>
        /// The copy gets new part lists, Scar objects and PartColor objects, so editing them leaves
        /// this item untouched. Morph, Wearing, Colors, Module and the strings stay shared, because
        /// MemberwiseClone copies references. All ten copied members must be non-null: a null list
        /// makes the List constructor throw ArgumentNullException, and a null Scar or PartColor
        /// throws NullReferenceException. Because the assignments go through the setters, the clone
        /// raises its own change notifications.
        /// </summary>
        public AppearanceItem Clone()
        {
            var clone = (AppearanceItem)MemberwiseClone();
            clone.Hair = new List<string>(Hair);
            clone.Body = new List<string>(Body);
            clone.Feet = new List<string>(Feet);
            clone.Foot = new List<string>(Foot);

            clone.Scar1 = Scar1.Clone();
            clone.Scar2 = Scar2.Clone();
            clone.Scar3 = Scar3.Clone();
            clone.BodyColor = BodyColor.Clone();
            clone.FootColor = FootColor.Clone();
            clone.FeetColor = FeetColor.Clone();
            return clone;
        }

        [FieldOrder(45)]
        [DisplayName("膚色")]
        public float SkinColor;

        [FieldOrder(50)]
        [DisplayName("眉毛")]
        [FieldConverter(typeof(JsonConverter<Scar>))]
        public Scar Scar1 
        {
            get { return mScar1; }
            set
            {
                if (ReferenceEquals(mScar1, value) == true) { return; }
                mScar1 = value;
                // ScaePrams is rebuilt from Scar1, Scar2 and Scar3 on every read, so it is
                // notified before the scar itself. Scar2 and Scar3 raise the same pair of
                // notifications.
                OnPropertyChanged(nameof(ScaeParams));
                OnPropertyChanged(nameof(Scar1));
            }
        }

        [FieldOrder(55)]
        [DisplayName("疤痕1")]
        [FieldConverter(typeof(JsonConverter<Scar>))]
        public Scar Scar2
        {
            get { return mScar2; }
            set
            {
                if (ReferenceEquals(mScar2, value) == true) { return; }
                mScar2 = value;
                OnPropertyChanged(nameof(ScaeParams));
                OnPropertyChanged(nameof(Scar2));
            }
        }

        [FieldOrder(60)]
        [DisplayName("疤痕2")]
        [FieldConverter(typeof(JsonConverter<Scar>))]
        public Scar Scar3
        {
            get { return mScar3; }
            set
            {
                if (ReferenceEquals(mScar3, value) == true) { return; }
                mScar3 = value;
                OnPropertyChanged(nameof(ScaeParams));
                OnPropertyChanged(nameof(Scar3));
            }
        }

        [FieldOrder(65)]
        [DisplayName("衣服顏色")]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor BodyColor 
        {
            get { return mBodyColor; }
            set
            {
                if (ReferenceEquals(mBodyColor, value) == true) { return; }
                mBodyColor = value;
                OnPropertyChanged(nameof(BodyColor));
            }
        }

        [FieldOrder(70)]
        [DisplayName("褲子顏色")]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor FootColor
        {
            get { return mFootColor; }
            set
            {
                if (ReferenceEquals(mFootColor, value) == true) { return; }
                mFootColor = value;
                OnPropertyChanged(nameof(FootColor));
            }
        }

        [FieldOrder(75)]
        [DisplayName("鞋子顏色")]
        [FieldConverter(typeof(JsonConverter<PartColor>))]
        public PartColor FeetColor
        {
            get { return mFeetColor; }
            set
            {
                if (ReferenceEquals(mFeetColor, value) == true) { return; }
                mFeetColor = value;
                OnPropertyChanged(nameof(FeetColor));
            }
        }

        [FieldOrder(80)]
        [DisplayName("頭髮顏色")]
        [FieldConverter(typeof(ColorConverter))]
        public Color HairColor
        {
            get { return mHairColor; }
            set
            {
                // Unity's Color equality is approximate, so a change too small to register is
                // neither stored nor notified.
                if (mHairColor == value) { return; }
                mHairColor = value;
                OnPropertyChanged(nameof(HairColor));
            }
        }

        [FieldOrder(85)]
        [DisplayName("皺紋")]
        public float Wrinkle
        {
            get { return mWrinkle; }
            set
            {
                // Float comparison here is exact, so any different value is stored and notified,
                // however small the difference. Assigning NaN always notifies, since NaN never
                // equals itself.
                if (mWrinkle == value) { return; }
                mWrinkle = value;
                OnPropertyChanged(nameof(Wrinkle));
            }
        }

        [FieldOrder(90)]
        [DisplayName("肥胖紋")]
        public float Obesity
        {
            get { return mObesity; }
            set
            {
                if (mObesity == value) { return; }
                mObesity = value;
                OnPropertyChanged(nameof(Obesity));
            }
        }

        [FieldOrder(95)]
        [DisplayName("頭部")]
        public string Head
        {
            get { return mHead; }
            set
            {
                if (String.Equals(mHead, value) == true) { return; }
                mHead = value;
                OnPropertyChanged(nameof(Head));
            }
        }

        [FieldOrder(100)]
        [DisplayName("嘴唇")]
        public string Lips
        {
            get { return mLips; }
            set
            {
                if (string.Equals(mLips, value) == true) { return; }
                mLips = value;
                OnPropertyChanged(nameof(Lips));
            }
        }

        [FieldOrder(105)]
        [DisplayName("化妝")]
        public string MakeUp
        {
            get { return mMakeUp; }
            set
            {
                if (string.Equals(mMakeUp, value) == true) { return; }
                mMakeUp = value;
                OnPropertyChanged(nameof(MakeUp));
            }
        }

        /// <summary>
        /// When Module is filled, OnAfterItemParse replaces much of this row's look with the
        /// template's values. FieldOrder 200 places this id after every other column.
        /// </summary>
        [LinkTo("Module")]
        [DisplayName("模板編號")]
        [FieldOrder(200)]
        public string ModuleID;

        [FieldHidden]
        public AppearanceItem Module;

        #endregion Excel欄位

        /// <summary>
        /// Holds the list built by the most recent ScaeParams read.
        /// </summary>
        [FieldHidden]
        List<Scar> _scaeParams;

        [FieldHidden]
        public List<Scar> ScaeParams 
        {
            // Each read builds a new list, so two reads return different list objects. Adding or
            // removing entries does not change Scar1 to Scar3, but editing a Scar inside the list
            // does, because the entries are the same objects.
            get 
            {
                _scaeParams = new List<Scar>()
                {
                    Scar1,
                    Scar2, 
                    Scar3, 
                };
                return _scaeParams; 
            }
        }

        public override string ToString()
        {
            // Hair, Body, Feet, Morph and Wearing must be non-null, since their Count is read. For
            // Default this prints its Id, an empty Desc, ma00000, then the counts 1, 1, 1, 0, 0.
            return $"{Id}, {Desc}, {ModelName}, {Hair.Count}, {Body.Count}, {Feet.Count}, {Morph.Count}, {Wearing.Count}";
        }

        /// <summary>
        /// With no template the row stays exactly as read. Otherwise the template's model, head,
        /// hair, hair and skin color, wrinkle, obesity, scars, lips, makeup and the morph and color
        /// links overwrite this row's values. Desc, Body, Feet, Foot, the three PartColor sets,
        /// WearingId and Wearing keep this row's own values.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (Module == null) { return; }
            ModelName = Module.ModelName;
            Head = Module.Head;
            // Hair, the three scars, Morph and Colors are assigned by reference. This item and its
            // template then share those objects, and editing one in place changes both.
            Hair = Module.Hair;
            HairColor = Module.HairColor;
            SkinColor = Module.SkinColor;
            Wrinkle = Module.Wrinkle;
            Obesity = Module.Obesity;
            Scar1 = Module.Scar1;
            Scar2 = Module.Scar2;
            Scar3 = Module.Scar3;
            Lips = Module.Lips;
            MakeUp = Module.MakeUp;
            MorphId = Module.MorphId;
            Morph = Module.Morph;
            ColorsId = Module.ColorsId;
            Colors = Module.Colors;
        }

        /// <summary>
        /// A single instance is shared by every caller of Default, so changing its members changes
        /// them everywhere; call Clone() before editing. Desc, Lips, MakeUp, MorphId, ColorsId and
        /// Module stay null, Obesity is 0, SkinColor is 1 and HairColor is white. Every member that
        /// Clone copies is non-null, so Clone works on it.
        /// </summary>
        [FieldHidden]
        static AppearanceItem _default = new AppearanceItem()
        {
            ModelName = "ma00000",
            Hair = new List<string>() { "ma00000" },
            Body = new List<string>() { "ma00000" },
            Feet = new List<string>() { "ma00000" },
            Foot = new List<string>() { "ma00000" },
            Head = "ma00000",
            Morph = new List<MorphItem>(),
            Wearing = new List<WearItem>(),
            SkinColor = 1,
            Scar1 = new Scar(),
            Scar2 = new Scar(),
            Scar3 = new Scar(),
            BodyColor = new PartColor(),
            FootColor = new PartColor(),
            FeetColor = new PartColor(),
            HairColor = Color.white,
            Wrinkle = 0,
            Colors = new List<PartColorItem>()
        };

        [FieldHidden]
        public static AppearanceItem Default
        {
            get
            {
                return _default;
            }
        }
    }

    /// <summary>
    /// Placement data for one scar texture. Offset and Scale default to zero vectors and are
    /// written through ShortVector2Converter, Rotation defaults to 0, and TextureName starts as an
    /// empty string rather than null.
    /// </summary>
    public class Scar
    {
        [JsonConverter(typeof(Fenratro.Data.Converter.ShortVector2Converter))]
        public Vector2 Offset;
        [JsonConverter(typeof(Fenratro.Data.Converter.ShortVector2Converter))]
        public Vector2 Scale;
        public float Rotation { get; set; }

        public string TextureName { get; set; } = string.Empty;

        public Scar Clone()
        {
            // The copy is fully independent: Offset and Scale are Vector2 values and TextureName
            // is an immutable string.
            var clone = (Scar)MemberwiseClone();
            clone.Offset = Offset;
            clone.Scale = Scale;
            return clone;
        }
    }

    /// <summary>
    /// Three colors, each starting as white and written through ShortColorConverter, plus an
    /// Opacity that starts at 0.
    /// </summary>
    public class PartColor
    {
        [JsonConverter(typeof(Fenratro.Data.Converter.ShortColorConverter))]
        public Color Color1 { get; set; } = Color.white;
        [JsonConverter(typeof(Fenratro.Data.Converter.ShortColorConverter))]
        public Color Color2 { get; set; } = Color.white;
        [JsonConverter(typeof(Fenratro.Data.Converter.ShortColorConverter))]
        public Color Color3 { get; set; } = Color.white;

        public float Opacity { get; set; }

        public PartColor Clone()
        {
            // Color is a value type, so the copy shares nothing with the original.
            var clone = (PartColor)MemberwiseClone();
            clone.Color1 = Color1;
            clone.Color2 = Color2;
            clone.Color3 = Color3;
            return clone;
        }
    }
}
