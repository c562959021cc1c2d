/*
 * Lays out named tabs above one content area and keeps exactly one tab's view in that area at a
 * time. Each tab stores a factory, and selecting a tab builds a new view with it. The view of the
 * tab being left is removed and dropped, so state such as scroll position is not kept across
 * switches. The tab strip stays hidden at zero height until a second tab is added. Scroll and
 * refresh calls go to the current tab's view, or do nothing when no tab is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyreTro.Os.App;
using CyreTro.Org;

using Peldevio.KazooLib.Lib;
using Peldevio.KazooLib.Widgets;

namespace Peldevio.KazooLib.Views
{
    public class SplitRightTabView : ContainerWrapper<IContainerControl>, ContentView.IView
    {
        private class SplitRightTab
        {
            public string Name { get; set; }
            public Func<ViewHolder> ViewFactory { get; set; }
            /// <summary>
            /// Non-null only while this tab is current.
            /// </summary>
            public ViewHolder ViewHolder { get; set; }
        }

        private readonly AppTab iAppTab;
        private readonly TabWidget iTabWidget;
        private readonly IList<SplitRightTab> iTabs;
        private readonly IContainerControl iContainerInner;
        private readonly JBorderLayout iContainerOuter;
        /// <summary>
        /// Null until the first selection; after that it always refers to an entry in iTabs.
        /// </summary>
        private SplitRightTab iCurrent;

        public SplitRightTabView(AppTab aAppTab)
        {
            iAppTab = aAppTab;
            iTabs = new List<SplitRightTab>();

            // The top region starts at zero height so a single tab shows no tab strip.
            iContainerOuter = iAppTab.TabHandler.HandlerOhJ.CreateBorderLayout(new JBorderLayoutOptions { TopHeight = "0px" }).WithClass("full-width full-bleed-view");

            iTabWidget = new TabWidget(iAppTab.TabHandler);
            iTabWidget.Container.AddClass("subtabs");
            iContainerOuter.Top.Add(iTabWidget);
            iTabWidget.Container.Visible = false;

            iContainerInner = iAppTab.TabHandler.Handler.CreateContainer().WithClass("full-height full-width");
            iContainerOuter.Middle.Add(iContainerInner);

            iContainer = iContainerOuter;
            iContainerOuter.Init();
        }

        public void AddTab(string aName, Func<ViewHolder> aViewFactory, bool aSelect, Action<string> aClicked)
        {
            // Names identify tabs, so a duplicate name is asserted against; SelectTab finds tabs
            // by name.
            Do.Assert(iTabs.FirstOrDefault(t => t.Name == aName) == null);
            
            iTabs.Add(new SplitRightTab { Name = aName, ViewFactory = aViewFactory, ViewHolder = null });
            // The click callback runs before selection, including when the clicked tab is already
            // current.
            iTabWidget.CreateTab(aName, (string aTab) =>
                                        {
                                            if (aClicked != null)
                                            {
                                                aClicked(aTab);
                                            }
                                            SelectTab(aTab);
                                        });
            if (aSelect)
            {
                SelectTab(aName);
            }

            // The strip is shown and the top region resized to 45px once there are at least two
            // tabs; repeating this for later tabs has no further effect.
            if (iTabs.Count > 1)
            {
                iTabWidget.Container.Visible = true;
                iContainerOuter.ResizeTop("45px", String.Empty);
            }
        }

        /// <summary>
        /// Reselecting the current tab returns early, so its view is not rebuilt. An unknown name
        /// makes First throw.
        /// </summary>
        private void SelectTab(string aName)
        {
            if (iCurrent != null && iCurrent.Name == aName)
            {
                return;
            }

            if (iCurrent != null)
            {
                Do.Assert(iCurrent.ViewHolder != null);
                // The old view is removed and its holder dropped, so returning to this tab later
                // builds a new view from the factory.
                iContainerInner.FindAndRemoveChild(iCurrent.ViewHolder.Control);
                iCurrent.ViewHolder = null;
            }

            SplitRightTab t = iTabs.First(s => s.Name == aName);
            t.ViewHolder = t.ViewFactory();
            iContainerInner.Add(t.ViewHolder.Control);
            // The new view is refreshed right after it is attached so it shows current content.
            t.ViewHolder.View.Refresh();
            
            iCurrent = t;
            iTabWidget.SetSelectedTab(aName);
        }

        public void SelectFirst()
        {
            if (iTabs.Count > 0)
            {
                SelectTab(iTabs.First().Name);
            }
        }

        public void Refresh()
        {
            if (iCurrent != null)
            {
                iCurrent.ViewHolder.View.Refresh();
            }
        }

        #region IView implementation
        /// <summary>
        /// Reports 0 when no tab is selected; otherwise reads and writes go to the current tab's
        /// view.
        /// </summary>
        public int ScrollPosition
        {
            get
            {
                if (iCurrent == null)
                {
                    return 0;
                }
                
                Do.Assert(iCurrent.ViewHolder != null);
                return iCurrent.ViewHolder.View.ScrollPosition;
            }
            set
            {
                if (iCurrent != null)
                {
                    Do.Assert(iCurrent.ViewHolder != null);
                    iCurrent.ViewHolder.View.ScrollPosition = value;
                }
            }
        }

        public void PreserveScrollPositionBeforeHide()
        {
            if (iCurrent != null)
            {
                Do.Assert(iCurrent.ViewHolder != null);
                iCurrent.ViewHolder.View.PreserveScrollPositionBeforeHide();
            }
        }
        #endregion IView implementation
    }
}
