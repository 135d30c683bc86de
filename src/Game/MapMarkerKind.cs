/*
 * Kinds of map marker, numbered from zero in declaration order.
 */
namespace MMORPG.Game
{
    public enum MapMarkerKind
    {
        PlayerSpawn,
        Enemy,
        Npc,
        Portal,
        Vault,
        Boss,
    }
}
