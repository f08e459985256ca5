// Stand-in for the Java.Lang binding of Xamarin.Android: plain .NET objects in place of Java peers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static explicit operator string(Object value) => value?.ToString();

        /// <summary>The plain .NET value this object stands for (string, long, double, bool, dictionary).</summary>
        public virtual object ToNative() => this;
    }

    public interface IIterable : Android.Runtime.IJavaObject { }
    public sealed class String : Object, ICharSequence
    {
        private readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
        public override object ToNative() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public abstract class Number : Object
    {
        public abstract double DoubleValue();
    }

    public sealed class Long : Number
    {
        private readonly long value;
        public Long(long value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override object ToNative() => value;
        public override bool Equals(object obj) => obj is Long l && l.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    /// <summary>
    /// Lacks value equality, unlike java.lang.Integer; Double, Float and Boolean likewise compare
    /// by reference.
    /// </summary>
    public sealed class Integer : Number
    {
        private readonly int value;
        public Integer(int value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override object ToNative() => (long)value;
        public static string ToHexString(int value) => value.ToString("x");
    }

    public sealed class Double : Number
    {
        private readonly double value;
        public Double(double value) { this.value = value; }
        public override double DoubleValue() => value;
        public override string ToString()
        {
            string text = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            // Java switches to exponent form from 10^7 up and below 10^-3, giving 1.0E7, while
            // this gives 10000000.0.
            return text.Contains('.') || text.Contains('E') ? text : text + ".0";
        }
        public override object ToNative() => value;
    }

    public sealed class Float : Number
    {
        private readonly float value;
        public Float(float value) { this.value = value; }
        public override double DoubleValue() => value;
        /// <summary>
        /// Widening to double first shows the float's binary error: 0.1f prints as
        /// 0.10000000149011612 and 1f as 1, where Java gives 0.1 and 1.0.
        /// </summary>
        public override string ToString() => ((double)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override object ToNative() => (double)value;
    }

    public sealed class Boolean : Object
    {
        private readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public override string ToString() => value ? "true" : "false";
        public override object ToNative() => value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    /// <summary>Stand-in for java.util.HashMap: a dictionary of Java objects.</summary>
    public class HashMap : Java.Lang.Object, IEnumerable<KeyValuePair<string, Java.Lang.Object>>
    {
        private readonly Dictionary<string, Java.Lang.Object> map = new Dictionary<string, Java.Lang.Object>();
        /// <summary>
        /// Keys by their text, so an Integer 1 and a String "1" share an entry and a null key
        /// throws, while java.util.HashMap keys by equality and allows null.
        /// </summary>
        public Java.Lang.Object Put(Java.Lang.Object key, Java.Lang.Object value)
        {
            map.TryGetValue(key.ToString(), out var old);
            map[key.ToString()] = value;
            return old;
        }
        public Java.Lang.Object Get(Java.Lang.Object key) => map.TryGetValue(key.ToString(), out var v) ? v : null;
        public bool ContainsKey(Java.Lang.Object key) => map.ContainsKey(key.ToString());
        public override object ToNative()
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in map)
            {
                result[pair.Key] = pair.Value?.ToNative();
            }
            return result;
        }
        public override string ToString() => "{" + string.Join(", ", System.Linq.Enumerable.Select(map, p => p.Key + "=" + p.Value)) + "}";
        public IEnumerator<KeyValuePair<string, Java.Lang.Object>> GetEnumerator() => map.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => map.GetEnumerator();
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>
    /// Only three units; java.util.concurrent.TimeUnit also has nanoseconds through days.
    /// </summary>
    public enum TimeUnit { Milliseconds, Seconds, Minutes }
}

namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject { }
}

namespace Java.Net
{
    public static class URLEncoder
    {
        /// <summary>Form encoding, as java.net.URLEncoder gives it: spaces as '+'.</summary>
        public static string Encode(string text, string encoding) => System.Net.WebUtility.UrlEncode(text);
    }
}
