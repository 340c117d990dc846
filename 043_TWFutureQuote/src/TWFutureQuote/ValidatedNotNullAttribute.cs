/*
 * Empty marker attribute with no members or usage restrictions of its own.
 */
using System;
using System.Windows;

namespace TWFutureQuote
{
    public sealed class ValidatedNotNullAttribute : System.Attribute
    {
        public ValidatedNotNullAttribute() { }
    }
}
