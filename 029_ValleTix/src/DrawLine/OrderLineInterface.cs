/*
 * Drawable line with a read-only m_unicode string and a TC_DrawLine method.
 */
namespace ValleTix.DrawLine
{
    public interface OrderLineInterface
    {
        string m_unicode { get; }
        void TC_DrawLine();
    }
}
