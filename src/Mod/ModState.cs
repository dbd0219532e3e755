/*
 * Names two states of a mod, Debug and Remote.
 */
namespace Fenratro.Mod
{
    public enum ModState
    {
        Debug,
        Remote,
    }
}
