/*
 * Batches script for a client-side visual and sends each batch as one call. JVisual announces
 * itself with visual$create and collects statements through ControlEval between BeginUpdate and
 * EndUpdate. EndUpdate sends them joined together with a rising sequence number, and
 * JVisual<T>.Update wraps a subclass's DoUpdate in that pair. JVisualLabel does not send its text
 * itself but adds it to its parent's batch, so the text appears only when that batch is ended.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;


namespace CyreTro.Org
{
    /// <summary>
    /// Adapts a parameterless action to the message-handler shape and ignores the posted
    /// properties.
    /// </summary>
    internal class Thunk
    {
        private readonly Action iAction;

        public Thunk(Action aAction)
        {
            iAction = aAction;
        }

        public void EventHandler(IDictionary<string, string> aProperties)
        {
            iAction();
        }
    }

    public class JVisual : IVisualControl
    {
        private readonly IModuleControl iModuleControl;
        private readonly List<string> iUpdates;
        private uint iSequence;
        public JVisual(IModuleControl aModuleControl)
        {
            iModuleControl = aModuleControl;
            iUpdates = new List<string>();
            iSequence = 0;
            this.iModuleControl.Eval(String.Format("visual$create('{0}')", Id));
        }

        public void BeginUpdate()
        {
            // Pending statements are dropped only here, so each batch must start with BeginUpdate.
            iUpdates.Clear();
        }

        public void EndUpdate()
        {
            string javascript = String.Join(";\r\n", iUpdates);
            JsonObject data = new JsonObject();
            // The number rises by one on each EndUpdate, so the first batch carries seq 1 and the
            // second carries seq 2.
            data.Add("seq", new JsonInteger((long)++iSequence));
            data.Add("value", new JsonString(javascript));
            this.iModuleControl.Eval(String.Format("visual$eval('{0}', {1})", Id, data.Serialise()));
        }

        public void ControlEval(string aJavascript)
        {
            iUpdates.Add(aJavascript);
        }

        public string Id
        {
            get { return this.iModuleControl.Id; }
        }

        public void Dispose()
        {
            // The destroy script is sent through the module control before that control is
            // disposed.
            this.iModuleControl.Eval(String.Format("visual$destroy('{0}')", Id));
            this.iModuleControl.Dispose();
        }
    }

    public abstract class JVisual<T> : JVisual, IVisual<T>
    {
        protected JVisual(IModuleControl aModuleControl)
            : base(aModuleControl)
        {
        }

        /// <summary>
        /// Subclasses only need to call ControlEval inside DoUpdate, because the batch framing is
        /// done here.
        /// </summary>
        public void Update(T aValue)
        {
            BeginUpdate();
            DoUpdate(aValue);
            EndUpdate();
        }

        protected abstract void DoUpdate(T aValue);
    }

    public class JVisualLabel : Control, ILabelControl
    {
        private readonly IVisualControl iParent;
        private String iText;

        internal JVisualLabel(IModuleControl aModuleControl, IVisualControl aParent)
            : base(ControlArgs.TrivialElement(aModuleControl, "span"))
        {
            this.iParent = aParent;

            ControlSetAttribute("unselectable", "on");
        }

        public String Text
        {
            get { return iText; }
            set
            {
                iText = value;
                // The call goes into the parent's batch, so text set outside BeginUpdate and
                // EndUpdate is sent with the next EndUpdate, or dropped by the next BeginUpdate.
                iParent.ControlEval(String.Format("{0}.text({1})", iSelector, value.EncodeJsonString()));
            }
        }
    }
}
