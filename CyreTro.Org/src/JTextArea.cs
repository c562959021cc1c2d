/*
 * Wraps a plain HTML textarea and mirrors its value on the .NET side. The constructor builds the
 * element from an HTML fragment using the module Id and placeholder. It registers the handler for
 * 'ohjtextareachange' and adds a touchstart hook that focuses the element one second later. Text
 * is filled only while a Change handler is attached, because the first subscriber installs the
 * script that sends the value on keyup and change, and the last one removes it.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
	/// <summary>
	/// TextArea control - Wrapping around standard html textarea element
    /// Just using a standard textarea unlike JTextField means less code smells (eg
    /// form auto-fill be default) and no need to maintain the text value inside a span element
	/// </summary>
    #region textarea options

    public class JTextAreaOptions
    {
        public JTextAreaOptions()
        {
            PlaceHolder = string.Empty;
        }

        public string PlaceHolder { get; set; }
    }

    #endregion textarea options

    public class JTextArea : Control, IBasicControl, IControl
    {
        /// <summary>
        /// Null until the first change message arrives.
        /// </summary>
        private string iText;
        private EventHandler<EventArgs> iChange;


        internal JTextArea(IModuleControl aModuleControl, JTextAreaOptions aOptions)
            : base(ControlArgs.HtmlFragment(aModuleControl, "<textarea id='{0}' placeholder='{1}'></textarea>", aModuleControl.Id, aOptions.PlaceHolder))
        {
            Initialise();
        }

        private void Initialise()
        {
            ControlRegisterEventHandler("ohjtextareachange", OnChange);

            // Focuses the element 1000 ms after a touch starts.
            ControlEval(string.Format("{0}.on('touchstart',function(event) {{ setTimeout(function() {{ {0}.focus(); }},1000)  }});", iSelector, Id));
        }
        /// <summary>
        /// 
        /// Text property holding the contents of the textarea as last reported
        /// by a keyup or change event while the Change event is attached
        /// 
        /// </summary>
        public string Text
        {
            get
            {
                return iText;
            }
        }

        #region Event handlers

        private void OnChange(IDictionary<string, string> aProperties)
        {
            // Each message overwrites Text, and only then are subscribers notified.
            iText = aProperties["value"];

            if (iChange != null)
            {
                iChange(this, System.EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> Change
        {
            add
            {
                // The browser-side binding is made once, for the first subscriber, and unbound
                // with .off once no subscriber remains.
                if (iChange == null)
                    ControlEval(string.Format("{0}.on('keyup change',function(event) {{ xappforms.tx('{1}', 'ohjtextareachange',[['value', {0}.val()]]); }});", iSelector, Id));
                iChange += value;
            }
            remove
            {
                iChange -= value;
                if (iChange == null)
                    ControlEval(string.Format("{0}.off('keyup change');", iSelector));
            }
        }

        public void Focus()
        {
            ControlFocus();
        }
        #endregion Event handlers

        #region IBasicControl implementation
        /// <summary>
        /// The explicit interface members below forward to the inherited base members.
        /// </summary>
        uint IBasicControl.FadeIn
        {
            get { return FadeIn; }
            set { FadeIn = value; }
        }

        uint IBasicControl.FadeOut
        {
            get { return FadeOut; }
            set { FadeOut = value; }
        }

        bool IBasicControl.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        bool IBasicControl.Disabled
        {
            get { return Disabled; }
            set { Disabled = value; }
        }

        void IBasicControl.AddClass(string[] aClasses)
        {
            AddClass(aClasses);
        }

        void IBasicControl.RemoveClass(string[] aClasses)
        {
            RemoveClass(aClasses);
        }

        #endregion

        #region IControl Members

        string IControl.Id
        {
            get { return Id; }
        }

        #endregion
    }
}
