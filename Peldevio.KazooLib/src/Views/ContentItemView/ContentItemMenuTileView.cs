/*
 * Builds one clickable menu tile: either a CSS-class icon or an optional image, above two lines of
 * text. The tile re-raises its container's Vclick as its own Clicked event. The constructor picks
 * one of two builders, and each one assigns iContainer. The rest of the class reads that
 * container, and Dispose releases it.
 */
using System;
using CyreTro.Org;
using CyreTro.Os.App;
using CyreTro.Av;

namespace Peldevio.KazooLib.Views.ContentItemView
{
    public class ContentItemMenuTileView : IControl, IDisposable
    {
        /// <summary>
        /// Set only by the builder the constructor chooses; Visible, Id, Container and Dispose all
        /// read it.
        /// </summary>
        private IContainerControl iContainer;
        public event EventHandler<EventArgs> Clicked;

        public ContentItemMenuTileView(TabHandlers aHandlers, string aCssClass, string aIcon, string aText, string aSubText, bool aIconIsClass, bool aHasImage, bool aSubdueSubText)
        {
            // When aIconIsClass is true, aHasImage is never read, so icon tiles carry no image.
            if (aIconIsClass)
            {
                CreateIconControls(aHandlers, aCssClass, aIcon, aText, aSubText, aSubdueSubText);
            }
            else
            {
                CreateImageControls(aHandlers, aCssClass, aIcon, aText, aSubText, aHasImage, aSubdueSubText);
            }
        }

        private void CreateIconControls(TabHandlers aHandlers, string aCssClass, string aIcon, string aText, string aSubText, bool aSubdueSubText)
        {
            iContainer = aHandlers.HandlerOhJ.CreateContainer().WithClass(string.Format("view-menu-tile common-background {0}", aCssClass));

            // aIcon is applied as a style class on an empty label rather than shown as text.
            iContainer.Add(aHandlers.Handler.CreateLabel(string.Empty).WithClass(aIcon).WithClass("view-tile-preview"));

            IContainerControl textContainer = aHandlers.Handler.CreateContainer().WithClass("view-menu-tile-text");
            textContainer.Add(aHandlers.Handler.CreateLabel(aText).WithClass("ellipsis"));
            // With aSubdueSubText false the class string is just "ellipsis ", so the sub-text
            // keeps normal styling.
            textContainer.Add(aHandlers.Handler.CreateLabel(aSubText).WithClass("ellipsis " + (aSubdueSubText ? "common-text-disabled" : string.Empty)));
            iContainer.Add(textContainer);

            (iContainer as JContainer).Vclick += delegate(object s, EventArgs e)
            {
                // The event field is read at click time, so handlers added after construction
                // still run; with no handlers the click is dropped.
                if (Clicked != null) {
                    Clicked(this, new EventArgs());
                }
            };
        }

        private void CreateImageControls(TabHandlers aHandlers, string aCssClass, string aIcon, string aText, string aSubText, bool aHasImage, bool aSubdueSubText)
        {
            // Unlike the icon tile, this adds the common-text and logo classes, with the caller's
            // class appended last.
            iContainer = aHandlers.HandlerOhJ.CreateContainer().WithClass(string.Format("view-menu-tile common-background common-text view-menu-tile-logo {0}", aCssClass));

            if (aHasImage)
            {
                JImage image = aHandlers.HandlerOhJ.CreateImage(aIcon).WithClass("view-tile-preview");
                image.Error += delegate(object s, EventArgs e)
                {
                    // The image is swapped to the default error image only when the failing Uri is
                    // not already that image. This stops a repeated Error loop if the fallback
                    // also fails. Empty Uris are neither logged nor replaced.
                    if (image.Uri != Config.kDefaultErrorImage && !string.IsNullOrEmpty(image.Uri))
                    {
                        CyreTro.Runner.Framework.UserLog.Instance.Write("Home tile failed artwork request: " + image.Uri);
                        image.Uri = Config.kDefaultErrorImage;
                    }
                };
                IContainerControl imageContainer = aHandlers.Handler.CreateContainer().WithClass("common-border");
                imageContainer.Add(image);
                iContainer.Add(imageContainer);
            }

            IContainerControl textContainer = aHandlers.Handler.CreateContainer().WithClass("view-menu-tile-text");
            textContainer.Add(aHandlers.Handler.CreateLabel(aText).WithClass("ellipsis"));
            textContainer.Add(aHandlers.Handler.CreateLabel(aSubText).WithClass(string.Format("ellipsis {0}", aSubdueSubText ? "common-text-disabled" : string.Empty)));
            iContainer.Add(textContainer);

            (iContainer as JContainer).Vclick += delegate(object s, EventArgs e)
            {
                if (Clicked != null)
                {
                    Clicked(this, new EventArgs());
                }
            };
        }

        public bool Visible
        {
            get { return iContainer.Visible; }
            set { iContainer.Visible = value; }
        }

        public string Id
        {
            get { return iContainer.Id; }
        }

        public IContainerControl Container
        {
            get { return iContainer; }
        }

        /// <summary>
        /// Disposes only the container that holds the child controls; Clicked subscribers are not
        /// cleared.
        /// </summary>
        public virtual void Dispose()
        {
            iContainer.Dispose();
        }
    }
}
