using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;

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
