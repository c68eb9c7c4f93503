// Stands in for Android.Runtime, the Xamarin binding attributes and handle types that app code names.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed partial class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
    }
}

// Namespaces that the app imports but takes nothing from.
namespace Android.Webkit
{
    internal static class WebkitNamespace { }
}

namespace Android.Util
{
    internal static class UtilNamespace { }
}
