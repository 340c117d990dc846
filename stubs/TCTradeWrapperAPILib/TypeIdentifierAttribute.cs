// The linked event delegate copies carry [TypeIdentifier], which would make the compiler treat
// them as embedded interop types that other assemblies can't use; this stand-in library is the
// delegates' home, so inside its namespace the attribute resolves to this plain marker instead.
using System;

namespace TCTradeWrapperAPILib
{
    [AttributeUsage(AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}
