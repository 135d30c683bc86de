/*
 * Four facing directions for animation, each with an explicit integer value.
 */
namespace MMORPG.Game.Animation
{
    public enum Dir
    {
        S = 0,
        N = 1,
        E = 2,
        W = 3,
    }
}
