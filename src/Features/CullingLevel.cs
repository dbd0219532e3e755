namespace Fenratro.Features
{
    /// <summary>
    /// Distance levels in increasing order, one for each threshold of CullingLevelValue; None is
    /// nearer than the first.
    /// </summary>
    public enum CullingLevel
    {
        None,
        Closest,
        Near,
        Mid,
        Far,
        NpcVisible,
        NpcPool,
        SceneLoad64,
        SceneLoad96,
        SceneLoad128,
        SceneLoad256,
        SceneLoad512,
        TerrainVisible,
    }
}
