using System;
using System.Runtime.CompilerServices;
#if DEBUG
[assembly: InternalsVisibleTo("LanlaZa.Mobile.DcmHandler.Tests")]

#endif

namespace Ciphers
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
