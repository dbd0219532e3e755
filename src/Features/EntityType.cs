/*
 * Kinds by which entities are created, listed and deleted in bulk.
 */
namespace Fenratro.Features
{
    public enum EntityType
    {
        PLAYER,
        NPC,
        TERRAIN,
        NAVMESH,
        DTHING,
        EVENT_CUBE,
        BATTLEUNIT,
    }
}
