/*
 * Shows a string either as a clickable link or as plain text. Both labels always hold the same
 * text, and only their visibility flips with the suppress flag. Clicking the link passes the most
 * recently set value to the callback given at construction.
 */
using System;

using CyreTro.Org;
using CyreTro.Os.App;

using Peldevio.KazooLib.Lib;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class ContentItemLinkView : IControl
    {
        readonly Action<string> iClick;
        bool iSuppressLink;
        string iValue;

        IContainerControl iContainer;

        JLink iLink;
        ILabelControl iLinkLabel;
        ILabelControl iLabel;

        public ContentItemLinkView(AppTab aAppTab, bool aSuppressLink, Action<string> aClick)
        {
            iClick = aClick;
            iSuppressLink = aSuppressLink;
            CreateControls(aAppTab.TabHandler);
        }

        public void Dispose()
        {
            iContainer.Dispose();
        }

        private void CreateControls(TabHandlers aHandlers)
        {
            iContainer = aHandlers.Handler.CreateContainer().WithClass("navitemlinkview", "ellipsis");

            // The href "#" is a placeholder; the click is handled through Vclick instead.
            iLink = aHandlers.HandlerOhJ.CreateLink("#")
            .WithClass("search-link", "common-link");
            iLinkLabel = aHandlers.Handler.CreateLabel(string.Empty);
            iLinkLabel.Visible = !iSuppressLink;
            iLink.Add(iLinkLabel);
            iLink.Vclick += OnVclick;
            iContainer.Add(iLink);

            iLabel = aHandlers.Handler.CreateLabel(string.Empty).WithClass("common-text");
            iLabel.Visible = iSuppressLink;
            iContainer.Add(iLabel);
        }

        /// <summary>
        /// The text is updated before the visibility is switched, so whichever label becomes
        /// visible already shows the new value.
        /// </summary>
        public void SetValue(string aValue, bool aSuppressLink)
        {
            iSuppressLink = aSuppressLink;
            SetValue(aValue);

            iLinkLabel.Visible = !iSuppressLink;
            iLabel.Visible = iSuppressLink;
        }

        public void SetValue(string aValue)
        {
            iValue = aValue;

            iLabel.Text = aValue;
            iLinkLabel.Text = aValue;
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        /// <summary>
        /// Passes the last value given to SetValue, which is null if SetValue was never called.
        /// </summary>
        void OnVclick(object aSender, EventArgs aE)
        {
            iClick(iValue);
        }
    }
}
