// Stand-in for the Bnoerj steering library (not the library): a vehicle that keeps its position, speed, force and radius, and the proximity-database token that follows a vehicle's position.
using UnityEngine;

namespace Bnoerj.AI.Steering
{
    /// <summary>A steered vehicle: where it is and how fast and hard it may move.</summary>
    public interface IVehicle
    {
        Vector3 Position { get; set; }
        float Radius { get; set; }
        float Speed { get; set; }
        float MaxSpeed { get; set; }
        float MaxForce { get; set; }
    }

    /// <summary>A vehicle's entry in a proximity database, told of each new position.</summary>
    public interface ITokenForProximityDatabase<T>
    {
        void UpdateForNewPosition(Vector3 position);
    }

    /// <summary>A plain vehicle: the values set are the values read.</summary>
    public class SimpleVehicle : IVehicle
    {
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; } = Vector3.forward;
        public float Radius { get; set; }
        public float Speed { get; set; }
        public float MaxSpeed { get; set; }
        public float MaxForce { get; set; }
    }
}
