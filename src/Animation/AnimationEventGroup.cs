/*
 * Declares an empty class with no fields, members or behavior.
 */
namespace Fenratro.Animation
{
    public class AnimationEventGroup
    {
    }
}
