using System;
using System.Collections.Generic;
using Fenratro.Animation;
using UnityEngine;

namespace Fenratro.Events
{
    /// <summary>
    /// An effect to spawn: the prefab (under GameConfig.EffectPrefabPathFormat), how long it lives
    /// (0 keeps it), its offset, turn and size, where on the source or the targets it sits, and
    /// whether it flies from the source to the targets.
    /// </summary>
    public class EffectEventArgs : EventArgs
    {
        public GameObject Source { get; set; }
        public float Duration { get; set; }
        public string PrefabPath { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Rotation { get; set; }
        public Vector3 Scale { get; set; } = Vector3.one;

        /// <summary>
        /// The child of the source the effect is attached to; empty for the source itself.
        /// </summary>
        public string ParentPath { get; set; }

        public bool IgnoreParent { get; set; }
        public bool IgnoreParentRotation { get; set; }

        public bool IsOnTarget { get; set; }
        public bool IsEmitter { get; set; }
        public bool IsEmitReverse { get; set; }
        public bool IsEmitForward { get; set; }

        /// <summary>
        /// The child of each target the effect is placed on or flies to.
        /// </summary>
        public string AttachPointPath { get; set; }
        public AnimalAttachPoint ParentAttachPoint { get; set; }
        public AnimalAttachPoint TargetAttachPoint { get; set; }

        /// <summary>
        /// The targets, filled in by EventRouter.EffectHandler.EffectPostProcess (the battle's).
        /// </summary>
        public List<GameObject> Target { get; set; }
    }
}
