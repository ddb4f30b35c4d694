// Stands in for types of Mono.Android whose namespaces the Android head imports without using
// their members (Android.Animation, Android.Graphics.Drawables(.Shapes), Android.Runtime,
// Android.Systems, Android.Text(.Format)); only Android.Runtime.ResourceDesignerAttribute is read.
using System;

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }
}

namespace Android.Runtime
{
    // Names the app's Resource class (Resource.designer.cs); BitmapFactory reads its drawable ids.
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}

namespace Android.Systems
{
    public static class Os
    {
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
    }
}

namespace Android.Text.Format
{
    public static class DateUtils
    {
    }
}
