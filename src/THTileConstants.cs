/*
 * Defines the shared tile size constant of sixteen.
 */
namespace WelveRex
{
    internal class THTileConstants
    {
        public const int TILE_SIZE = 16;
    }
}
