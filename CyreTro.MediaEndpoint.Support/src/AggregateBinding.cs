/*
 * Calls one shared callback whenever any of several watchables reports a value, by holding one
 * Binding per watchable. With a null or empty sequence it calls the callback once at construction
 * instead. Disposing releases every binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.MediaEndpoint.Support
{
    public class AggregateBinding<T> : IDisposable
    {
        private readonly Action iUpdated;
        private readonly List<Binding<T>> iBindings;

        public AggregateBinding(IEnumerable<IWatchable<T>> aWatchables, Action aUpdated)
        {
            iUpdated = aUpdated;

            iBindings = new List<Binding<T>>();

            if (aWatchables != null && aWatchables.Count() > 0)
            {
                foreach (IWatchable<T> cred in aWatchables)
                {
                    iBindings.Add(new Binding<T>(cred, v => { iUpdated(); }));
                }
            }
            else
            {
                // With nothing to watch, no binding could ever fire, so the callback runs once
                // here.
                iUpdated();
            }
        }

        public void Dispose()
        {
            foreach (Binding<T> binding in iBindings)
            {
                binding.Dispose();
            }
            // Clearing the list makes a second Dispose do nothing.
            iBindings.Clear();
        }
    }
}
