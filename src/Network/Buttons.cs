/*
 * Each constant uses its own bit, so buttons combine in one uint with bitwise OR.
 */
namespace MMORPG.Network
{
    // Input button bit flags.
    public static class Buttons
    {
        public const uint Primary = 1u << 0;
        public const uint Secondary = 1u << 1;
        public const uint Interact = 1u << 2;
        public const uint Dash = 1u << 3;
    }
}
