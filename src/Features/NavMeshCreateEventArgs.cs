using System;
using Fenratro.Map;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The arguments of a navmesh block entity (NavMeshTemplate): its manager and the block's centre.
    /// </summary>
    public class NavMeshCreateEventArgs : EventArgs
    {
        public NavMeshManager NavMeshManager { get; set; }

        public Vector3 Position { get; set; }
    }
}
