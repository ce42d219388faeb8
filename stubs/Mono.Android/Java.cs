// Stand-in for the Java/Xamarin runtime glue of Mono.Android: Java.Lang.Object, Java.IO.File,
// Java.Interop.ExportAttribute and Android.Runtime. No JVM: objects are plain .NET objects.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Handle is always IntPtr.Zero and Dispose frees nothing; in Mono.Android, Object holds a JNI
    /// reference to a Java peer and Dispose releases it.
    /// </summary>
    public class Object : IDisposable
    {
        public Object() { }
        protected Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
