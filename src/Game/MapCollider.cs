/*
 * Empty marker component that must sit beside a 2D collider.
 */
using UnityEngine;

namespace MMORPG.Game
{
    [RequireComponent(typeof(Collider2D))]
    public class MapCollider : MonoBehaviour
    {
    }
}
