/*
 * Starts the application by handing a new Kazoo factory and the analytics key to
 * FrameworkRunnerFactory.Run from a single-threaded apartment entry point.
 */
using System;

using CyreTro.Xen.Net;
using CyreTro.Xen.Diagnostics;
using CyreTro.Xen.Ohm;
using CyreTro.Xen.Cp;

using Peldevio.Co.Uk;

using Peldevio.KazooLib;
using CyreTro.Runner.Platform;

namespace Peldevio.Kazoo
{
    static class Program
    {
        public static string kAnalyticsApiKey = "YOUR_ANALYTICS_API_KEY";

        /// <summary>
        /// The main entry point for the application
        /// </summary>
        [STAThread]
        static void Main()
        {
            FrameworkRunnerFactory.Run( new Peldevio.Co.Uk.Kazoo(), kAnalyticsApiKey );
        }
    }
}
