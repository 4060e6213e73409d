/*
 * Holds the static state used by dataset management: shared collection views, the default encoding
 * index, the key counter, the not-found message pairs, path separators and the debouncers. Field
 * initializers run in textual order before the static constructor body. The constructor adds
 * region grouping to the stored-datasets view, finds the Windows-1252 encoding index, builds the
 * message tuples and derives the separator text and characters.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Da.Startup
{
    internal static class DatasetManagement
    {
        /// <summary>
        /// Shares the same view instance as Da.DatasetManagement.storedDatasetsView, so the grouping added in the
        /// static constructor also applies to datasetsView.
        /// </summary>
        internal static readonly System.Windows.Data.ListCollectionView datasetsView = Da.DatasetManagement.storedDatasetsView;
        internal static readonly System.Windows.Data.ListCollectionView encodingsView = new System.Windows.Data.ListCollectionView((System.Collections.IList)Da.Types.encodings);
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly int defaultEncodingIndex;
        /// <summary>
        /// Stats for an analysis set that has not been saved yet: zero counts, empty sets and the
        /// "[New Analysis Set]" label.
        /// </summary>
        internal static readonly Da.DatasetManagement.NodeStats newAnalysisSetStats = new Da.DatasetManagement.NodeStats(0, 0, 0, Microsoft.FSharp.Collections.SetModule.Empty<int>(), Microsoft.FSharp.Collections.SetModule.Empty<int>(), "[New Analysis Set]");
        /// <summary>
        /// Raised with Interlocked.Increment when a new dataset is created, so the first new
        /// dataset of a run gets key 1.
        /// </summary>
        internal static int datasetCounter = 0;
        /// <summary>
        /// Each pair holds a short title and a longer message.
        /// </summary>
        internal static readonly Tuple<string, string> snapshotNotFound;
        internal static readonly Tuple<string, string> fileNotFound;
        internal static readonly Tuple<string, string> folderNotFound;
        internal static readonly string separatorText;
        internal static readonly char directorySeparatorChar = Path.DirectorySeparatorChar;
        /// <summary>
        /// Not readonly, but separatorText is taken from it once in the static constructor, so a
        /// later change here does not update separatorText.
        /// </summary>
        internal static char separatorChar = Da.DatasetManagement.displayPathSeparator;
        /// <summary>
        /// Holds the primary and the alternate directory separators; on Windows these are '\\' and
        /// '/', and on Unix both are '/'.
        /// </summary>
        internal static readonly char[] directorySeparatorChars;
        /// <summary>
        /// The two model debouncers are kept separate so that loading and opening a stored set
        /// debounce independently of each other.
        /// </summary>
        internal static readonly Da.Cs.TaskDebouncer<Da.DatasetManagement.OpenProjectModel> loadDatasetsDebouncer = Da.DatasetManagement.loadDatasetsDebouncer;
        internal static readonly Da.Cs.TaskDebouncer<Da.DatasetManagement.OpenProjectModel> openStoredDatasetDebouncer = Da.DatasetManagement.openStoredDatasetDebouncer;
        internal static readonly Da.Cs.TaskDebouncerByKey<Microsoft.FSharp.Core.Unit, Guid> saveStoredDatasetDebouncer = Da.DatasetManagement.saveStoredDatasetDebouncer;
        internal static readonly Da.Cs.TaskDebouncerByKey<Microsoft.FSharp.Core.Unit, Guid> saveDatasetDebouncer = Da.DatasetManagement.saveDatasetDebouncer;
        internal static int pendingCounter = 0;

        /// <summary>
        /// By the time this body runs, separatorChar and directorySeparatorChar already hold their
        /// initializer values, which separatorText and directorySeparatorChars depend on.
        /// </summary>
        static DatasetManagement()
        {
            Da.DatasetManagement.storedDatasetsView.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("region"));
            defaultEncodingIndex = Microsoft.FSharp.Collections.ArrayModule.FindIndex<Da.Types.FileEncoding>(Da.DatasetManagement.IsWindows1252.Instance, Da.Types.encodings);
            snapshotNotFound = new System.Tuple<string, string>("Snapshot not found", "This snapshot has been removed since the file was first imported. If this is acceptable, remove it by clicking the [remove snapshot] link.");
            fileNotFound = new System.Tuple<string, string>("File not found (or inaccessible)", "This file has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");
            folderNotFound = new System.Tuple<string, string>("Folder not found (or inaccessible)", "This folder has been removed since it was first imported. If this is acceptable, remove it by clicking the [remove] link.");
            separatorText = separatorChar.ToString();
            directorySeparatorChars = new char[] { DatasetManagement.directorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
        }
    }
}
