using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Declared here because the .NET Standard 2.0 library does not include these attributes, which
    /// the compiler needs for some language features.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute() { }
    }
}

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute() { }
    }
}
