/*
 * Lets the user browse folders under a fixed root and confirm either a folder or, in open-file
 * mode, a single file. The open folder is held as a list of names relative to the root. Open
 * replaces that list, resets the file, syncs the breadcrumb, moves the folder watcher and rebuilds
 * the entries; both the breadcrumb and the folder entries call it. Changes on disk reach
 * ListEntries through the watcher, which queues the rebuild on the tab's watchable thread.
 * Clicking a file only records it, and Chosen fires from the confirm button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyreTro.Os.App;

namespace CyreTro.Org
{
    /// <summary>
    /// Folder and file picker built from other controls: a breadcrumb of the folder below the
    /// root, its entries (folders, and files matching SearchPattern when opening a file) and the
    /// confirm and cancel buttons. A folder entry opens it; the list follows changes on disk.
    /// </summary>
    public class JFileSystemChooser : JContainerControl
    {
        private readonly IXappFormsTabHandler iTab;
        private readonly JModuleTabHandler iJTab;
        private readonly JFileSystemChooserMode iMode;
        private readonly string iRoot;
        private readonly IFolderWatcherManager iFolderWatcherManager;
        private readonly JFileSystemChooserOptions iOptions;
        private readonly JBreadcrumb iBreadcrumb;
        private readonly JContainer iEntries;
        private readonly JLabel iSelection;
        private readonly List<IControl> iEntryControls;
        private List<string> iFolder;
        private string iFile;
        private IDisposable iFolderWatcher;

        internal JFileSystemChooser(IModuleControl aModuleControl, IXappFormsTabHandler aTab, JModuleTabHandler aJTab, JFileSystemChooserMode aMode, IEnumerable<string> aRoot, IFolderWatcherManager aFolderWatcherManager, JFileSystemChooserOptions aOptions)
            : base(ControlArgs.TrivialElement(aModuleControl, "div"))
        {
            iTab = aTab;
            iJTab = aJTab;
            iMode = aMode;
            // The root parts are joined once here. Folder names are appended to this string for
            // every listing and for Path.
            iRoot = System.IO.Path.Combine(aRoot.ToArray());
            iFolderWatcherManager = aFolderWatcherManager;
            iOptions = aOptions;
            iEntryControls = new List<IControl>();
            AddClass("ohjfilesystemchooser");

            iBreadcrumb = aJTab.CreateBreadcrumb(aOptions.BreadcrumbOptions);
            iBreadcrumb.PathChanged += (s, e) => Open(iBreadcrumb.GetPath());
            iEntries = aJTab.CreateContainer().WithClass("ohjfilesystemchooser-entries");
            iSelection = aJTab.CreateLabel(aOptions.NoFileSelectedText).WithClass("ohjfilesystemchooser-selection");
            iSelection.Visible = aMode == JFileSystemChooserMode.OPENFILE;
            JHtmlButton confirm = aJTab.CreateHtmlButton(aMode == JFileSystemChooserMode.SAVEFOLDER ? aOptions.SaveBtnText : aOptions.OpenBtnText);
            confirm.Vclick += (s, e) =>
            {
                // In open-file mode, confirm does nothing until a file has been clicked. The other
                // modes confirm the open folder at any time.
                if (Chosen != null && (iMode != JFileSystemChooserMode.OPENFILE || iFile != null))
                {
                    Chosen(this, EventArgs.Empty);
                }
            };
            JHtmlButton cancel = aJTab.CreateHtmlButton(aOptions.CancelBtnText);
            cancel.Vclick += (s, e) =>
            {
                if (Cancelled != null)
                {
                    Cancelled(this, EventArgs.Empty);
                }
            };
            Add(iBreadcrumb);
            Add(iEntries);
            Add(iSelection);
            Add(confirm);
            Add(cancel);
            // Splitting on both slash kinds and dropping empty parts turns "music\jazz/" into
            // [music, jazz]. An empty default path opens the root itself.
            Open(aOptions.DefaultPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        public event EventHandler<EventArgs> Chosen;
        public event EventHandler<EventArgs> Cancelled;

        /// <summary>
        /// The chosen file, or the open folder when choosing a folder.
        /// </summary>
        public string Path
        {
            // Example: root "srv/media", folder [music, jazz] and no file give
            // srv/media/music/jazz, joined with the platform separator.
            get { return iFile ?? System.IO.Path.Combine(new string[] { iRoot }.Concat(iFolder).ToArray()); }
        }

        private void Open(IEnumerable<string> aFolder)
        {
            iFolder = aFolder.ToList();
            // The file is cleared before the watcher is registered, so Path yields the folder and
            // not a file chosen earlier.
            iFile = null;
            iBreadcrumb.SetPath(iFolder);
            if (iFolderWatcher != null)
            {
                // Only one watcher is kept; the old folder's watcher is disposed before the new
                // one is registered.
                iFolderWatcher.Dispose();
            }
            iFolderWatcher = iFolderWatcherManager.RegisterFolderWatcher(Path, false, aChanged => iTab.WatchableThread.Schedule(ListEntries));
            ListEntries();
        }

        private void ListEntries()
        {
            // The container and the tracked controls are both emptied, and the old entries are
            // disposed, before the rebuild, so a refresh never duplicates entries.
            iEntries.Clear();
            foreach (IControl control in iEntryControls)
            {
                control.Dispose();
            }
            iEntryControls.Clear();
            string folder = System.IO.Path.Combine(new string[] { iRoot }.Concat(iFolder).ToArray());
            if (!Directory.Exists(folder))
            {
                // A missing folder leaves the list empty instead of throwing.
                return;
            }
            foreach (string directory in Directory.GetDirectories(folder).OrderBy(d => d))
            {
                string name = System.IO.Path.GetFileName(directory);
                // name is declared inside the loop, so each entry's action opens its own
                // subfolder.
                AddEntry(name, "icon-folder", () => Open(iFolder.Concat(new string[] { name })));
            }
            if (iMode == JFileSystemChooserMode.OPENFILE)
            {
                // An empty SearchPattern lists all files.
                string pattern = iOptions.SearchPattern.Length > 0 ? iOptions.SearchPattern : "*";
                foreach (string file in Directory.GetFiles(folder, pattern).OrderBy(f => f))
                {
                    AddEntry(System.IO.Path.GetFileName(file), "icon-file", () =>
                    {
                        // The full path is stored for Path, while the label shows only the file
                        // name.
                        iFile = file;
                        iSelection.Text = System.IO.Path.GetFileName(file);
                    });
                }
            }
        }

        private void AddEntry(string aName, string aIconClass, Action aAction)
        {
            JLabel entry = iJTab.CreateLabel(aName).WithClass("ohjfilesystemchooser-entry", aIconClass);
            entry.Vclick += (s, e) => aAction();
            iEntryControls.Add(entry);
            iEntries.Add(entry);
        }

        public override void Dispose()
        {
            if (iFolderWatcher != null)
            {
                // The watcher is stopped before the base dispose, so no further refresh is
                // registered from this chooser.
                iFolderWatcher.Dispose();
            }
            base.Dispose();
        }
    }
}
