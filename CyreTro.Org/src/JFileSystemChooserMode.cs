/*
 * Three chooser modes: open a folder, open a file, or save a folder.
 */
using CyreTro.Os.App;

namespace CyreTro.Org
{
    public enum JFileSystemChooserMode
    {
        OPENFOLDER,
        OPENFILE,
        SAVEFOLDER
    }
}
