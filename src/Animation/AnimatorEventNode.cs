/*
 * Defines the base for editor-placed timeline nodes: a stored position, a shallow Clone, and
 * virtual Execute hooks that concrete event nodes override.
 */
using Fenratro.Data.Converter;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Fenratro.Animation
{
    public abstract class Component : ICloneable
    {
        /// <summary>
        /// The editor rectangle is excluded from JSON; only x and y are saved.
        /// </summary>
        [JsonIgnore]
        public Rect rect;
        public float x, y;

        public object Clone()
        {
            // MemberwiseClone copies fields shallowly, so reference fields such as the GUIStyles
            // are shared with the copy.
            return MemberwiseClone();
        }
    }

    public abstract class AnimatorEventNode : Component, IExecutable
    {
        protected GUIStyle fof;
        protected GUIStyle Normal, Selected;

        public float time;

        public AnimatorEventNode()
        {
            // Sets the default 13 by 30 node size.
            rect.width = 13;
            rect.height = 30;
        }

        public virtual void Execute()
        {

        }

        public virtual void Execute(GameObject parent)
        {

        }
    }
}
