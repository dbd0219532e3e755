namespace Fenratro.Utility
{
    /// <summary>
    /// The kind of thing the world preloader loads, also used as its queue priority.
    /// </summary>
    public enum PreLoaderType
    {
        All = 0,

        // Near and far scene details; SceneDetailThingComponent casts 4000 and 1000 for them, the way
        // NpcCreate picks Winw and ThinW.
        ThinW = 1000,
        Winw = 4000,

        DetailThing = 2000,
        BigThing = 3000,
        EventBox = 5000,
        Character = 6000,
        Terrain = 7000,
    }
}
