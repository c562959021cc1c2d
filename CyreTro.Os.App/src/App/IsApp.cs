using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Marks an app assembly; the app manager finds it by this attribute's full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class IsApp : Attribute
    {
    }
}
