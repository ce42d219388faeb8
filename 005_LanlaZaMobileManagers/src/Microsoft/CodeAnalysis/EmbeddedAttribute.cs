using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Declared here because the .NET Standard 2.0 library does not include this attribute, which
    /// the compiler needs for some language features.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute() { }
    }
}
