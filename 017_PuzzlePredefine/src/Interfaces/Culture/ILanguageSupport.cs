/*
 * Returns a string for one or more keys passed as params.
 */
namespace Puzzle.Predefine.Interfaces.Culture
{
    /// <summary> Resource的方式，有多國語言功能 </summary>
    public interface ILanguageSupport
    {
        string GetString(params string[] keys);
    }
}
