// Stand-in for the Unity engine's assertions: the game's files only import the namespace.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
