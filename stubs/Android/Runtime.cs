// Stand-in for Android.Runtime of Xamarin.Android: the attributes and interfaces the bindings carry.
using System;

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// Drops signature and connector; Xamarin.Android keeps both as properties.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
