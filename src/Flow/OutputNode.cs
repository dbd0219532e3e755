/*
 * Base types for graph nodes. Each node keeps its editor position and the graph that bound it, and
 * OutputNode<T> exposes a typed value through the untyped IOutput.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Flow
{
    public abstract class OutputNode : ICloneable
    {
        [JsonIgnore]
        public INodeGraph Graph { get; private set; }
        [JsonIgnore]
        public Rect rect;
        public float x;
        public float y;

        internal virtual void OnArgumentChange() { }
        /// <summary>
        /// BaseFlowGraph calls this for each node when its Output is set. Overrides that need Graph
        /// must call base, since this is where Graph is set.
        /// </summary>
        internal virtual void OnAfterDeserialize(INodeGraph graph) => Graph = graph;
        internal virtual void OnBeforeSerialize(INodeGraph graph) { }

        /// <summary>
        /// 淺拷貝
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
            => MemberwiseClone() as OutputNode;
    }

    public abstract class OutputNode<T> : OutputNode, IOutput
    {
        public abstract T GetValue();

        public override string ToString()
        {
            // For a non-null value GetValue runs twice, so any effect it has happens twice.
            if (GetValue() == null)
            {
                return "NULL !!";
            }
            else
            {
                return GetValue().ToString();
            }
        }

        object IOutput.GetValue() => GetValue();
    }
}
