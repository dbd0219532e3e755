/*
 * Animator event node that spawns a visual effect by copying its configured fields into an
 * EffectEventArgs and sending it through Game.Event. The position, rotation and scale offsets
 * serialize through ShortVector3Converter, while fields marked JsonIgnore stay out of the saved
 * track. The battle flags for target placement and emitting are passed through unchanged; this
 * node itself spawns nothing. The parameterless Execute sends the same event with no source
 * object.
 */
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Flow;
using Fenratro.Events;
using Fenratro.Data.Converter;

namespace Fenratro.Animation
{
	/// <summary>
	/// 播放特效
	/// </summary>
	[EventNode("播放特效")]
    public class EffectEventNode : AnimatorEventNode
    {
        /// <summary>
        /// The 000 format pads to three digits, so an index of 7 gives Link007.
        /// </summary>
        const string PrefixLinkName = "Link{0:000}";

        public AnimalAttachPoint parentAttachPoint;

		/// <summary>
		/// 生存時間<para/>
		/// 0 = Loop
		/// </summary>
		[InputField("生存時間\n0 = Loop")]
		public float timeout = 1f;

		/// <summary>
		/// 特效路徑<para/>
        /// Assets/Resources/Effect/Battle/xxx
		/// </summary>
		public string prefabName = string.Empty;
		/// <summary>
		/// Sent as ParentPath alongside the prefab path.
		/// </summary>
		public string relativePath = string.Empty;

        /// <summary>
        /// 特效位置偏移
        /// </summary>
		[JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 position = Vector3.zero;

        /// <summary>
        /// 特效角度偏移
        /// </summary>
        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 rotation = Vector3.zero;

		/// <summary>
		/// 特效大小
		/// </summary>
		[JsonConverter(typeof(ShortVector3Converter))]
		public Vector3 scale = Vector3.one;

        [InputField("不黏在父物件上")]
        public bool ignoreParent;

        [InputField("忽略父物件的旋轉")]
        public bool ignoreParentRotation;

		[InputField("[戰鬥] 是否產生在目標上")]
		public bool isOnTarget;

		[InputField("[戰鬥] 發射特效")]
		public bool isEmitter;

		public string attachPointPath;
		public AnimalAttachPoint targetAttachPoint;

        [InputField("[戰鬥] 發射反向")]
        public bool isEmitReverse;

        [InputField("[戰鬥] 發射物件前方朝目標骨架")]
        public bool isEmitForward;

        [JsonIgnore]
        GameObject editableObject;

        [JsonIgnore]
        GameObject prefabObject;
        [JsonIgnore]
        Transform attachPoint;
        [JsonIgnore]
        System.Type enumType;
        [JsonIgnore]
        string[] names;
        [JsonIgnore]
        int[] values;

		[JsonIgnore]
        int animParentAttachPoint;
        [JsonIgnore]
        int animTargetAttachPoint;

        public EffectEventNode()
        {

        }

        /// <summary>
        /// Forwards null, so the effect event goes out with no Source object.
        /// </summary>
        public override void Execute()
        {
            Execute(null);
        }

        public override void Execute(GameObject parent)
        {
            // Duration takes timeout as is, so the 0 that the field's label marks as looping
            // reaches the receiver unchanged as 0.
            var args = new EffectEventArgs
            {
                Source = parent,
                Duration = timeout,
                PrefabPath = prefabName,
                Position = position,
                Rotation = rotation,
                Scale = scale,

                ParentPath = relativePath,

                IgnoreParent = ignoreParent,
                IgnoreParentRotation = ignoreParentRotation,
                
                IsOnTarget = isOnTarget,
                IsEmitter = isEmitter,
                IsEmitReverse = isEmitReverse,
                IsEmitForward = isEmitForward,

                AttachPointPath = attachPointPath,
                ParentAttachPoint = parentAttachPoint,
                TargetAttachPoint = targetAttachPoint,
            };
            Game.Event.Send(args);
        }
    }
}
