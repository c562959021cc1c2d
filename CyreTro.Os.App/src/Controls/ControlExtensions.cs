using System;
using System.Linq;

namespace CyreTro.Os.App
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Adds the classes and returns the control, for use where it is created.
        /// </summary>
        public static T WithClass<T>(this T aControl, params string[] aClasses) where T : IBasicControl
        {
            aControl.AddClass(aClasses);
            return aControl;
        }

        /// <summary>
        /// Removes aChild, which must be a direct child of aParent (compared by reference).
        /// </summary>
        public static void FindAndRemoveChild(this IContainerControl aParent, IControl aChild)
        {
            int index = aParent.TakeWhile(control => control != aChild).Count();
            if (index == aParent.Count())
            {
                throw new ArgumentException("Parent container does not contain specified child.");
            }
            aParent.Remove((uint)index);
        }

        /// <summary>
        /// The id as a quoted selector for a script argument: "c12" gives "'#c12'".
        /// </summary>
        public static string JquerySelector(this string aId)
        {
            return "'#" + aId + "'";
        }
    }
}
