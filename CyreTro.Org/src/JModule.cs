/*
 * Serves this module's static files and builds every control kind of the library for a tab. Each
 * JModule factory asks the base Module for a base control on the given tab, then wraps it in the
 * specific control class. It forwards the options and, for composite controls, the per-tab facade.
 * JModuleTabHandler stores one module and one tab and forwards each call, so code creating
 * controls through it never passes the tab itself. Initialise registers the page stylesheets and
 * scripts the controls depend on, and GetResource serves those files from the resource folder.
 */
using System.Collections.Generic;
using System.IO;

using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// Module that serves the shared script, style and image files and creates every control kind;
    /// each factory makes a fresh base control for the tab before wrapping it.
    /// </summary>
    public class JModule : Module
    {
        private readonly ResourceFolder iResourceFolder;

        /// <summary>
        /// The module is registered under the fixed name "cyretro.org.j"; resources are looked up
        /// in aRoot and in the "http" folder under aPath.
        /// </summary>
        public JModule(string aPath, string aRoot)
            : base("cyretro.org.j")
        {
            // Only files with these three extensions are served, each with the given content type;
            // any other extension is not among the supported types passed to the resource folder.
            var supportedResourceTypes = new Dictionary<string, string>();
            supportedResourceTypes.Add(".css", "text/css");
            supportedResourceTypes.Add(".js", "text/javascript");
            supportedResourceTypes.Add(".png", "image/png");

            // Path.Combine supplies the separator, so an aPath of "srv/app" gives "srv/app/http"
            // on a system that uses slashes.
            var path = Path.Combine(aPath, "http");
            // The folder order is aRoot first, then the "http" folder, so the resource folder sees
            // them in that order.
            iResourceFolder = new ResourceFolder(supportedResourceTypes, new string[2] { aRoot, path });
        }

        public override IXappResource GetResource(ILri aLri)
        {
            // Lookup is handed entirely to the resource folder built in the constructor. This
            // method adds no caching or filtering.
            return iResourceFolder.GetResource(aLri);
        }


        /// <summary>
        /// Stylesheets and scripts are registered in this order, and page order follows it: the
        /// core util, ui and xapp scripts come first so widget scripts added later can rely on
        /// them.
        /// </summary>
        protected override void Initialise(IXappFormsHtmlHandler aHandler)
        {
            // The shared ui stylesheet is registered before every widget stylesheet, so widget
            // rules registered later come after it in the page.
            aHandler.AddStyleSheet("ohj.ui.css");
            aHandler.AddBodyScript("ohj.util.js");
            aHandler.AddBodyScript("ohj.ui.js");
            aHandler.AddBodyScript("ohj.xapp.js");

            // From here on, each widget adds its stylesheet before its script. Button, hold
            // button, position, accordion and autoscroll add only a script.
            aHandler.AddStyleSheet("switch/ohj.switch.css");
            aHandler.AddBodyScript("switch/ohj.switch.js");

            aHandler.AddBodyScript("button/ohj.button.js");

            // JFileSystemChooser builds a breadcrumb, so its page behaviour depends on this pair
            // being registered.
            aHandler.AddStyleSheet("breadcrumb/ohj.breadcrumb.css");
            aHandler.AddBodyScript("breadcrumb/ohj.breadcrumb.js");

            aHandler.AddStyleSheet("scroller/ohj.scroller.css");
            // The scroller base script precedes its touch, pointer and desktop variants, which are
            // registered after it.
            aHandler.AddBodyScript("scroller/ohj.scroller.js");
            aHandler.AddBodyScript("scroller/ohj.scroller.touch.js");
            aHandler.AddBodyScript("scroller/ohj.scroller.pointer.js");
            aHandler.AddBodyScript("scroller/ohj.scroller.touchoverflow.js");
            aHandler.AddBodyScript("scroller/ohj.scroller.nativedesktop.js");
            aHandler.AddBodyScript("scroller/ohj.scroller.touchv5.js");

            // Virtual list, dialog and dropdown each pair one stylesheet with one script, after
            // the scroller group.
            aHandler.AddStyleSheet("virtuallist/ohj.virtuallist.css");
            aHandler.AddBodyScript("virtuallist/ohj.virtuallist.js");

            aHandler.AddStyleSheet("dialog/ohj.dialog.css");
            aHandler.AddBodyScript("dialog/ohj.dialog.js");

            aHandler.AddStyleSheet("dropdown/ohj.dropdown.css");
            aHandler.AddBodyScript("dropdown/ohj.dropdown.js");

            // The file system chooser registers only a stylesheet here; no script of its own is
            // added.
            aHandler.AddStyleSheet("filesystemchooser/ohj.filesystemchooser.css");
            // The page navigator starts a run of layout widgets; border layout, column layout and
            // carousel follow, each with a stylesheet and a script.
            aHandler.AddStyleSheet("pagenavigator/ohj.pagenavigator.css");
            aHandler.AddBodyScript("pagenavigator/ohj.pagenavigator.js");

            aHandler.AddStyleSheet("borderlayout/ohj.borderlayout.css");
            aHandler.AddBodyScript("borderlayout/ohj.borderlayout.js");

            aHandler.AddStyleSheet("columnlayout/ohj.columnlayout.css");
            aHandler.AddBodyScript("columnlayout/ohj.columnlayout.js");

            aHandler.AddStyleSheet("carousel/ohj.carousel.css");
            aHandler.AddBodyScript("carousel/ohj.carousel.js");

            // The hold button registers a script without any stylesheet.
            aHandler.AddBodyScript("holdbutton/ohj.holdbutton.js");

            aHandler.AddStyleSheet("slider/ohj.slider.css");
            aHandler.AddBodyScript("slider/ohj.slider.js");

            aHandler.AddStyleSheet("progress/ohj.progress.css");
            aHandler.AddBodyScript("progress/ohj.progress.js");
            // The placeholder jQuery plugin is registered before the textbox script that follows
            // it.
            aHandler.AddBodyScript("textbox/jquery-placeholder.js");

            aHandler.AddStyleSheet("textbox/ohj.textbox.css");
            aHandler.AddBodyScript("textbox/ohj.textbox.js");

            // The data list, dynamic list and dynamic list group are registered one after another,
            // each stylesheet before its script.
            aHandler.AddStyleSheet("datalist/ohj.datalist.css");
            aHandler.AddBodyScript("datalist/ohj.datalist.js");

            aHandler.AddStyleSheet("dynamiclist/ohj.dynamiclist.css");
            aHandler.AddBodyScript("dynamiclist/ohj.dynamiclist.js");

            aHandler.AddStyleSheet("dynamiclistgroup/ohj.dynamiclistgroup.css");
            aHandler.AddBodyScript("dynamiclistgroup/ohj.dynamiclistgroup.js");

            aHandler.AddStyleSheet("dial/ohj.dial.css");
            aHandler.AddBodyScript("dial/ohj.dial.js");

            aHandler.AddStyleSheet("indexmap/ohj.indexmap.css");
            aHandler.AddBodyScript("indexmap/ohj.indexmap.js");

            // Position registers a script only, between the index map and the paged list.
            aHandler.AddBodyScript("position/ohj.position.js");

            aHandler.AddStyleSheet("pagedlist/ohj.pagedlist.css");
            aHandler.AddBodyScript("pagedlist/ohj.pagedlist.js");

            aHandler.AddStyleSheet("checkbox/ohj.checkbox.css");
            aHandler.AddBodyScript("checkbox/ohj.checkbox.js");

            // Accordion and autoscroll add scripts with no stylesheets.
            aHandler.AddBodyScript("accordion/ohj.accordion.js");
            aHandler.AddBodyScript("autoscroll/ohj.autoscroll.js");

            // The draggable container is registered last, so its script follows every other one.
            aHandler.AddStyleSheet("draggablecontainer/ohj.draggablecontainer.css");
            aHandler.AddBodyScript("draggablecontainer/ohj.draggablecontainer.js");
        }

        /// <summary>
        /// Returns a handler bound to one tab; controls should be created through it so they all
        /// use the same tab handler.
        /// </summary>
        public JModuleTabHandler CreateTabHandler(IXappFormsTabHandler aTabHandler)
        {
            // A new handler is made on each call. It holds only the module and the tab, so several
            // handlers for the same tab behave alike.
            return new JModuleTabHandler(this, aTabHandler);
        }

        internal JSwitch CreateSwitch(IXappFormsTabHandler aTabHandler, JSwitchOptions aOptions)
        {
            // Every factory follows this pattern: the base control comes from CreateControl for
            // the given tab, and then it is wrapped. The wrapper receives only what its
            // constructor lists, here the options.
            var control = CreateControl(aTabHandler);
            return new JSwitch(control, aOptions);
        }

        internal JVirtualList CreateVirtualList(IXappFormsTabHandler aTabHandler, JVirtualListOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JVirtualList(control, aOptions);
        }

        internal JButton CreateButton(IXappFormsTabHandler aTabHandler, string aContents, JButtonOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // Contents go to JButton together with the options, while JHtmlButton below takes the
            // contents alone.
            return new JButton(control, aContents, aOptions);
        }

        internal JHtmlButton CreateHtmlButton(IXappFormsTabHandler aTabHandler, string aContents)
        {
            var control = CreateControl(aTabHandler);
            return new JHtmlButton(control, aContents);
        }

        internal JLink CreateLink(IXappFormsTabHandler aTabHandler, string aUri)
        {
            // The URI is forwarded without checks; an empty or null value reaches JLink as given.
            var control = CreateControl(aTabHandler);
            return new JLink(control, aUri);
        }

        internal JBreadcrumb CreateBreadcrumb(IXappFormsTabHandler aTabHandler, JBreadcrumbOptions aOptions)
        {
            // JFileSystemChooser gets its breadcrumb through this factory, by way of the facade.
            var control = CreateControl(aTabHandler);
            return new JBreadcrumb(control, aOptions);
        }

        internal JIcon CreateIcon(IXappFormsTabHandler aTabHandler, string aIcon)
        {
            var control = CreateControl(aTabHandler);
            return new JIcon(control, aIcon);
        }

        internal JImage CreateImage(IXappFormsTabHandler aTabHandler, string aUri)
        {
            var control = CreateControl(aTabHandler);
            return new JImage(control, aUri);
        }

        /// <summary>
        /// This overload creates an image with no URI, and JImage receives only the base control.
        /// </summary>
        internal JImage CreateImage(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            return new JImage(control);
        }

        /// <summary>
        /// This overload supplies default chooser options; the other takes them explicitly.
        /// </summary>
        internal JFileSystemChooser CreateFileSystemChooser(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JFileSystemChooserMode aMode, IEnumerable<string> aRoot, IFolderWatcherManager aFolderWatcherManager)
        {
            var control = CreateControl(aTabHandler);
            // Defaults come from a new JFileSystemChooserOptions. Every field the chooser reads,
            // such as the default path, search pattern and button texts, takes that type's initial
            // values.
            return new JFileSystemChooser(control, aTabHandler, aJModuleTabHandler, aMode, aRoot, aFolderWatcherManager, new JFileSystemChooserOptions());
        }

        internal JFileSystemChooser CreateFileSystemChooser(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JFileSystemChooserMode aMode, IEnumerable<string> aRoot, IFolderWatcherManager aFolderWatcherManager, JFileSystemChooserOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // The chooser gets both the raw tab handler, whose watchable thread runs its
            // refreshes, and the facade, through which it builds its breadcrumb, labels, container
            // and buttons.
            return new JFileSystemChooser(control, aTabHandler, aJModuleTabHandler, aMode, aRoot, aFolderWatcherManager, aOptions);
        }

        internal JDialog CreateDialog(IXappFormsTabHandler aTabHandler, JDialogOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JDialog(control, aOptions);
        }

        internal JDropdown CreateDropdown(IXappFormsTabHandler aTabHandler, JDropdownOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JDropdown(control, aOptions);
        }

        /// <summary>
        /// Scroller, layout, accordion, table, chooser and draggable container factories also take
        /// the tab-level handler so those controls can create their own child controls on the same
        /// tab.
        /// </summary>
        internal JScroller CreateScroller(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JScrollerOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // The scroller receives the facade but not the raw tab handler.
            return new JScroller(control, aJModuleTabHandler, aOptions);
        }

        internal JPageNavigator CreatePageNavigator(IXappFormsTabHandler aTabHandler, JPageNavigatorOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JPageNavigator(control, aOptions);
        }

        internal JBorderLayout CreateBorderLayout(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JBorderLayoutOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // Unlike the scroller, the border layout receives both the raw tab handler and the
            // facade.
            return new JBorderLayout(control, aTabHandler, aJModuleTabHandler, aOptions);
        }

        /// <summary>
        /// The tab-level handler is accepted here but not passed to the column layout.
        /// </summary>
        internal JColumnLayout CreateColumnLayout(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JColumnLayoutOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JColumnLayout(control, aOptions);
        }

        internal JCarousel CreateCarousel(IXappFormsTabHandler aTabHandler, JCarouselOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JCarousel(control, aOptions);
        }

        /// <summary>
        /// Containers take no options; only the base control is wrapped. The file system chooser's
        /// entry list is made this way.
        /// </summary>
        internal JContainer CreateContainer(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            return new JContainer(control);
        }

        internal JButtonContainer CreateButtonContainer(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            // The button container, like the plain container, wraps only the base control.
            return new JButtonContainer(control);
        }

        internal JHoldButton CreateHoldButton(IXappFormsTabHandler aTabHandler, JHoldButtonOptions aOptions, string aContents)
        {
            var control = CreateControl(aTabHandler);
            // The hold button receives its options before its contents, matching this method's
            // parameter order.
            return new JHoldButton(control, aOptions, aContents);
        }

        internal JSlider CreateSlider(IXappFormsTabHandler aTabHandler, JSliderOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JSlider(control, aOptions);
        }

        internal JFrame CreateFrame(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            return new JFrame(control);
        }

        internal JTextbox CreateTextbox(IXappFormsTabHandler aTabHandler, JTextboxOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JTextbox(control, aOptions);
        }

        internal JLabel CreateLabel(IXappFormsTabHandler aTabHandler, string aText)
        {
            var control = CreateControl(aTabHandler);
            // The file system chooser builds its entries and its selection label with this
            // factory.
            return new JLabel(control, aText);
        }

        internal JHtmlLabel CreateHtmlLabel(IXappFormsTabHandler aTabHandler, string aText)
        {
            var control = CreateControl(aTabHandler);
            return new JHtmlLabel(control, aText);
        }

        internal JDataList CreateDataList(IXappFormsTabHandler aTabHandler, JDataListOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JDataList(control, aOptions);
        }

        internal JIndexMap CreateIndexMap(IXappFormsTabHandler aTabHandler, JIndexMapOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JIndexMap(control, aOptions);
        }

        internal JPosition CreatePosition(IXappFormsTabHandler aTabHandler, IControl aControl, IContainerControl aContainerControl, JPositionOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // JPosition is given aControl and aContainerControl as well as its own base control,
            // with no check that either is non-null.
            return new JPosition(control, aControl, aContainerControl, aOptions);
        }

        /// <summary>
        /// Auto-scroll and the dynamic lists receive the tab's watchable thread in addition to the
        /// control.
        /// </summary>
        internal JAutoScroll CreateAutoScroll(IXappFormsTabHandler aTabHandler, IScroller aScroller, JAutoScrollOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // The thread is read from the tab handler at this call and passed along with the
            // scroller the control is given.
            return new JAutoScroll(control, aTabHandler.WatchableThread, aScroller, aOptions);
        }

        internal JPagedList CreatePagedList(IXappFormsTabHandler aTabHandler, JPagedListOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JPagedList(control, aOptions);
        }

        internal JAccordion CreateAccordion(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JAccordionOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JAccordion(control, aJModuleTabHandler, aOptions);
        }

        internal JDynamicList<TControl, TValue> CreateDynamicList<TControl, TValue>(IXappFormsTabHandler aTabHandler, IDynamicListControlProvider<TControl, TValue> aControlProvider, IDynamicListValueProvider<TValue> aValueProvider, IScroller aScroller, JDynamicListOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // The type arguments come from the caller's providers. The thread and scroller are
            // passed as for auto-scroll.
            return new JDynamicList<TControl, TValue>(control, aTabHandler.WatchableThread, aControlProvider, aValueProvider, aScroller, aOptions);
        }

        internal JDynamicListGroup<TControl, TValue> CreateDynamicListGroup<TControl, TValue>(IXappFormsTabHandler aTabHandler, IDynamicListGroupControlProvider<TControl, TValue> aControlProvider, IDynamicListValueProvider<TValue> aValueProvider, IScroller aScroller, JDynamicListGroupOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // Identical to the dynamic list factory except that the control provider is the group
            // variant.
            return new JDynamicListGroup<TControl, TValue>(control, aTabHandler.WatchableThread, aControlProvider, aValueProvider, aScroller, aOptions);
        }

        internal JProgress CreateProgress(IXappFormsTabHandler aTabHandler, JProgressOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JProgress(control, aOptions);
        }

        internal JDial CreateDial(IXappFormsTabHandler aTabHandler, JDialOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JDial(control, aOptions);
        }

        internal JCheckBox CreateCheckBox(IXappFormsTabHandler aTabHandler, JCheckBoxOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JCheckBox(control, aOptions);
        }

        internal JBody CreateBody(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            // The body, like the frame and the container, takes only the base control.
            return new JBody(control);
        }

        // visual

        public JVisual CreateVisual(IXappFormsTabHandler aTabHandler)
        {
            // From here on the factories are public, so code that holds the module and a tab
            // handler can create these controls without a JModuleTabHandler.
            var control = CreateControl(aTabHandler);
            return new JVisual(control);
        }

        public JVisualLabel CreateVisualLabel(IXappFormsTabHandler aTabHandler, IVisualControl aParent)
        {
            var control = CreateControl(aTabHandler);
            // The visual child controls take their parent visual control as well as their own base
            // control. This method does not attach the child to the parent itself.
            return new JVisualLabel(control, aParent);
        }

        public JVisualLink CreateVisualLink(IXappFormsTabHandler aTabHandler, IVisualControl aParent)
        {
            var control = CreateControl(aTabHandler);
            return new JVisualLink(control, aParent);
        }

        public JVisualImage CreateVisualImage(IXappFormsTabHandler aTabHandler, IVisualControl aParent)
        {
            var control = CreateControl(aTabHandler);
            return new JVisualImage(control, aParent);
        }

        public JTextArea CreateTextArea(IXappFormsTabHandler aTabHandler, JTextAreaOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            return new JTextArea(control, aOptions);
        }

        // table

        public JTable CreateTable(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler)
        {
            var control = CreateControl(aTabHandler);
            // The table gets the facade but not the raw tab handler, and this overload passes no
            // size.
            return new JTable(control, aJModuleTabHandler);
        }

        /// <summary>
        /// Row and column counts are unsigned, so negative sizes cannot be passed; zero is passed
        /// through unchanged.
        /// </summary>
        public JTable CreateTable(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, uint aRowCount, uint aColCount)
        {
            var control = CreateControl(aTabHandler);
            return new JTable(control, aJModuleTabHandler, aRowCount, aColCount);
        }

        public JTableRow CreateTableRow(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            // Rows and cells are created on their own; placing them in a table is left to the
            // caller.
            return new JTableRow(control);
        }

        public JTableCell CreateTableCell(IXappFormsTabHandler aTabHandler)
        {
            var control = CreateControl(aTabHandler);
            return new JTableCell(control);
        }

        public JDraggableContainer CreateDraggableContainer(IXappFormsTabHandler aTabHandler, JModuleTabHandler aJModuleTabHandler, JDraggableContainerOptions aOptions)
        {
            var control = CreateControl(aTabHandler);
            // The draggable container also receives the facade along with its options.
            return new JDraggableContainer(control, aJModuleTabHandler, aOptions);
        }
    }

    /// <summary>
    /// Per-tab facade over the module: every call supplies the same stored tab handler, and where
    /// the control needs it, this handler as well.
    /// </summary>
    public class JModuleTabHandler
    {
        private readonly JModule iModule;
        private readonly IXappFormsTabHandler iTabHandler;

        /// <summary>
        /// Internal, so outside the assembly a handler is obtained through
        /// JModule.CreateTabHandler.
        /// </summary>
        internal JModuleTabHandler(JModule aModule, IXappFormsTabHandler aTabHandler)
        {
            iModule = aModule;
            iTabHandler = aTabHandler;
        }

        public JSwitch CreateSwitch(JSwitchOptions aOptions)
        {
            return iModule.CreateSwitch(iTabHandler, aOptions);
        }

        /// <summary>
        /// Uses default button options when none are given.
        /// </summary>
        public JButton CreateButton(string aContents)
        {
            return iModule.CreateButton(iTabHandler, aContents, new JButtonOptions());
        }

        public JButton CreateButton(string aContents, JButtonOptions aOptions)
        {
            return iModule.CreateButton(iTabHandler, aContents, aOptions);
        }

        public JHtmlButton CreateHtmlButton(string aContents)
        {
            // The file system chooser's confirm and cancel buttons are built through this method.
            return iModule.CreateHtmlButton(iTabHandler, aContents);
        }

        public JVirtualList CreateVirtualList(JVirtualListOptions aOptions)
        {
            return iModule.CreateVirtualList(iTabHandler, aOptions);
        }

        public JBreadcrumb CreateBreadcrumb(JBreadcrumbOptions aOptions)
        {
            return iModule.CreateBreadcrumb(iTabHandler, aOptions);
        }

        public JCheckBox CreateCheckBox(JCheckBoxOptions aOptions)
        {
            return iModule.CreateCheckBox(iTabHandler, aOptions);
        }

        public JIcon CreateIcon(string aIcon)
        {
            return iModule.CreateIcon(iTabHandler, aIcon);
        }

        /// <summary>
        /// The argument is passed to the module as the image URI despite its name.
        /// </summary>
        public JImage CreateImage(string aIcon)
        {
            return iModule.CreateImage(iTabHandler, aIcon);
        }

        public JImage CreateImage()
        {
            return iModule.CreateImage(iTabHandler);
        }

        public JFileSystemChooser CreateFileSystemChooser(JFileSystemChooserMode aMode, IEnumerable<string> aPath, IFolderWatcherManager aFolderWatcherManager, JFileSystemChooserOptions aOptions)
        {
            // aPath is forwarded as the chooser's root folder parts, and the options pass through
            // unchanged. A caller wanting the defaults passes a new JFileSystemChooserOptions.
            return iModule.CreateFileSystemChooser(iTabHandler, this, aMode, aPath, aFolderWatcherManager, aOptions);
        }

        public JDialog CreateDialog(JDialogOptions aOptions)
        {
            return iModule.CreateDialog(iTabHandler, aOptions);
        }

        public JDropdown CreateDropdown(JDropdownOptions aOptions)
        {
            return iModule.CreateDropdown(iTabHandler, aOptions);
        }

        public JScroller CreateScroller(JScrollerOptions aOptions)
        {
            // This handler itself is the facade passed on, so controls the scroller creates share
            // its tab.
            return iModule.CreateScroller(iTabHandler, this, aOptions);
        }

        public JPageNavigator CreatePageNavigator(JPageNavigatorOptions aOptions)
        {
            return iModule.CreatePageNavigator(iTabHandler, aOptions);
        }

        public JBorderLayout CreateBorderLayout(JBorderLayoutOptions aOptions)
        {
            return iModule.CreateBorderLayout(iTabHandler, this, aOptions);
        }

        public JColumnLayout CreateColumnLayout(JColumnLayoutOptions aOptions)
        {
            // This handler is passed along here, though the module does not hand it on to the
            // column layout.
            return iModule.CreateColumnLayout(iTabHandler, this, aOptions);
        }

        public JCarousel CreateCarousel(JCarouselOptions aOptions)
        {
            return iModule.CreateCarousel(iTabHandler, aOptions);
        }

        public JContainer CreateContainer()
        {
            // The file system chooser's entry list is a container made through this method.
            return iModule.CreateContainer(iTabHandler);
        }

        public JButtonContainer CreateButtonContainer()
        {
            return iModule.CreateButtonContainer(iTabHandler);
        }

        /// <summary>
        /// Argument order differs from the module method, which takes options before contents.
        /// </summary>
        public JHoldButton CreateHoldButton(string aContents, JHoldButtonOptions aOptions)
        {
            return iModule.CreateHoldButton(iTabHandler, aOptions, aContents);
        }

        public JSlider CreateSlider(JSliderOptions aOptions)
        {
            return iModule.CreateSlider(iTabHandler, aOptions);
        }

        public JTextbox CreateTextbox(JTextboxOptions aOptions)
        {
            return iModule.CreateTextbox(iTabHandler, aOptions);
        }

        public JLabel CreateLabel(string aText)
        {
            return iModule.CreateLabel(iTabHandler, aText);
        }

        public JHtmlLabel CreateHtmlLabel(string aText)
        {
            return iModule.CreateHtmlLabel(iTabHandler, aText);
        }

        public JDraggableContainer CreateDraggableContainer(JDraggableContainerOptions aOptions)
        {
            return iModule.CreateDraggableContainer(iTabHandler, this, aOptions);
        }

        public JLink CreateLink(string aUri)
        {
            return iModule.CreateLink(iTabHandler, aUri);
        }

        public JDataList CreateDataList(JDataListOptions aOptions)
        {
            return iModule.CreateDataList(iTabHandler, aOptions);
        }

        public JDynamicList<TControl, TValue> CreateDynamicList<TControl, TValue>(IDynamicListControlProvider<TControl, TValue> aControlProvider, IDynamicListValueProvider<TValue> aValueProvider, IScroller aScroller, JDynamicListOptions aOptions)
        {
            // The type arguments are inferred from the providers and passed on unchanged; the
            // module adds the tab's thread.
            return iModule.CreateDynamicList(iTabHandler, aControlProvider, aValueProvider, aScroller, aOptions);
        }

        public JDynamicListGroup<TControl, TValue> CreateDynamicListGroup<TControl, TValue>(IDynamicListGroupControlProvider<TControl, TValue> aControlProvider, IDynamicListValueProvider<TValue> aValueProvider, IScroller aScroller, JDynamicListGroupOptions aOptions)
        {
            return iModule.CreateDynamicListGroup(iTabHandler, aControlProvider, aValueProvider, aScroller, aOptions);
        }

        public JProgress CreateProgress(JProgressOptions aOptions)
        {
            return iModule.CreateProgress(iTabHandler, aOptions);
        }

        public JDial CreateDial(JDialOptions aOptions)
        {
            return iModule.CreateDial(iTabHandler, aOptions);
        }

        public JFrame CreateFrame()
        {
            return iModule.CreateFrame(iTabHandler);
        }

        public JBody CreateBody()
        {
            return iModule.CreateBody(iTabHandler);
        }

        // visual

        public JVisual CreateVisual()
        {
            return iModule.CreateVisual(iTabHandler);
        }

        public JVisualLabel CreateVisualLabel(IVisualControl aParent)
        {
            return iModule.CreateVisualLabel(iTabHandler, aParent);
        }

        public JVisualLink CreateVisualLink(IVisualControl aParent)
        {
            return iModule.CreateVisualLink(iTabHandler, aParent);
        }

        public JVisualImage CreateVisualImage(IVisualControl aParent)
        {
            return iModule.CreateVisualImage(iTabHandler, aParent);
        }

        public JIndexMap CreateIndexMap(JIndexMapOptions aOptions)
        {
            return iModule.CreateIndexMap(iTabHandler, aOptions);
        }

        public JPosition CreatePosition(IControl aControl, IContainerControl aContainerControl, JPositionOptions aOptions)
        {
            return iModule.CreatePosition(iTabHandler, aControl, aContainerControl, aOptions);
        }

        public JAutoScroll CreateAutoScroll(IScroller aScroller, JAutoScrollOptions aOptions)
        {
            // The module adds the tab's watchable thread to the scroller and options given here.
            return iModule.CreateAutoScroll(iTabHandler, aScroller, aOptions);
        }

        public JPagedList CreatePagedList(JPagedListOptions aOptions)
        {
            return iModule.CreatePagedList(iTabHandler, aOptions);
        }

        public JTextArea CreateTextArea(JTextAreaOptions aOptions)
        {
            return iModule.CreateTextArea(iTabHandler, aOptions);
        }

        public JTable CreateTable()
        {
            // Both table overloads pass this handler along with the stored tab.
            return iModule.CreateTable(iTabHandler, this);
        }

        public JTable CreateTable(uint aRowCount, uint aColCount)
        {
            // The row and column counts are forwarded as given, zero included.
            return iModule.CreateTable(iTabHandler, this, aRowCount, aColCount);
        }

        public JTableRow CreateTableRow()
        {
            return iModule.CreateTableRow(iTabHandler);
        }

        public JTableCell CreateTableCell()
        {
            return iModule.CreateTableCell(iTabHandler);
        }

        public JAccordion CreateAccordion(JAccordionOptions aOptions)
        {
            // Like the layouts and the scroller, the accordion receives this handler so its
            // children are built on the same tab.
            return iModule.CreateAccordion(iTabHandler, this, aOptions);
        }
    }
}
