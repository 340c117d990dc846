using System;

namespace TWWatchList
{
    /// <summary>
    /// Marks a parameter as validated not to be null by <see cref="Guard"/> methods.
    /// </summary>
    public sealed class ValidatedNotNullAttribute : Attribute { }

    /// <summary>
    /// Extension-style argument checks; the attribute on the parameter tells analyzers the value is
    /// non-null after the call returns.
    /// </summary>
    public static class Guard
    {
        public static void NotNull<T>([ValidatedNotNull] this T value, string name)
            where T : class
        {
            // Reference comparison only, since T is constrained to a class; throws with the
            // caller's parameter name.
            if (value == null)
                throw new ArgumentNullException(name);
        }
    }
}
