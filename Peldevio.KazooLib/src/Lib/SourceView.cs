/*
 * Base for a source view that owns one JContainer. Hide and Show toggle its visibility, Show also
 * calls the subclass's Refresh, and Dispose disposes the container.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Org;

namespace Peldevio.KazooLib.Lib {

    public abstract class SourceView : IControl, IDisposable {
        public JContainer iContainer;
        public string Id {
            get { return iContainer.Id; }
        }
        public IContainerControl Container {
            get { return iContainer; }
        }

        public virtual void Hide() {
            iContainer.Visible = false;
        }
        public virtual void Show() {
            iContainer.Visible = true;
            Refresh();
        }
        public virtual void Dispose() {
            iContainer.Dispose();
        }
        public abstract void Refresh();
    }
}
