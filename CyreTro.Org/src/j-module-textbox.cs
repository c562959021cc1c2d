/*
 * Server side of a text input widget that can be a single-line input, a password field or a
 * textarea. The constructor turns the options into attributes of an "ohjtextbox" element and
 * registers handlers for four client events: enter, change, throttled change and blur. Each
 * handler first copies the posted "value" into iText and then raises its event. The matching
 * client script is bound when an event gets its first subscriber and unbound when its last one
 * leaves. An optional validation function gates Text assignments and is rerun on each Change, and
 * its result is pushed to the widget only when it differs from the last one sent.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JTextboxOptions
    {
        public JTextboxOptions()
        {
            // Defaults: confirm on, a throttle of 250, a plain input rather than a textarea, and
            // OK and Cancel buttons given as HTML; CreatePassword and TabIndex are left false and
            // null.
            this.Placeholder = "[Enter text here]";
            this.OKButtonHtml = "<div class='ohjtextbox-ok btn'><i class='icon-ok'></i> OK</div>";
            this.CancelButtonHtml = "<div class='ohjtextbox-cancel btn'><i class='icon-remove'></i> Cancel</div>";
            this.CreateTextarea = false;
            this.Confirm = true;
            this.Throttle = 250;
            this.BlurOnBodyClick = false;
            this.InputCssClass = String.Empty;
        }

        public String Placeholder { get; set; }

        public String OKButtonHtml { get; set; }

        public String CancelButtonHtml { get; set; }

        public bool CreateTextarea { get; set; }

        public bool Confirm { get; set; }

        public int Throttle { get; set; }

        public bool BlurOnBodyClick { get; set; }

        public String InputCssClass { get; set; }

        /// <summary>
        /// Only has an effect when CreateTextarea is false.
        /// </summary>
        public bool CreatePassword { get; set; }

        public String TabIndex { get; set; }
    }

    public class JTextbox : JControl, ITextboxControl
    {
        private string iText;
        private string iPlaceholder;

        private EventHandler<EventArgs> iChange;
        private EventHandler<EventArgs> iThrottledChange;
        private EventHandler<EventArgs> iEnter;
        private EventHandler<EventArgs> iBlur;

        private Func<string, bool> iValidationFunction;
        private bool iValid = true;

        /// <summary>
        /// The booleans are sent as lower-case "true" or "false"; a textarea gets an empty
        /// "inputtype", and otherwise CreatePassword chooses "password" over "text".
        /// </summary>
        internal JTextbox(IModuleControl aModuleControl, JTextboxOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div",
                                            "ohj", "ohjtextbox",
                                            "placeholder", aOptions.Placeholder,
                                            "okbutton", aOptions.OKButtonHtml,
                                            "cancelbutton", aOptions.CancelButtonHtml,
                                            "type", aOptions.CreateTextarea ? "textarea" : "input",
                                            "inputtype", aOptions.CreateTextarea ? string.Empty : (aOptions.CreatePassword ? "password" : "text"),
                                            "confirm", aOptions.Confirm.ToString().ToLower(),
                                            "throttle", aOptions.Throttle.ToString(),
                                            "bluronbodyclick", aOptions.BlurOnBodyClick.ToString().ToLower(),
                                            "inputcssclass", aOptions.InputCssClass,
                                            "tabindex", aOptions.TabIndex))
        {
            Initialise(aOptions);
        }

        private void Initialise(JTextboxOptions aOptions)
        {
            // Text starts empty whatever the widget shows, until a client event or a Text
            // assignment sets it.
            iText = string.Empty;
            iPlaceholder = aOptions.Placeholder;

            ControlRegisterEventHandler("ohjtextboxenter", OnEnter);
            ControlRegisterEventHandler("ohjtextboxchange", OnChange);
            ControlRegisterEventHandler("ohjtextboxthrottledchange", OnThrottledChange);
            ControlRegisterEventHandler("ohjtextboxblur", OnBlur);
        }

        private void OnBlur(IDictionary<string, string> aProperties)
        {
            // Every client event carries the current text, so iText is refreshed before
            // subscribers read Text; the other three handlers follow the same order.
            this.iText = aProperties["value"];
            if (this.iBlur != null)
            {
                this.iBlur(this, EventArgs.Empty);
            }
        }

        private void OnChange(IDictionary<string, string> aProperties)
        {
            iText = aProperties["value"];
            if (iChange != null)
            {
                iChange(this, EventArgs.Empty);
            }
        }

        private void OnEnter(IDictionary<string, string> aProperties)
        {
            iText = aProperties["value"];
            if (iEnter != null)
            {
                iEnter(this, EventArgs.Empty);
            }
        }

        private void OnThrottledChange(IDictionary<string, string> aProperties)
        {
            iText = aProperties["value"];
            if (iThrottledChange != null)
            {
                iThrottledChange(this, EventArgs.Empty);
            }
        }

        private void Validate(bool aForce)
        {
            // A missing function counts as valid. iValid starts true, so a first valid result
            // sends nothing, while aForce sends the state even when it is unchanged.
            bool valid = (iValidationFunction == null || iValidationFunction(iText));

            if (valid != iValid || aForce)
            {
                iValid = valid;
                DoAction("setValid", string.Format("{0}", iValid ? "true" : "false"));
            }
        }

        public Func<string, bool> ValidationFunction
        {
            set
            {
                // ChangeValidate is attached only when going from no function to one, and detached
                // only when going back, so replacing one function with another keeps a single
                // subscription. Attaching it also binds the client change script if Change had no
                // subscribers yet.
                if (value != null && iValidationFunction == null)
                {
                    Change += ChangeValidate;
                }
                else if (value == null && iValidationFunction != null)
                {
                    Change -= ChangeValidate;
                }

                iValidationFunction = value;

                // The new rule is applied at once to the current text: for example, a function
                // that rejects empty strings marks a fresh textbox invalid and sends setValid
                // false.
                Validate(false);
            }
        }

        private void ChangeValidate(object sender, EventArgs args)
        {
            Validate(false);
        }
        public event EventHandler<EventArgs> Change
        {
            add
            {
                if (iChange == null)
                {
                    // Bound once for the first subscriber and unbound after the last, as for the
                    // three events below.
                    ControlEval(string.Format("{0}.on('ohjtextboxchange',function(event, val) {{ xappforms.tx('{1}', 'ohjtextboxchange',[['value', val]]); }});", iSelector, Id));
                }
                iChange += value;
            }
            remove
            {
                iChange -= value;
                if (iChange == null)
                {
                    ControlEval(string.Format("{0}.off('ohjtextboxchange');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> Enter
        {
            add
            {
                if (iEnter == null)
                {
                    ControlEval(string.Format("{0}.on('ohjtextboxenter',function(event, val) {{ xappforms.tx('{1}', 'ohjtextboxenter',[['value', val]]); }});", iSelector, Id));
                }
                iEnter += value;
            }
            remove
            {
                iEnter -= value;
                if (iEnter == null)
                {
                    ControlEval(string.Format("{0}.off('ohjtextboxenter');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> ThrottledChange
        {
            add
            {
                if (iThrottledChange == null)
                {
                    ControlEval(string.Format("{0}.on('ohjtextboxthrottledchange',function(event, val) {{ xappforms.tx('{1}', 'ohjtextboxthrottledchange',[['value', val]]); }});", iSelector, Id));
                }
                iThrottledChange += value;
            }
            remove
            {
                iThrottledChange -= value;
                if (iThrottledChange == null)
                {
                    ControlEval(string.Format("{0}.off('ohjtextboxthrottledchange');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> BlurEvent
        {
            add
            {
                if (this.iBlur == null)
                {
                    ControlEval(string.Format("{0}.on('ohjtextboxblur',function(event, val) {{ xappforms.tx('{1}', 'ohjtextboxblur',[['value', val]]); }});", iSelector, Id));
                }
                this.iBlur += value;
            }
            remove
            {
                this.iBlur -= value;
                if (this.iBlur == null)
                {
                    ControlEval(string.Format("{0}.off('ohjtextboxblur');", iSelector));
                }
            }
        }

        public string Text
        {
            get { return iText; }
            set
            {
                // Assigning the current text does nothing: no action is sent and Change is not
                // raised.
                if (iText != value)
                {
                    if (iValidationFunction != null)
                    {
                        // A rejected value throws before anything changes, so both iText and the
                        // widget keep the old text.
                        if (!iValidationFunction(value))
                        {
                            throw new System.ApplicationException("Invalid text");
                        }
                    }

                    iText = value;
                    // The text is sent as an encoded string and validity is rechecked. Change is
                    // then raised from the server side too, which runs ChangeValidate again with
                    // the same text, so no second setValid is sent.
                    DoAction("setText", value.EncodeJsonString());
                    Validate(false);

                    if (iChange != null)
                    {
                        iChange(this, EventArgs.Empty);
                    }
                }
            }
        }

        protected override void OnDisabledChanged()
        {
            // Mirrors the disabled flag into the widget before the base class handles the change.
            if (iDisabled)
            {
                DoAction("disable");
            }
            else
            {
                DoAction("enable");
            }

            base.OnDisabledChanged();
        }

        public string Placeholder
        {
            get { return iPlaceholder; }
            set
            {
                iPlaceholder = value;
                // Encoded like Text, so quotes in the placeholder reach the widget intact.
                DoAction("setPlaceholder", iPlaceholder.EncodeJsonString());
            }
        }

        public void Focus()
        {
            // The control is focused on the page first, and then the widget's own focus action is
            // sent.
            ControlFocus();
            DoAction("focus");
        }

        public void Blur()
        {
            DoAction("blur");
        }
    }
}
