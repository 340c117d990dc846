/*
 * Declares an empty class whose constructor does nothing.
 */
namespace MelneTec
{
    class Common
    {
        public Common()
        {
            
        }
    }
}
