using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JContainer : JContainerControl
    {
        public JContainer(IModuleControl aModuleControl)
            : base(ControlArgs.TrivialElement(aModuleControl, "div"))
        {
            // Server-side routing for every event is registered up front. Browser listeners are
            // attached only when an event gets its first subscriber.
            ControlRegisterEventHandler("vclick", OnVclick);
            ControlRegisterEventHandler("vmousedown", OnVmousedown);
            ControlRegisterEventHandler("vmousedownmove", OnVmousedownmove);
            ControlRegisterEventHandler("vmouseup", OnVmouseup);
            ControlRegisterEventHandler("mouseenter", OnMouseenter);
            ControlRegisterEventHandler("mouseleave", OnMouseleave);
        }

        private void OnVmousedown(IDictionary<string, string> aProperties)
        {
            // Events that arrive while the control is disabled or hidden are dropped on the server
            // side, even if the browser still sends them.
            if (iVmousedown != null && !Disabled && Visible)
            {
                iVmousedown(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Vmousedown
        {
            add
            {
                if (iVmousedown == null)
                {
                    // The browser listener is bound only when the first subscriber arrives. Later
                    // subscribers join the same delegate, so one browser event sends one message
                    // to the server, however many handlers are attached.
                    ControlEval(string.Format("{0}.on('vmousedown',function(event) {{ xappforms.tx('{1}', 'vmousedown',[]); }});", iSelector, Id));
                }
                iVmousedown += value;
            }
            remove
            {
                // Unsubscribe first, then test for null. The browser listener is unbound only
                // after the last handler has gone, so events stop crossing to the server once
                // nobody listens.
                iVmousedown -= value;
                if (iVmousedown == null)
                {
                    ControlEval(string.Format("{0}.off('vmousedown');", iSelector));
                }
            }
        }

        private void OnMouseenter(IDictionary<string, string> aProperties)
        {
            if (iMouseenter != null && !Disabled && Visible)
            {
                iMouseenter(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Mouseenter
        {
            add
            {
                if (iMouseenter == null)
                {
                    ControlEval(string.Format("{0}.mouseenter(function(event) {{ xappforms.tx('{1}', 'mouseenter',[]); }});", iSelector, Id));
                }
                iMouseenter += value;
            }
            remove
            {
                iMouseenter -= value;
                if (iMouseenter == null)
                {
                    ControlEval(string.Format("{0}.off('mouseenter');", iSelector));
                }
            }
        }

        private void OnMouseleave(IDictionary<string, string> aProperties)
        {
            if (iMouseleave != null && !Disabled && Visible)
            {
                iMouseleave(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Mouseleave
        {
            add
            {
                if (iMouseleave == null)
                {
                    ControlEval(string.Format("{0}.mouseleave(function(event) {{ xappforms.tx('{1}', 'mouseleave',[]); }});", iSelector, Id));
                }
                iMouseleave += value;
            }
            remove
            {
                iMouseleave -= value;
                if (iMouseleave == null)
                {
                    ControlEval(string.Format("{0}.off('mouseleave');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> Vmousedownmove
        {
            add
            {
                if (iVmousedownmove == null)
                {
                    ControlEval(string.Format("{0}.on('vmousedownmove',function(event) {{ xappforms.tx('{1}', 'vmousedownmove',[]); }});", iSelector, Id));
                }
                iVmousedownmove += value;
            }
            remove
            {
                iVmousedownmove -= value;
                if (iVmousedownmove == null)
                {
                    ControlEval(string.Format("{0}.off('vmousedownmove');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> Vmouseup
        {
            add
            {
                if (iVmouseup == null)
                {
                    ControlEval(string.Format("{0}.on('vmouseup',function(event) {{ xappforms.tx('{1}', 'vmouseup',[]); }});", iSelector, Id));
                }
                iVmouseup += value;
            }
            remove
            {
                iVmouseup -= value;
                if (iVmouseup == null)
                {
                    ControlEval(string.Format("{0}.off('vmouseup');", iSelector));
                }
            }
        }

        private void OnVmousedownmove(IDictionary<string, string> aProperties)
        {
            if (iVmousedownmove != null && !Disabled && Visible)
            {
                iVmousedownmove(this, new EventArgs());
            }
        }

        private void OnVmouseup(IDictionary<string, string> aProperties)
        {
            if (iVmouseup != null && !Disabled && Visible)
            {
                iVmouseup(this, new EventArgs());
            }
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.on('vclick',function(event) {{ xappforms.tx('{1}', 'vclick',[]); }});", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        /// <summary>
        /// This overrides the base Init and always returns false, so a plain container never runs
        /// decoratePlugin and is never marked initialised.
        /// </summary>
        public override bool Init()
        {
            return false;
        }

        private EventHandler<EventArgs> iVclick;
        private EventHandler<EventArgs> iVmousedown;
        private EventHandler<EventArgs> iVmousedownmove;
        private EventHandler<EventArgs> iVmouseup;
        private EventHandler<EventArgs> iMouseenter;
        private EventHandler<EventArgs> iMouseleave;
    }

    public class JColumnLayoutOptions
    {
        public JColumnLayoutOptions()
        {
            Margin = 10;
            Animate = true;
            Center = true;
            // ColWidth defaults to -1.
            ColWidth = -1;
        }
        public int Margin { get; set; }
        public bool Animate { get; set; }
        public bool Center { get; set; }
        public int ColWidth { get; set; }
    }

    public class JColumnLayout : JContainerControl, IBasicControl
    {
        /// <summary>
        /// Options travel to the browser as data attributes on the div, so the values are strings.
        /// Margin 10 becomes "10", and Animate becomes "true" or "false".
        /// </summary>
        internal JColumnLayout(IModuleControl aModuleControl, JColumnLayoutOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj","ohjcolumnlayout", "margin", aOptions.Margin.ToString(), "animate", aOptions.Animate ? "true" : "false", "center", aOptions.Center ? "true" : "false", "colwidth", aOptions.ColWidth.ToString()}))
        {
            ControlRegisterEventHandler("refresh", OnRefresh);
        }

        public void RefreshUI(bool aNoAnimate)
        {
            // The flag is sent as a lower-case script boolean: RefreshUI(true) evaluates
            // refresh(true).
            ControlEval(String.Format("{0}.data('ohj').refresh({1});", iSelector, aNoAnimate.ToString().ToLower()));
        }

        private void OnRefresh(IDictionary<string, string> aProperties)
        {
            if (iRefresh != null)
            {
                iRefresh(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Refresh
        {
            add
            {
                if (iRefresh == null)
                {
                    ControlEval(string.Format("{0}.on('refresh',function(event) {{ xappforms.tx('{1}', 'refresh',[]); }});", iSelector, Id));
                }
                iRefresh += value;
            }
            remove
            {
                iRefresh -= value;
                if (iRefresh == null)
                {
                    ControlEval(string.Format("{0}.off('refresh');", iSelector));
                }
            }
        }

        private EventHandler<EventArgs> iRefresh;
    }

    public class JCarouselOptions
    {
        public JCarouselOptions()
        {
            Speed = 300;
            StartIndex = 0;
            MouseSwipeable = false;
            PrevBtnSelector = String.Empty;
            NextBtnSelector = String.Empty;
            IndicatorSelector = String.Empty;
            TouchSwipeable = true;
        }
        public int Speed { get; set; }
        public int StartIndex { get; set; }
        public bool MouseSwipeable { get; set; }
        public string PrevBtnSelector { get; set; }
        public string NextBtnSelector { get; set; }
        public string IndicatorSelector { get; set; }
        public bool TouchSwipeable { get; set; }
    }

    public class JCarousel : JContainerControl, IBasicControl
    {
        internal JCarousel(IModuleControl aModuleControl, JCarouselOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj","ohjcarousel", "speed", aOptions.Speed.ToString(), "startindex", aOptions.StartIndex.ToString(), "mouseswipeable", aOptions.MouseSwipeable ? "true" : "false", "touchswipeable", aOptions.TouchSwipeable ? "true" : "false", "prevbtnselector", aOptions.PrevBtnSelector, "nextbtnselector", aOptions.NextBtnSelector, "indicatorselector", aOptions.IndicatorSelector }))
        {
            ControlRegisterEventHandler("change", OnChange);
            ControlRegisterEventHandler("beforechange", OnBeforeChange);
        }

        private void OnChange(IDictionary<string, string> aProperties)
        {
            int lValue;
            // A missing, empty or non-numeric index leaves the previous Index in place.
            // Subscribers still get the event either way.
            if (!String.IsNullOrEmpty(aProperties["index"]) && Int32.TryParse(aProperties["index"], out lValue))
            {
                // The index is stored before subscribers run, so handlers reading Index see the
                // new slide. For example, moving to the third slide gives "2" here and Index
                // becomes 2.
                iIndex = lValue;
            }
            if (iChange != null)
            {
                iChange(this, new EventArgs());
            }
        }

        /// <summary>
        /// This is the same index update as OnChange. It lets BeforeChange handlers read the target
        /// index before the browser finishes the transition.
        /// </summary>
        private void OnBeforeChange(IDictionary<string, string> aProperties)
        {
            int lValue;
            if (!String.IsNullOrEmpty(aProperties["index"]) && Int32.TryParse(aProperties["index"], out lValue))
            {
                iIndex = lValue;
            }
            if (iBeforeChange != null)
            {
                iBeforeChange(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> Change
        {
            add
            {
                if (iChange == null)
                {
                    // The browser handler forwards the plugin's index argument as the "index"
                    // property that OnChange and OnBeforeChange parse.
                    ControlEval(String.Format("{0}.on('change',function(event,element,index) {{ xappforms.tx('{1}', 'change',[['index',index]]); }});", iSelector, Id));
                }
                iChange += value;
            }
            remove
            {
                iChange -= value;
                if (iChange == null)
                {
                    ControlEval(String.Format("{0}.off('change');", iSelector));
                }
            }
        }

        public event EventHandler<EventArgs> BeforeChange
        {
            add
            {
                if (iBeforeChange == null)
                {
                    ControlEval(String.Format("{0}.on('beforechange',function(event,element,index) {{ xappforms.tx('{1}', 'beforechange',[['index',index]]); }});", iSelector, Id));
                }
                iBeforeChange += value;
            }
            remove
            {
                iBeforeChange -= value;
                if (iBeforeChange == null)
                {
                    ControlEval(String.Format("{0}.off('beforechange');", iSelector));
                }
            }
        }

        /// <summary>
        /// This holds the last index reported by the browser through change or beforechange. It
        /// starts at 0 whatever StartIndex was, and calling Next or Prev does not update it until
        /// the browser reports back.
        /// </summary>
        public int Index
        {
            get
            {
                return iIndex;
            }
        }

        public void Next()
        {
            ControlEval(String.Format("{0}.data('ohj').next();", iSelector));
        }

        public void Prev()
        {
            ControlEval(String.Format("{0}.data('ohj').prev();", iSelector));
        }

        private EventHandler<EventArgs> iChange;
        private EventHandler<EventArgs> iBeforeChange;
        private int iIndex;
    }

    public class JBorderLayoutOptions
    {
        public JBorderLayoutOptions()
        {
            TopHeight = "0px";
            BottomHeight = "0px";
            LeftWidth = "0px";
            RightWidth = "0px";
            BottomDrawerState = true;
            SpeedMs = 200;
        }
        public string TopHeight { get; set; }
        public string BottomHeight { get; set; }
        public string LeftWidth { get; set; }
        public string RightWidth { get; set; }
        public int SpeedMs { get; set; }
        public bool BottomDrawerState { get; set; }

    }

    public class JBorderLayout : JContainerControl, IBasicControl
    {
        internal JBorderLayout(IModuleControl aModuleControl, IXappFormsTabHandler aXappTabHandler, JModuleTabHandler aJModuleTabHandler, JBorderLayoutOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj","ohjborderlayout", "topheight", aOptions.TopHeight, "leftwidth", aOptions.LeftWidth, "rightwidth", aOptions.RightWidth, "bottomheight", aOptions.BottomHeight, "bottomdrawerstate", aOptions.BottomDrawerState ? "true" : "false", "speed", aOptions.SpeedMs.ToString() }))
        {
            // The server keeps its own copy of the drawer state. Toggle calls update it without
            // waiting for confirmation from the browser.
            iBottomState = aOptions.BottomDrawerState;
            // All five regions are created before any is added, and they are added in the order
            // top, left, middle, right, bottom.
            Top = aJModuleTabHandler.CreateContainer().WithClass("ohjborderlayout-top");
            Left = aJModuleTabHandler.CreateContainer().WithClass("ohjborderlayout-left");
            Middle = aJModuleTabHandler.CreateContainer().WithClass("ohjborderlayout-middle");
            Right = aJModuleTabHandler.CreateContainer().WithClass("ohjborderlayout-right");
            Bottom = aJModuleTabHandler.CreateContainer().WithClass("ohjborderlayout-bottom");
            ControlAdd(Top);
            ControlAdd(Left);
            ControlAdd(Middle);
            ControlAdd(Right);
            ControlAdd(Bottom);
        }
        public void ToggleBottom(string aAnimation)
        {
            // The flag is flipped locally while "null" is sent as the state, so the browser
            // decides the new state itself. This stays in step only if the browser drawer was in
            // the state the flag assumed.
            iBottomState = !iBottomState;
            DoOhjAction("toggleBottom", "null", "'" + aAnimation + "'");
        }

        public void ToggleBottom(bool aState, string aAnimation)
        {
            iBottomState = aState;
            // The state is sent as a script boolean literal, so "true" or "false" must be lower
            // case.
            DoOhjAction("toggleBottom", aState.ToString().ToLower(), "'" + aAnimation + "'");
        }

        public void ResizeTop(string aSize)
        {
            // An empty animation name is passed on as the literal ''.
            ResizeTop(aSize, String.Empty);
        }

        public void ResizeTop(string aSize, string aAnimation)
        {
            // Both values are quoted here because DoAction pastes its parameters straight into the
            // call. For example, ResizeTop("50px") evaluates data('ohj').resizeTop('50px','') on
            // the element.
            DoOhjAction("resizeTop", "'" + aSize + "'", "'" + aAnimation + "'");
        }

        public void ResizeLeft(string aSize)
        {
            ResizeLeft(aSize, String.Empty);
        }

        public void ResizeLeft(string aSize, string aAnimation)
        {
            DoOhjAction("resizeLeft", "'" + aSize + "'", "'" + aAnimation + "'");
        }

        public void ResizeRight(string aSize)
        {
            ResizeRight(aSize, String.Empty);
        }

        public void ResizeRight(string aSize, string aAnimation)
        {
            DoOhjAction("resizeRight", "'" + aSize + "'", "'" + aAnimation + "'");
        }

        public void ResizeBottom(string aSize)
        {
            ResizeBottom(aSize, String.Empty);
        }

        public void ResizeBottom(string aSize, string aAnimation)
        {
            DoOhjAction("resizeBottom", "'" + aSize + "'", "'" + aAnimation + "'");
        }

        public bool BottomState
        {
            get
            {
                return iBottomState;
            }
        }

        public JContainer Top { get; private set; }
        public JContainer Left { get; private set; }
        public JContainer Middle { get; private set; }
        public JContainer Right { get; private set; }
        public JContainer Bottom { get; private set; }

        private bool iBottomState;
    }

    /// <summary>
    /// All about the breadcrumbs
    /// </summary>
    public class JBreadcrumbOptions
    {
        public JBreadcrumbOptions()
        {
            DropDownIndicator = "<i class='icon-chevron-down'></i>";
            ScrollLeftIndicator = "<i class='icon-chevron-backward'></i>";
            ScrollRightIndicator = "<i class='icon-chevron-forward'></i>";
            ShowDropDown = false;
            Separator = "\\";
            Root = String.Empty;
        }

        /// <summary>
        /// A string of html to use for the expander
        /// </summary>
        public string DropDownIndicator { get; set; }

        /// <summary>
        /// A string of html to use for the left overflow
        /// </summary>
        public string ScrollLeftIndicator { get; set; }

        /// <summary>
        /// A string of html to use for the right overflow
        /// </summary>
        public string ScrollRightIndicator { get; set; }

        /// <summary>
        /// A flag whether to show a dropdown containing all hidden breadcrumbs when the breadcrumbs are too wide for the page.
        /// </summary>
        public bool ShowDropDown { get; set; }

        /// <summary>
        /// A string to use as a separator between breadcrumbs, to give the impression of the path division.
        /// </summary>
        public string Separator { get; set; }

        /// <summary>
        /// Root of root, See JBreadcrumb.SetRoot
        /// </summary>
        public string Root { get; set; }
    }

    /// <summary>
    /// All about the breadcrumb behaviour
    /// </summary>
    public class JBreadcrumb : Control, IBasicControl, IPathControl
    {
        internal JBreadcrumb(IModuleControl aModuleControl, JBreadcrumbOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj","ohjbreadcrumb" }))
        {
            // The root is only remembered here. It is prepended each time a path is sent or read
            // in full.
            iRoot = aOptions.Root;
            const string lBreadcrumbOptions = "{0}.ohjbreadcrumb({{showdropdown: {1}, overflowdown:\"{2}\", overflowleft:\"{3}\", overflowright:\"{4}\", separator:{5} }});";
            // The separator goes through JSON encoding, so it arrives already quoted. The
            // indicator HTML is placed between the template's double quotes.
            ControlEval(string.Format(lBreadcrumbOptions, iSelector, aOptions.ShowDropDown.ToString().ToLower(), aOptions.DropDownIndicator, aOptions.ScrollLeftIndicator, aOptions.ScrollRightIndicator, JsonExtensions.EncodeJsonString(aOptions.Separator)));
            ControlRegisterEventHandler("navigate", OnPathChanged);
        }

        /// <summary>
        /// Change the root
        /// </summary>
        /// <param name="aRoot">Root of all breadcrumbs</param>
        public void SetRoot(string aRoot)
        {
            iRoot = aRoot;
        }

        /// <summary>
        /// Sets the current path of the breadcrumbs
        /// </summary>
        /// <param name="aPath">The new path</param>
        public void SetPath(IEnumerable<string> aPath)
        {
            // The path is copied before the root is inserted, so the caller's sequence and the
            // stored value never contain the root.
            var lPath = aPath.ToList<string>();
            lPath.Insert(0, iRoot);
            JsonArray lPathJson = new JsonArray(lPath.Select<string, JsonObject>(delegate(string path)
            {
                JsonObject jsonObject = new JsonObject();
                // Backslashes become forward slashes for display and value alike. For example,
                // "a\b" is sent as "a/b".
                jsonObject.Add("value", new JsonString(path.Replace("\\", "/")));
                jsonObject.Add("name", new JsonString(path.Replace("\\", "/")));
                return jsonObject;
            }));
            // The stored value is the caller's path without the root, as GetPath returns it.
            iValue = aPath;
            ControlEval(string.Format("{0}.data('ohj').go({1});", iSelector, lPathJson.Serialise()));
        }

        /// <summary>
        /// Get curret path
        /// </summary>
        /// <returns>The current path without Root of breadcrumbs</returns>
        public IEnumerable<string> GetPath()
        {
            return iValue;
        }

        /// <summary>
        /// Gets full breadcrumb path
        /// </summary>
        /// <returns>Current path including Root</returns>
        public IEnumerable<string> GetFullPath()
        {
            // This returns a new list with the root first. For example, root "R" and path [A, B]
            // give [R, A, B].
            List<string> path = iValue != null ? iValue.ToList() : new List<string>();
            path.Insert(0, iRoot);
            return path;
        }
       
        /// <summary>
        /// Handler for path change event
        /// </summary>
        /// <param name="aProperties"></param>
        private void OnPathChanged(IDictionary<string, string> aProperties)
        {
            int lValue;
            if (!String.IsNullOrEmpty(aProperties["index"]) && Int32.TryParse(aProperties["index"], out lValue))
            {
                // The stored path is cut to the first index entries. For example, [A, B, C] with
                // index 2 becomes [A, B].
                iValue = iValue.Take<string>(lValue);
            }
            if (iPathChanged != null)
            {
                iPathChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Event fires when path changes
        /// </summary>
        public event EventHandler<EventArgs> PathChanged
        {
            add
            {
                if (iPathChanged == null)
                {
                    // The crumbs are sent as JSON under "value". Only "index" is read back on the
                    // server.
                    ControlEval(String.Format("{0}.on('navigate',function(event,crumbs,index) {{ xappforms.tx('{1}', 'navigate',[['value',JSON.stringify(crumbs)],['index',index]]); }});", iSelector, Id));
                }
                iPathChanged += value;
            }
            remove
            {
                iPathChanged -= value;
                if (iPathChanged == null)
                {
                    ControlEval(String.Format("{0}.off('navigate');", iSelector));
                }
            }
        }

        /// <summary>
        /// Value containing the event value of PathChanged event
        /// </summary>
        public IEnumerable<string> Value
        {
            get
            {
                return iValue;
            }
        }
        private EventHandler<EventArgs> iPathChanged;
        private IEnumerable<string> iValue;
        private string iRoot;
    }

    /// <summary>
    /// All about those options
    /// </summary>
    public class JButtonOptions
    {
        /// <summary>
        /// Constructor with all the default options
        /// </summary>
        public JButtonOptions()
        {
        }

        /// <summary>
        /// The tab index
        /// </summary>
        public string TabIndex { get; set; }
    }

    /// <summary>
    /// All about those buttons
    /// </summary>
    public class JButton : JControl
    {
        internal JButton(IModuleControl aModuleControl, string aContents, JButtonOptions aOptions)
            : base(ControlArgs.DataElement(aModuleControl, "div", new string[] { "ohj","ohjbutton", "tabindex", aOptions.TabIndex }))
        {
            Text = aContents;
            ControlRegisterEventHandler("vclick", OnVclick);
        }

        private void OnVclick(IDictionary<string, string> aProperties)
        {
            if (iVclick != null && !Disabled && Visible)
            {
                iVclick(this, new EventArgs());
            }
        }

        public string Text
        {
            get
            {
                return iText;
            }
            set
            {
                iText = value;
                ControlSetText(value);
            }
        }

        public event EventHandler<EventArgs> Vclick
        {
            add
            {
                if (iVclick == null)
                {
                    // stopEvent keeps the click from reaching enclosing elements, so a button
                    // inside a clickable container does not also trigger the container.
                    ControlEval(string.Format("{0}.on('vclick',function(e) {{ xappforms.tx('{1}', 'vclick',[]); $.fn.stopEvent(e); }}); ", iSelector, Id));
                }
                iVclick += value;
            }
            remove
            {
                iVclick -= value;
                if (iVclick == null)
                {
                    ControlEval(string.Format("{0}.off('vclick');", iSelector));
                }
            }
        }

        protected override void OnDisabledChanged()
        {
            // The browser plugin is switched first, then the base class handles the change.
            if (iDisabled)
            {
                DoAction("disable", new string[0]);
            }
            else
            {
                DoAction("enable", new string[0]);
            }
            base.OnDisabledChanged();
        }
        
        private string iText;
        private EventHandler<EventArgs> iVclick;
    }

    public class JContainerControl : ContainerControl, IContainerControl, IInitable, IBasicControl, IClickableControl
    {
        protected JContainerControl(ControlArgs aControlArgs)
            : base(aControlArgs)
        {
            iInitialised = false;
            iOverflowHelper = new OverflowHelper(this, ControlEval, ControlRegisterEventHandler, iSelector);
        }

        /// <summary>
        /// The action name is prefixed so that it calls a method on the plugin object stored under
        /// data('ohj') rather than on the element.
        /// </summary>
        public void DoOhjAction(string aAction, params object[] aParameters)
        {
            DoAction(String.Format("data('ohj').{0}", aAction), aParameters);
        }

        public void DoAction(string aAction, params object[] aParameters)
        {
            // Parameters are joined with commas exactly as given, so each one must already be a
            // valid script literal. A null array gives an empty argument list.
            ControlEval(String.Format("{0}.{1}({2});", iSelector, aAction, aParameters != null ? String.Join(",", aParameters) : String.Empty));
        }

        public void Clear()
        {
            ControlClear();
        }

        /// <summary>
        /// The child is attached before it is initialised. Containers added this way get their
        /// one-time decoratePlugin call.
        /// </summary>
        public void Add(IControl aControl)
        {
            ControlAdd(aControl);
            initControl(aControl);
        }
        
        public void Insert(IControl aControl, uint aIndex)
        {
            ControlInsert(aControl, aIndex);
            initControl(aControl);
        }

        public void Move(uint aFrom, uint aTo)
        {
            ControlMove(aFrom, aTo);
        }

        public void Remove(uint aIndex)
        {
            ControlRemove(aIndex);
        }

        /// <summary>
        /// This runs decoratePlugin at most once per container. It returns true only on the call
        /// that did the work.
        /// </summary>
        public virtual bool Init()
        {
            if (!iInitialised)
            {
                iInitialised = true;
                ControlEval(string.Format("{0}.decoratePlugin()", iSelector));
                return true;
            }
            return false;
        }

        private readonly OverflowHelper iOverflowHelper;
        private bool iInitialised;

        /// <summary>
        /// A flag to indicate whether this container has children that are larger than the container itself
        /// </summary>
        public bool Overflowed
        {
            get
            {
                return iOverflowHelper.Overflowed;
            }
        }

        ///<summary>
        /// Event fires when overflow starts
        /// </summary>
        public event EventHandler<EventArgs> Overflow
        {
            add
            {
                iOverflowHelper.Overflow += value;
            }
            remove
            {
                iOverflowHelper.Overflow -= value;
            }
        }

        /// <summary>
        /// Explicitly triggers an overflow event, regardless of whether overflow has actually occurred.
        /// </summary>
        public void TriggerOverflowEvent()
        {
            // The window event is namespaced with this control's Id, so only this control's
            // overflow listener is triggered.
            ControlEval(String.Format("$(window).trigger('vresize.{0}');", Id));
        }

        private void initControl(IControl aControl)
        {
            IInitable lInitable = aControl as IInitable;
            if (lInitable != null)
            {
                lInitable.Init();
            }
        }
    }

    public class JControl : Control, IBasicControl
    {
        internal JControl(ControlArgs aControlArgs)
            : base(aControlArgs)
        {
            // This constructor and the fragment one both run decoratePlugin immediately. Both
            // create the overflow helper.
            ControlEval(string.Format("{0}.decoratePlugin()", iSelector));
            iOverflowHelper = new OverflowHelper(this, ControlEval, ControlRegisterEventHandler, iSelector);
        }
        internal JControl(IModuleControl aModuleControl, string aFragmentFormat, params object[] aParams)
            : base(ControlArgs.HtmlFragment(aModuleControl, aFragmentFormat, aParams))
        {
            ControlEval(string.Format("{0}.decoratePlugin()", iSelector));
            iOverflowHelper = new OverflowHelper(this, ControlEval, ControlRegisterEventHandler, iSelector);
        }

        public void DoAction(string aAction, params string[] aParameters)
        {
            // Unlike the container version, this always calls through data('ohj'), and the
            // parameters must already be script literals.
            ControlEval(String.Format("{0}.data('ohj').{1}({2});", iSelector, aAction, aParameters != null ? String.Join(",", aParameters) : String.Empty));
        }

        public string StringVal(string aVal)
        {
            // This wraps the value in single quotes for use as a script argument. For example, "x"
            // becomes "'x'".
            return "'" + aVal + "'";
        }

        private readonly OverflowHelper iOverflowHelper;

        /// <summary>
        /// A flag to indicate whether this container has children that are larger than the container itself
        /// </summary>
        public bool Overflowed
        {
            get
            {
                return iOverflowHelper.Overflowed;
            }
        }

        /// <summary>
        /// Event fires when overflow starts
        /// </summary>
        public event EventHandler<EventArgs> Overflow
        {
            add
            {
                iOverflowHelper.Overflow += value;
            }
            remove
            {
                iOverflowHelper.Overflow -= value;
            }
        }

        /// <summary>
        /// Explicitly triggers an overflow event, regardless of whether overflow has actually occurred.
        /// </summary>
        public void TriggerOverflowEvent()
        {
            ControlEval(String.Format("$(window).trigger('vresize.{0}');", Id));
        }
    } // JControl

    /// <summary>
    /// Dialog options
    /// </summary>
    public class JDialogOptions
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public JDialogOptions()
        {
            // By default a dialog is modal, centred and attached to the body, with no open or
            // close button and no backdrop delay.
            OpenBtnSelector = null;
            OpenBtn = null;
            CloseBtnSelector = null;
            Modal = true;
            PositionSelector = "center";
            Position = null;
            BackDropCssClass = string.Empty;
            ParentSelector = "body";
            Anchor = String.Empty;
            BlurSelector = string.Empty;
            DelayBackdropClose = 0;
            AutoCloseOtherDialogs = false;
            ModalClassName = String.Empty;
        }

        /// <summary>
        /// The selector to use to find the button that opens the dialog.
        /// </summary>
        public string OpenBtnSelector { get; set; }

        /// <summary>
        /// The button (should have no class) that the dialog should show when clicked. We create our own
        /// generic dialog open button for you.
        /// To use this properly include a control in your markup that is not in the control tree. This will be
        /// used as the template (HTMLContents) for the dialog.
        /// 
        /// <code>
        ///     <div id="wrapper12">
        ///       <a href="#" id="opener" class="button small">Click to open dialog</a>
        ///     </div>
        ///     <div class="row" id="opener-dialog">
        ///       <div class="large-12 columns">
        ///         <p>Contents for your dialog go here.</p>
        ///       </div>
        ///    </div>
        ///    <script langauge="csharp">
        ///         this.iOpenDialogOpenButton = this.iVariables.Find&lt;JButton&gt;("opener");
        ///         
        ///         iDialogHtmlTmpl = new JHtmlFragmentImpl(this, "opener-dialog");
        ///         
        ///         var dialog = new JDialog(this, iDialogHtmlTmpl, new JDialogOptions { OpenBtn = iOpenDialogOpenButton });
        ///         dialog.ControlParent(iVariables.Find&lt;JModuleTabHandler&gt;().TabAreaControl());
        /// 
        ///         dialog.OpenButton.AddClass("columns");
        ///      </script>
        /// </code>
        /// </summary>
        public IControl OpenBtn { get; set; }

        /// <summary>
        /// The button (should have no class) that closes the dialog
        /// </summary>
        public string CloseBtnSelector { get; set; }

        /// <summary>
        /// Whether the dialog is modal
        /// </summary>
        public bool Modal { get; set; }

        /// <summary>
        /// The position selector.
        /// </summary>
        public string PositionSelector { get; set; }

        /// <summary>
        /// Optional control to position the dialog relative to. Supplying this will override the JPositionHelper.
        /// A common usage of this will be to supply the iOpenButton of a JDialog to locate your dialog next to the button.
        /// <code>
        ///     List&lt;JBasicControl&gt; lAllControls = new List&lt;JBasicControl&gt;();
        ///     lAllControls.Add(iMessageDialog.OpenButton);
        /// </code>
        /// </summary>
        public IControl Position { get; set; }

        /// <summary>
        /// Css Class for background
        /// </summary>
        /// <remarks>This is used if you want your dialog to have a custom background.
        /// See the "errordialog" css class in the "jox-response.css" file
        /// </remarks>
        public string BackDropCssClass { get; set; }

        /// <summary>
        /// The Parent Selector passed to the DOM
        /// By default it will attach the dialogs to body but sometimes you may want to restrict the boundries of your dialog
        /// </summary>
        public string ParentSelector { get; set; }

        /// <summary>
        /// Element that the dialog should be anchored to.
        /// </summary>
        /// <remarks>
        /// This option allows us to anchor a dialog to an element inside the html body e.g. an icon inside a button.
        /// </remarks>
        public string Anchor { get; set; }

        /// <summary>
        /// When the dialog is opened, it should attempt to blur the element with this selector.
        /// </summary>
        /// <remarks>
        /// This option allows us to blur the element with the selector when a dialog is focused.
        /// it is generally used with the Anchor option
        /// </remarks>
        public string BlurSelector { get; set; }

        /// <summary>
        /// The number of milliseconds before the backdrop is removed when the button is clicked again.
        /// </summary>
        /// <remarks>For iOS it is necessary for the close of the backdrop when you EXIT the dialog
        /// Otherwise the dialog won't show up (Don't ask, just set this value to 1000)
        /// This is not needed, sometimes though for touch devices</remarks>
        public int DelayBackdropClose { get; set; }

        /// <summary>
        /// Automatic close other dialogs when dialog triggered
        /// <remarks>
        /// Should be used for bubbleing dialogs like slide to confirm / unable to change originator popups, otherwise shouldn't be used for normal dialogs
        /// </remarks>
        /// </summary>
        public bool AutoCloseOtherDialogs { get; set; }

        /// <summary>
        /// This is an optional classname that can be passed to make your modal background transparent / non transparent / other versions of this you may
        /// want a specific design - Example being in click to view where the modals shouldn't (or will look really odd) being transparent
        /// </summary>
        public string ModalClassName { get; set; }
    } // JDialogOptions
}
