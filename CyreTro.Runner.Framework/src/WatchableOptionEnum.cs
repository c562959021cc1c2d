using System;

using CyreTro.Os.App;

namespace CyreTro.Runner.Framework
{
    /// <summary>
    /// An enum option as a watchable: Set stores it, and the change updates the watchers on the
    /// caller's thread, which must be the watchable thread.
    /// </summary>
    public class WatchableOptionEnum<T> : Watchable<T> where T : struct
    {
        private readonly Option iOption;

        public WatchableOptionEnum(IWatchableThread aThread, Option aOption)
            : base(aThread, aOption.Id, Parse(aOption.Value))
        {
            iOption = aOption;
            iOption.EventValueChanged += (s, e) => Update(Parse(iOption.Value));
        }

        public void Set(T aValue)
        {
            iOption.Set(aValue.ToString());
        }

        private static T Parse(string aValue)
        {
            return (T)Enum.Parse(typeof(T), aValue);
        }
    }
}
