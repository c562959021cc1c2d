/*
 * Builds a core module and a JModule, each initialised with an HTML handler and a control handler,
 * then opens a core tab handler for tab 7 whose sender only records statements, and wraps it in a
 * JModule tab handler. Tests create controls inside iThread.Execute and read what was recorded
 * once Execute returns. Events come in as JSON through Receive. Both tab handlers share the one
 * Sender, so JModule controls' statements land in the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreTro.Org;
using CyreTro.Os.App;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Controls on a tab handler of the core module whose sender records what it would send.
    /// </summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// Fails the test at the moment of sending if a statement targets any tab but 7, the number
        /// passed to CreateTabHandler.
        /// </summary>
        private class Sender : IXappSender
        {
            /// <summary>
            /// Kept in the order Send was called; tests match whole entries or search the joined
            /// text.
            /// </summary>
            public readonly List<string> Statements = new List<string>();

            public void Send(uint aTab, string aJavascript)
            {
                Assert.Equal(7u, aTab);
                Statements.Add(aJavascript);
            }
        }

        private readonly WatchableThread iThread;
        private readonly Sender iSender;
        private readonly XappFormsTabHandler iTab;
        /// <summary>
        /// Built over iTab, so its controls send through iSender and events given to iTab reach
        /// them.
        /// </summary>
        private readonly JModuleTabHandler iJTab;

        public ControlTests()
        {
            iThread = new WatchableThread(e => { });
            iSender = new Sender();
            // The timer factory runs its timers on iThread, the same thread the tab handler is
            // given.
            var core = new CoreModule(Path.GetTempPath(), new WatchableThreadTimerFactory(iThread, new UtcNowTimeSource()));
            core.Initialise(new XappFormsHtmlHandler(core), new XappFormsControlHandler(core));
            var j = new JModule("cyretro.org.j", Path.GetTempPath());
            j.Initialise(new XappFormsHtmlHandler(j), new XappFormsControlHandler(j));
            iTab = core.CreateTabHandler(iSender, 7, iThread);
            iJTab = j.CreateTabHandler(iTab);
        }

        public void Dispose()
        {
            iThread.Dispose();
        }

        /// <summary>
        /// Sends an event as the page does and waits until the tab's thread has handled it.
        /// </summary>
        private void Receive(string aJson)
        {
            iTab.Receive(aJson);
            // Queued behind the event, so it returns only after the event has been handled.
            iThread.Execute(() => { });
        }

        [Fact]
        public void ControlsEmitTheirStatementsInOrder()
        {
            iThread.Execute(() =>
            {
                IContainerControl root = iTab.CreateContainer().WithClass("main");
                ILabelControl label = iTab.CreateLabel("It's \"on\"");
                root.Add(label);
                // A change made after the label is added still emits a statement; hiding is a
                // zero-length fade.
                label.Visible = false;
                iTab.SetRoot(root);
                // Removing index 0 detaches the label from root and moves it back into the pool
                // element.
                root.Remove(0);

                string sent = string.Join("\n", iSender.Statements);
                // The label text escapes its double quotes for the JavaScript string and leaves
                // the apostrophe as it is; the pool append comes last because Remove emits it.
                string[] expected =
                {
                    "$('#xappforms-pool').append($(document.createElement(\"div\")).attr(\"id\",\"" + root.Id + "\"))",
                    "$('#" + root.Id + "').addClass(\"main\")",
                    "$('#" + label.Id + "').text(\"It's \\\"on\\\"\");",
                    "$('#" + root.Id + "').append($('#" + label.Id + "'))",
                    "$('#" + label.Id + "').stop(true,true).fadeOut(0)",
                    "$('body').prepend($('#" + root.Id + "'))",
                    "$('#xappforms-pool').append($('#" + label.Id + "'))",
                };
                // Ordered search: each statement is looked for from the start of the previous
                // match, so one sent out of order fails; e.g. addClass sent before the div's
                // creation gives -1.
                int at = 0;
                foreach (string statement in expected)
                {
                    at = sent.IndexOf(statement, at, StringComparison.Ordinal);
                    Assert.True(at >= 0, statement + " missing in\n" + sent);
                }
                // Root enumerates its children, and none remain after the removal.
                Assert.Empty(root);
            });
        }

        [Fact]
        public void EventReachesTheHandlerOfItsControl()
        {
            JButton first = null;
            JButton second = null;
            JCarousel carousel = null;
            var clicked = new List<object>();
            iThread.Execute(() =>
            {
                first = iJTab.CreateButton("one");
                second = iJTab.CreateButton("two");
                carousel = iJTab.CreateCarousel(new JCarouselOptions());
                first.Vclick += (s, e) => clicked.Add(s);
                second.Vclick += (s, e) => clicked.Add(s);
                carousel.Change += (s, e) => clicked.Add(s);
            });
            // The bound handler forwards the control's id and event name with an empty property
            // list, then stops the event; the doubled braces are literal braces in string.Format.
            Assert.Contains(string.Format("{0}.on('vclick',function(e) {{ xappforms.tx('{1}', 'vclick',[]); $.fn.stopEvent(e); }}); ", "$('#" + second.Id + "')", second.Id), iSender.Statements);

            Receive("{\"id\":\"" + second.Id + "\",\"event\":\"vclick\",\"props\":[]}");
            // Props are name and value pairs; index 2 sets carousel.Index.
            Receive("{\"id\":\"" + carousel.Id + "\",\"event\":\"change\",\"props\":[[\"index\",2]]}");
            // An empty prop list still raises Change and leaves Index at 2.
            Receive("{\"id\":\"" + carousel.Id + "\",\"event\":\"change\",\"props\":[]}");

            Assert.Equal(new object[] { second, carousel, carousel }, clicked);
            Assert.Equal(2, carousel.Index);
        }

        [Fact]
        public void ScheduledImageLoadsWaitForAFreeSlot()
        {
            IObservableImageControl first = null;
            IObservableImageControl second = null;
            iThread.Execute(() =>
            {
                IImageScheduler scheduler = iTab.CreateImageScheduler();
                // With one slot, creating the second image must not set its src yet.
                scheduler.MaxRequests = 1;
                first = scheduler.CreateImage("a.png");
                second = scheduler.CreateImage("b.png");
            });
            Func<IObservableImageControl, string, bool> requested = (image, uri) => iSender.Statements.Contains("$('#" + image.Id + "').attr(\"src\",\"" + uri + "\")");
            Assert.True(requested(first, "a.png"));
            Assert.False(requested(second, "b.png"));

            // An error on the first image frees its slot, even with null props, and the waiting
            // image is then requested.
            Receive("{\"id\":\"" + first.Id + "\",\"event\":\"error\",\"props\":null}");

            Assert.True(requested(second, "b.png"));
        }
    }
}
