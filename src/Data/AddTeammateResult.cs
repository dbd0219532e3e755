/*
 * Names the possible results of trying to add a teammate.
 */
namespace Fenratro.Data
{
    public enum AddTeammateResult
    {
        AlreadyExists,
        OthersProblem,
        Full,
        Success,
    }
}
