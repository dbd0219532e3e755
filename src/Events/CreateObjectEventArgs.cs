using System;

namespace Fenratro.Events
{
    /// <summary>
    /// Asks for an instance of the prefab at Path; Completed gets the GameObject, or null when it
    /// could not be loaded. LevelOne requests are served first.
    /// </summary>
    public class CreateObjectEventArgs : EventArgs
    {
        public enum CreatePriority
        {
            LevelOne,
            LevelThree
        }

        public CreatePriority Priority { get; set; }
        public string Path { get; set; }
        public Action<object> Completed { get; set; }
    }
}
