/*
 * Kinds of big-map icon; MapController.SetIconSprite gives each kind a sprite.
 */
namespace Fenratro.UI
{
    public enum QuestMapIconType
    {
        Player,
        Quest,
        Area,
        Teleporter,
        Herb,
        Minaeral,
        Bug,
    }
}
