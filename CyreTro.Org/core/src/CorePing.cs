/*
 * Runs callbacks once the page answers. Ping queues an action and evaluates a script that sends a
 * ping event for this control's Id back. Each reply dequeues and runs the oldest action, in
 * first-in, first-out order.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class CorePing : Control, IPingControl
    {
        private readonly Queue<Action> iQueue;
        private readonly String iPing;

        internal CorePing(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "div"))
        {
            iQueue = new Queue<Action>();
            iPing = String.Format("xappforms.tx('{0}', 'ping', null)", Id);
            ControlRegisterEventHandler("ping", OnPing);
        }


        public void Ping(Action aAction)
        {
            iQueue.Enqueue(aAction);
            ControlEval(iPing);
        }

        private void OnPing()
        {
            // A ping with nothing queued makes Dequeue throw InvalidOperationException.
            Action action = iQueue.Dequeue();
            action();
        }

        String IControl.Id
        {
            get { return base.Id; }
        }
    }
}
