/*
 * Single-bit message box button flags, combined with bitwise OR; YES | NO is 6.
 */
namespace WelveRex
{
    static class THMessageBoxFlags
    {
        public static uint OK = (1 << 0);
        public static uint YES = (1 << 1);
        public static uint NO = (1 << 2);
        public static uint CANCEL = (1 << 3);
    }
}
