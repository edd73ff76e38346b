/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace WelveRex
{
    class THTileProcessor
    {
        public THTileProcessor()
        {
        }
    }
}
