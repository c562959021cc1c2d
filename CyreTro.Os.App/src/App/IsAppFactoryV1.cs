using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Marks the app's factory class; the app manager finds it by this attribute's full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IsAppFactoryV1 : Attribute
    {
    }
}
