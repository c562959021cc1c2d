using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace CyreTro.Http
{
    /// <summary>
    /// A class to detect loss of communication with an end-point.
    /// </summary>
    /// <remarks>Provides a method to be called back if a number of
    /// consecutive get requests of a given uri has failed</remarks>
    public class HttpWatchdog : IDisposable
    {
        /// <summary>
        /// Creates a new HttpWatchdog
        /// </summary>
        public HttpWatchdog(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction,
                            int aPeriod, IEnumerable<string> aPath)
        {
            iUriHandler = aUriHandler;
            iFailAction = aFailAction;
            iPeriod = aPeriod;
            iPath = aPath.Concat(new[] { kWatchdogDocument });

            iEncoding = new UTF8Encoding(false);

            iClient = new WebClient();
            iClient.Encoding = iEncoding;
            iClient.DownloadStringCompleted += DownloadComplete;

            iStarted = false;
            iCount = 0;
            iFailed = false;
            iFailures = 0;

            iLock = new object();
            iTimer = new Timer(TimerExpired);
        }

        public HttpWatchdog(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction,
            int aPeriod, params string[] aPath)
            : this(aUriHandler, aFailAction, aPeriod, aPath.ToList())
        {
        }

        public HttpWatchdog(Func<IEnumerable<string>, string> aUriHandler, Action aFailAction, params string[] aPath)
            : this(aUriHandler, aFailAction, kDefaultPeriod, aPath.ToList())
        {
        }

        private void DownloadComplete(object aObj, DownloadStringCompletedEventArgs aArgs)
        {
            lock (iLock)
            {
                // avoid a race where DownloadStringAsync has been called prior
                // to StopWatchdog being invoked. No need to count failures
                // after call to StopWatchdog so just re-schedule timer to
                // ensure object progresses to a ready-to dispose state.
                if (iStarted)
                {
                    if (aArgs.Error != null && !iFailed)
                    {
                        if (++iFailures > kMaxFailures)
                        {
                            iFailed = true;
                            iFailAction();
                            return;
                        }
                    }
                    else if (aArgs.Error == null)
                    {
                        iFailures = 0;
                    }

                    iTimer.Change(iPeriod, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Start watchdog timer
        /// </summary>
        public void Start()
        {
            lock (iLock)
            {
                if (!iFailed)
                {
                    iStarted = true;
                    iTimer.Change(iPeriod, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Stop watchdog timer
        /// </summary>
        public void Stop()
        {
            lock (iLock)
            {
                iStarted = false;
                iTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Handler layout for watchdog purposes.
        /// </summary>
        public System.Threading.Tasks.Task HandleRequest(IHttpEnvironment aEnvironment)
        {
            if (aEnvironment.Path.Count() == 1)
            {
                string head = aEnvironment.Path.First();
                if (head == kWatchdogDocument)
                {
                    return System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        var requestStream = aEnvironment.RequestBody();
                        var responseHeaders = aEnvironment.ResponseHeaders();
                        var responseStream = aEnvironment.ResponseBody();

                        requestStream.Flush();

                        string s = String.Format("<html><head></head><body>{0}</body></html>", GetNextCount());

                        responseHeaders["Content-Length"] = new[] { s.Length.ToString() };
                        responseHeaders["Content-Type"] = new[] { "text/html" };

                        using (var writer = new StreamWriter(responseStream, iEncoding))
                        {
                            try
                            {
                                writer.Write(s);
                            }
                            catch
                            {
                                /* Just eat the exception for robustness */
                            }
                        }
                    });
                }
            }

            return null;
        }


        private uint GetNextCount()
        {
            lock (iLock)
            {
                return iCount++;
            }
        }

        private void TimerExpired(object aState)
        {
            lock (iLock)
            {
                if (!iFailed)
                {
                    string uri = iUriHandler(iPath);
                    if (uri != null)
                    {
                        try
                        {
                            iClient.DownloadStringAsync(new Uri(uri));
                        }
                        catch
                        {
                            // ignore errors: any sockets created would have been closed by .NET, and
                            // so would have been cleaned up by the framework on garbage collection
                            iTimer.Change(iPeriod, Timeout.Infinite);
                        }
                    }
                    else
                    {
                        // Got an null uri - probably the network device has not yet initialised itself.
                        iFailures = 0;
                        iTimer.Change(iPeriod, Timeout.Infinite);
                    }
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Stop();

            using (var e = new ManualResetEvent(false))
            {
                iTimer.Dispose(e);
                e.WaitOne();
            }
        }

        #endregion

        #region Private

        private const uint kMaxFailures = 2;
        private const int kDefaultPeriod = 10000;
        private const string kWatchdogDocument = "watchdog.html";

        private readonly Func<IEnumerable<string>, string> iUriHandler;
        private readonly Action iFailAction;
        private readonly int iPeriod;
        private readonly IEnumerable<string> iPath;

        private readonly Encoding iEncoding;
        private readonly WebClient iClient;
        private readonly object iLock;
        private readonly Timer iTimer;
        private bool iStarted;
        private uint iCount;
        private bool iFailed;
        private uint iFailures;

        #endregion
    }
}
