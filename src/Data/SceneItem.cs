/*
 * Defines the scene data records. SceneDetailThing keeps a name, a culling level and a transform
 * as plain fields, so editing them raises no change notification. Extend is the only member that
 * notifies. VillageThingItem can replace the parsed LoadType with a configured default after
 * parsing. SceneItem describes a region with an enabled flag. SceneObjectItem places a named
 * object with a condition graph and starts with empty strings and zero vectors.
 */
using FileHelpers;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Resource;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;

namespace Fenratro.Data
{
    public class SceneDetailThing : Item
    {
        /// <summary>
        /// 物件名稱
        /// </summary>
        [DisplayName("物件名稱")]
        [FieldOrder(20)]
        public string Name;

        /// <summary>
        /// 讀取範圍
        /// </summary>
        [DisplayName("讀取範圍")]
        [FieldOrder(30)]
        [FieldConverter(typeof(EnumConverter<CullingLevel>))]
        public CullingLevel LoadType;

        /// <summary>
        /// 座標
        /// </summary>
        [DisplayName("座標")]
        [FieldOrder(40)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Position;

        /// <summary>
        /// 旋轉
        /// </summary>
        [DisplayName("旋轉")]
        [FieldOrder(50)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Rotation;

        /// <summary>
        /// 大小
        /// </summary>
        [DisplayName("大小")]
        [FieldOrder(60)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Scale;

        private Vector3 extend;

        [DisplayName("範圍")]
        [FieldOrder(70)]
        [FieldConverter(typeof(Vector3Converter))]
        public Vector3 Extend
        {
            get { return extend; }
            set
            {
                // Unity's Vector3 equality is approximate. A change smaller than its tolerance
                // returns early, so the new value is neither stored nor announced.
                if(extend == value)
                {
                    return;
                }
                extend = value;
                OnPropertyChanged(nameof(Extend));
            }
        }
    }

    public class VillageThingItem : SceneDetailThing, IAfterItemParse
    {
        /// <summary>
        /// Whenever the configured default is not None, it overwrites the LoadType read from data.
        /// With None, the parsed value stays.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if(GameConfig.DefaultVillageItemLoadValue != CullingLevel.None)
            {
                LoadType = GameConfig.DefaultVillageItemLoadValue;
            }
        }
    }

    /// <summary>
    /// A position, extent and enabled flag. Each setter notifies only on a real change, and
    /// position and extent use the same approximate Vector3 comparison.
    /// </summary>
    public class SceneItem : Item
    {
        private Vector3 position;
        [FieldConverter(typeof(Vector3Converter))]
        [FieldOrder(10)]
        public Vector3 Position
        {
            get { return position; }
            set
            {
                if (position == value)
                {
                    return;
                }
                position = value;
                OnPropertyChanged("Position");
            }
        }

        private Vector3 extend;
        [FieldConverter(typeof(Vector3Converter))]
        [FieldOrder(20)]
        public Vector3 Extend
        {
            get { return extend; }
            set
            {
                if (extend == value)
                {
                    return;
                }
                extend = value;
                OnPropertyChanged("Extend");
            }
        }

        private bool enabled;

        [FieldOrder(30)]
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled == value)
                {
                    return;
                }
                enabled = value;
                OnPropertyChanged("Enabled");
            }
        }
    }
 

    [Hidden]
    public class SceneObjectItem : Item
    {
        /// <summary>
        /// The initializers give a new instance empty strings and zero vectors instead of nulls.
        /// </summary>
        private string name = "";
        /// <summary>
        /// 名稱
        /// </summary>
        [FieldOrder(5)]
        [DisplayName("描述")]
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                {
                    return;
                }
                name = value;
                OnPropertyChanged("Name");
            }
        }

        private string objectName = "";
        /// <summary>
        /// 名稱
        /// </summary>
        [FieldOrder(15)]
        [DisplayName("物件")]
        public string ObjectName
        {
            get { return objectName; }
            set
            {
                if (objectName == value)
                {
                    return;
                }
                objectName = value;
                OnPropertyChanged("ObjectName");
            }
        }

        private Vector3 position = Vector3.zero;
        /// <summary>
        /// 座標
        /// </summary>
        [FieldConverter(typeof(Vector3Converter))]
        [FieldOrder(20)]
        [DisplayName("位置")]
        public Vector3 Position
        {
            get { return position; }
            set
            {
                if (position == value)
                {
                    return;
                }
                position = value;
                OnPropertyChanged("Position");
            }
        }

        private Vector3 eulerAngles = Vector3.zero;
        /// <summary>
        /// 角度
        /// </summary>
        [FieldConverter(typeof(Vector3Converter))]
        [FieldOrder(40)]
        [DisplayName("角度")]
        public Vector3 EulerAngles
        {
            get { return eulerAngles; }
            set
            {
                if (eulerAngles == value)
                {
                    return;
                }
                eulerAngles = value;
                OnPropertyChanged("EulerAngles");
            }
        }

        /// <summary>
        /// A reference comparison: only assigning a different graph object notifies.
        /// </summary>
        private BaseFlowGraph condition;
        /// <summary>
        /// 條件
        /// </summary>
        [FieldOrder(75)]
        [DisplayName("條件")]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        public BaseFlowGraph Condition
        {
            get { return condition; }
            set
            {
                if(condition == value)
                {
                    return;
                }
                condition = value;
                OnPropertyChanged(nameof(Condition));
            }
        }

        /// <summary>
        /// Id and Name joined by two spaces; Id "A1" with Name "Door" gives "A1  Door".
        /// </summary>
        public override string ToString()
        {
            return $@"{Id}  {Name}";
        }
    }
}
