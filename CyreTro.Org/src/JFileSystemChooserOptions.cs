/*
 * Holds the labels, search pattern, default path and breadcrumb settings for a file-system
 * chooser. The constructor gives each property a default: several button texts carry HTML icon
 * markup, and BreadcrumbOptions starts as a new JBreadcrumbOptions instance, so it is not null
 * unless a caller sets it.
 */
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public class JFileSystemChooserOptions
    {
        public JFileSystemChooserOptions()
        {
            this.DefaultPath = string.Empty;
            this.BrowseBtnText = "Browse...";
            this.SelectFileText = "File name:";
            this.SelectDriveText = "Select a drive...";
            this.SaveBtnText = "<i class='icon-ok'></i> Save";
            this.OpenBtnText = "<i class='icon-ok'></i> Open";
            this.CancelBtnText = "<i class='icon-remove'></i> Cancel";
            this.SearchPattern = string.Empty;
            this.NoFileSelectedText = "No File Selected";
            this.BreadcrumbOptions = new JBreadcrumbOptions();
        }

        public string BrowseBtnText { get; set; }
        public string SelectFileText { get; set; }
        public string SaveBtnText { get; set; }
        public string OpenBtnText { get; set; }
        public string CancelBtnText { get; set; }
        public string SearchPattern { get; set; }
        public string NoFileSelectedText { get; set; }
        public string DefaultPath { get; set; }
        public string SelectDriveText { get; set; }
        public JBreadcrumbOptions BreadcrumbOptions { get; set; }
    }
}
