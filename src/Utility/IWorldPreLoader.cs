using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// Spreads the building of world objects over the frames: loads are registered with their
    /// kind and distance and started nearest first, a few at a time.
    /// </summary>
    public interface IWorldPreLoader
    {
        /// <summary>
        /// Registers a load; the returned Preloader's OnCompele must be called when it is done.
        /// </summary>
        Preloader Registered(PreLoaderType type, float distance, Action load);

        /// <summary>
        /// Drops a registration, started or not, and recycles its Preloader.
        /// </summary>
        void UnRegistered(Preloader loader);
    }
}
