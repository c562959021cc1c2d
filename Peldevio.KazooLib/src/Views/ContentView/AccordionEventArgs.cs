/*
 * Event data carrying one flag, fixed at construction, that tells whether an accordion is now
 * expanded.
 */
using System;
using CyreTro.Av;
using CyreTro.Os.App;
using CyreTro.Org;
using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.ContentView
{
    public class AccordionEventArgs : EventArgs
    {
        public bool Expanded { get; private set; }

        public AccordionEventArgs(bool aExpanded)
        {
            Expanded = aExpanded;
        }
    }
}
