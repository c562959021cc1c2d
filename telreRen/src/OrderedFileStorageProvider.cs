using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
// Json
using Newtonsoft.Json.Converters;
// ohlog
using CyreTro.Os.App;

namespace telreRen
{
    /// <summary>
    /// Generic implementation of an IStorageProvider which stores each item as a file within a directory
    /// </summary>
    /// <remarks>Each item is expected to have an <see cref="IOrderedStorageItem.Id"/> and an 
    /// <see cref="IOrderedStorageItem.Position"/>. The <see cref="IOrderedStorageItem.Id"/> is used to 
    /// determine the name of the file irrespective of file extension and must be unique. 
    /// The <see cref="IOrderedStorageItem.Position"/> is used to determine the order of the <see cref="IOrderedStorageItem"/>
    /// within the <see cref="Load(CancellationToken)"/> enumeration.</remarks>
    /// <typeparam name="T">A type of <see cref="IOrderedStorageItem"/></typeparam>
    public class OrderedFileStorageProvider<T> : IOrderedStorageProvider<T> where T : IOrderedStorageItem
    {

        private readonly string iFileExtension;
        private readonly ohLog.ILog iLog;
        private readonly ISerializer<T, string> iSerializer;
        private readonly IDisposable iFolderWatcher;
        private readonly string iDirectory;
        private readonly Func<T, T> iCreateNew;

        /// <summary>
        /// The directory is created if absent; aFolderWatcherManager may be null, in which case
        /// Changed is never raised.
        /// </summary>
        public OrderedFileStorageProvider(
            string aDirectory,
            ohLog.ILog aLog,
            IFolderWatcherManager aFolderWatcherManager,
            ISerializer<T, string> aSerializer,
            string aFileExtension,
            Func<T, T> aCreateNew)
        {
            iDirectory = aDirectory;
            iLog = aLog;
            iSerializer = aSerializer;
            iFileExtension = aFileExtension;
            iCreateNew = aCreateNew;

            if (!Directory.Exists(iDirectory))
            {
                // add playlists directory in local playlists folder if it doesn't exist
                Directory.CreateDirectory(iDirectory);
            }

            // manage file manages, can be null if we're operating outside an app
            if (aFolderWatcherManager != null)
            {
                iFolderWatcher = aFolderWatcherManager.RegisterFolderWatcher(
                    aDirectory, true, aDir => { var handler = Changed; if (handler != null) handler(this, EventArgs.Empty); });
            }
        }

        /// <summary>
        /// Fired when an <see cref="IOrderedStorageItem"/> changes
        /// </summary>
        public event EventHandler<EventArgs> Changed;

