/*
 * Keeps a row of tab buttons in one container, keyed by string, with one of them marked by the
 * common-text-active class. The first tab created becomes active. A click first moves the marker
 * to the clicked tab, then calls the caller's action with that tab's key.
 */
using System;
using System.Collections.Generic;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Widgets {
    public class TabWidget : IControl, IDisposable {
        private IContainerControl iContainer;
        private TabHandlers iHandlers;
        private JHtmlButton iLastSelectedTab;
        /// <summary>
        /// Maps keys to buttons. Creating a tab with an existing key replaces the map entry, but
        /// the earlier button stays in the container.
        /// </summary>
        private Dictionary<string, JHtmlButton> iTabs;

        public TabWidget(TabHandlers aHandlers) {
            this.iHandlers = aHandlers;
            this.iContainer = iHandlers.Handler.CreateContainer().WithClass("left");
            iLastSelectedTab = null;
            iTabs = new Dictionary<string, JHtmlButton>();
        }

        public JHtmlButton CreateTab(string aKey, System.Action<string> aAction) {
            var des = iHandlers.HandlerOhJ.CreateHtmlButton(aKey).WithClass("common-link widget-tab header-widget-text");
            if (iLastSelectedTab == null) {
                iLastSelectedTab = des;
                iLastSelectedTab.AddClass("common-text-active");
            }
            des.Vclick += delegate {
                SetSelectedTab(aKey);
                aAction(aKey);
            };
            iContainer.Add(des);
            iTabs[aKey] = des;
            return des;
        }

        public void Show() {
            iContainer.Visible = true;
        }

        public void Hide() {
            iContainer.Visible = false;
        }

        /// <summary>
        /// ShowTab and HideTab look the key up directly, so an unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public void ShowTab(string aKey) {
            iTabs[aKey].Visible = true;
        }

        public void HideTab(string aKey) {
            iTabs[aKey].Visible = false;
        }

        /// <summary>
        /// Needs at least one tab created, since the previous active tab is read before the lookup.
        /// The lookup of aKey happens after that tab has already lost its class.
        /// </summary>
        public void SetSelectedTab(string aKey) {
            iLastSelectedTab.RemoveClass("common-text-active");
            iLastSelectedTab = iTabs[aKey];
            iTabs[aKey].AddClass("common-text-active");
        }

        public IContainerControl Container {
            get {
                return iContainer;
            }
        }

        public string Id {
            get {
                return iContainer.Id;
            }
        }

        public void Dispose() {
            iContainer.Dispose();
        }
    }
}
