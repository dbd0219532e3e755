using System;
using Artemis;

namespace Fenratro.Events
{
    /// <summary>
    /// The player ambushes the NPC of TargetEntity.
    /// </summary>
    public class AmbushEventArgs : EventArgs
    {
        public Entity TargetEntity { get; set; }
    }
}
