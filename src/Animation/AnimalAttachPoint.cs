/*
 * Lists four named attach points: head, body, foot and top.
 */
namespace Fenratro.Animation
{
    public enum AnimalAttachPoint
    {
        Head,
        Body,
        Foot,
        Top,
    }
}
