using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// What a save list shows of a save without loading it: its screenshot and its mod.
    /// </summary>
    public interface ISimpleSaveData
    {
        string ScreenShot { get; }

        Vector2 ScreenShotSize { get; }

        string ModId { get; }

        string ModName { get; }
    }
}
