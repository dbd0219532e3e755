using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// One load registered with the WorldPreLoader. Whoever runs the load calls OnCompele when the
    /// object is built (or given up), which lets the preloader start the next load.
    /// </summary>
    public class Preloader
    {
        public Action OnCompele;

        internal PreLoaderType Type { get; set; }

        internal float Distance { get; set; }

        internal Action Load { get; set; }

        /// <summary>
        /// When the load was started (Time.time), or a negative value while it waits.
        /// </summary>
        internal float StartTime { get; set; } = -1f;

        internal bool Done { get; set; }
    }
}
