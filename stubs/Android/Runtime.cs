// Stand-in for Android.Runtime of Xamarin.Android: the attributes and interfaces the bindings carry.
using System;

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers { get; set; } }
}
