/*
 * Styling mode of a series, read and set per line.
 */
namespace M2UIControl.Enums
{
    public enum SeriesStyleType
    {
        Default,

        Custom,
    }
}
