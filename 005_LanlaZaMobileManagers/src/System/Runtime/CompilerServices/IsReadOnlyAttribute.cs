/*
 * Lets the compiler mark readonly structs and in parameters on this target.
 */
using System;

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute() { }
    }
}