        /// <summary>
        /// Returns items ordered by Position; files that fail to read or parse are logged and
        /// skipped, and a cancelled token returns whatever was read so far.
        /// </summary>
        public IEnumerable<T> Load(CancellationToken aCancellationToken)
        {
            try
            {
                IList<T> list = new List<T>();
                if (!aCancellationToken.IsCancellationRequested)
                {
                    // list all files and add them to the collection
                    var directory = new DirectoryInfo(iDirectory);
                    // Matches by extension only, so any file ending in iFileExtension is treated
                    // as an item.
                    var files = directory.GetFiles(String.Format("*{0}", iFileExtension));

                    // build a lookup of id->filenames to give nice error messages
                    IDictionary<string, string> idToFileName = new Dictionary<string, string>();

                    foreach (var file in files)
                    {
                        // cancel if needs be
                        if (aCancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        try
                        {
                            string fileName = file.FullName;
                            var playlist = iSerializer.Deserialize(File.ReadAllText(fileName));
                            // Two files can hold the same Id; the file whose name does not match
                            // the Id is given a new Id, written under its new name, and its old
                            // file deleted.
                            if (list.Any(p => p.Id == playlist.Id))
                            {

                                var existingPlaylist = list.Single(p => p.Id == playlist.Id);
                                string existingFileName = idToFileName[existingPlaylist.Id];

                                string expectedFileName = MakePath(playlist);

                                // Here the file being read is the one named after the Id, so the
                                // earlier entry came from a differently named file and is the one
                                // re-identified.
                                if (fileName == expectedFileName)
                                {
                                    // the discovered file name is the same as the one on disk so we need to pick a new unique id
                                    // and store it with this file name instead
                                    var fixedPlaylist = FixFilename(existingPlaylist, existingFileName);

                                    // The earlier item is swapped for its copy with the new Id;
                                    // the current item is then added below under its original Id.
                                    list.Remove(existingPlaylist);
                                    list.Add(fixedPlaylist);
                                }
                                else
                                {
                                    // the file has been created by a tool such as syncthing and has a new file name, no need to 
                                    // repause this, we just go with the new one
                                    playlist = FixFilename(playlist, fileName);
                                    fileName = MakePath(playlist);
                                }

                                // idToFileName now points this Id at the current file, so a third
                                // duplicate of the same Id resolves against this one.
                                list.Add(playlist);
                            }
                            else
                            {
                                // not present in the list yet, add it ot the collection
                                list.Add(playlist);
                            }

                            // add the playlist and the name indexed by its id
                            idToFileName[playlist.Id] = fileName;
                        }
                        catch (Exception e)
                        {
                            iLog.Write(String.Format("OrderedFileStorage: Error Loading item from {0}, {1}", file.FullName, e));
                            // discard file on error
                        }
                    }
                }

                // present the list in order
                return list.OrderBy(p => p.Position);
            }
            catch (Exception e)
            {
                iLog.Write(String.Format("OrderedFileStorage: Error Loading item from {0}, {1}", iDirectory, e));
                throw;
            }
        }

        /// <summary>
        /// iCreateNew must return a copy with a different Id; the copy is written before the old
        /// file is deleted, so a failed write leaves the original in place.
        /// </summary>
        private T FixFilename(T aItem, string aExistingFile)
        {
            var playlist = iCreateNew(aItem);
            Do.Assert(playlist.Id != aItem.Id);
            Create(playlist);
            File.Delete(aExistingFile);
            return playlist;
        }

        /// <summary>
        /// Create fails if the file already exists and Update and Delete fail if it doesn't, so
        /// callers must choose the operation that matches the disk.
        /// </summary>
        public void Create(T aItem)
        {
            Validate(aItem);

            var path = MakePath(aItem);

            if (File.Exists(path))
            {
                throw new ItemAlreadyExistsException<T>(aItem);
            }

            File.WriteAllText(path, iSerializer.Serialize(aItem));
        }

        public void Update(T aItem)
        {
            Validate(aItem);

            var path = MakePath(aItem);

            if (!File.Exists(path))
            {
                throw new ItemNotFoundException<T>(aItem);
            }

            File.WriteAllText(path, iSerializer.Serialize(aItem));
        }

        public void Delete(T aItem)
        {
            Validate(aItem);

            var path = MakePath(aItem);

            if (!File.Exists(path))
            {
                throw new ItemNotFoundException<T>(aItem);
            }

            File.Delete(path);
        }

        private void Validate(T aItem)
        {
            if (aItem == null)
            {
                throw new ItemNullException<T>();
            }

            if (String.IsNullOrEmpty(aItem.Id))
            {
                throw new InvalidItemException<T>(aItem);
            }
        }

        /// <summary>
        /// The file name is the Id plus the extension, made absolute so it can be compared with
        /// FileInfo.FullName in Load.
        /// </summary>
        private string MakePath(T aItem)
        {
            return new FileInfo(Path.Combine(iDirectory, String.Format("{0}{1}", aItem.Id, iFileExtension))).FullName;
        }

        public void Dispose()
        {
            if (iFolderWatcher != null)
            {
                iFolderWatcher.Dispose();
            }
        }
    }
}
