/*
 * Holds the endpoints apps register in a list guarded by its own lock. Each registration returns a
 * handle whose Dispose removes that endpoint, and the manager's Dispose empties the list.
 */
using System;
using System.Collections.Generic;

using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The media endpoints the apps have published, until their registration is disposed.
    /// </summary>
    public class MediaEndpointManager : IDisposable
    {
        private readonly List<IMediaEndpoint> iEndpoints;

        public MediaEndpointManager()
        {
            iEndpoints = new List<IMediaEndpoint>();
        }

        public IMediaEndpointRegistration RegisterMediaEndpoint(IMediaEndpointInfo aMediaEndpointInfo, IMediaEndpoint aMediaEndpoint)
        {
            lock (iEndpoints)
            {
                iEndpoints.Add(aMediaEndpoint);
            }
            // The handle holds the manager and the endpoint, so it can remove the endpoint later
            // without the caller keeping either.
            return new Registration(this, aMediaEndpoint);
        }

        public void Dispose()
        {
            lock (iEndpoints)
            {
                iEndpoints.Clear();
            }
        }

        private class Registration : IMediaEndpointRegistration
        {
            private readonly MediaEndpointManager iManager;
            private readonly IMediaEndpoint iEndpoint;

            public Registration(MediaEndpointManager aManager, IMediaEndpoint aEndpoint)
            {
                iManager = aManager;
                iEndpoint = aEndpoint;
            }

            public void Dispose()
            {
                // It takes the same lock as RegisterMediaEndpoint. List.Remove takes out only the
                // first equal entry, so an endpoint registered twice stays listed until both
                // handles are disposed. Removing an endpoint that is no longer there, as after the
                // manager's Dispose, does nothing.
                lock (iManager.iEndpoints)
                {
                    iManager.iEndpoints.Remove(iEndpoint);
                }
            }
        }
    }
}
