using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Controls;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static Da.DelayCalculation;

namespace Da
{
    public static partial class DatasetManagement
    {
        /// <summary>
        /// The state of the analysis-set dialog: the set being edited (its name, files, flags and
        /// place in the stored list), the stored sets, and what the dialog shows.
        /// </summary>
        public sealed record OpenProjectModel(
            bool condShowDebugButton,
            bool condShowClipboardButton,
            bool condShowObfuscateButton,
            // The set's name; a new set is named after the first file or folder added.
            string name,
            // The folders and .xer files of the set, in the order they were added.
            IOpenedDatasetNode[] nodes,
            bool alignActivities,
            // The set's index in storedDatasets; None while the set has not been saved.
            FSharpOption<int> openedDatasetIdx,
            // Index into Types.encodings that the set's .xer files are read with.
            int encodingIdx,
            // True when snapshots were added since the set was opened.
            bool condUpdatedSnapshots,
            bool condWorking,
            // Ids of the snapshots added since the set was opened.
            HashSet<int> updatedSnapshots,
            // The status text shown while work runs.
            FSharpOption<string> statusText,
            string clipboardText,
            CancellationTokenSource fileDialogCts,
            // The stored sets, most recently saved first.
            StoredDataset[] storedDatasets,
            bool editing,
            bool showManualRemTaskDialog,
            // The loaded set waiting in the unaligned-activities or RDA dialog.
            FSharpValueOption<Tuple<StoredDataset, string, LoadedDataset>> condNavigationModel,
            FSharpValueOption<SuperListBoxItem[]> condItemsSource,
            FSharpValueOption<SuperListBoxItem[]> condRdaItemsSource,
            FSharpValueOption<IModalDialog> condModal,
            // The rows of the stored-set list, keyed by StoredDataset.key.
            SuperListBox datasetsList,
            StoredDatasetsSource datasetsSource,
            bool showXerCatalogDialog) : IStructuralEquatable
        {
            public bool Equals(object other, IEqualityComparer comp) => Equals(other as OpenProjectModel);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>A window opened over the dialog; it may refuse to close.</summary>
        public interface IModalDialog
        {
            bool TryClose();
        }

        /// <summary>
        /// A stored analysis set: its id, its key in the stored-set list, its folder, its name, its
        /// encoding index, when it was created and when it was last saved.
        /// </summary>
        public sealed record StoredDataset(Guid id, int key, string folder, string name, int encodingIdx, DateTime created, DateTime modified) : IStructuralEquatable
        {
            public bool Equals(object other, IEqualityComparer comp) => Equals(other as StoredDataset);

            public int GetHashCode(IEqualityComparer comp) => GetHashCode();
        }

        /// <summary>What a node of the set holds, as the dialog summarises it.</summary>
        public sealed record NodeStats(int fileCount, int snapshotCount, int activeSnapshotCount, FSharpSet<int> missingNodes, FSharpSet<int> missingSnapshots, string title);

        /// <summary>The stored sets that the dialog's list view (storedDatasetsView) shows.</summary>
        public sealed class StoredDatasetsSource
        {
            public ObservableCollection<StoredDataset> Items { get; } = new ObservableCollection<StoredDataset>();

            /// <summary>
            /// The window's thread, where the list view was made and which alone may change Items
            /// (a WPF collection view refuses changes from other threads); None: changed in place.
            /// </summary>
            public SynchronizationContext Context { get; set; }

            /// <summary>Replaces Items on the window's thread, waiting until it is done.</summary>
            public void UpdateStoredDatasets(StoredDataset[] storedDatasets)
            {
                if (Context == null)
                    replace(storedDatasets);
                else
                    Context.Send(_ => replace(storedDatasets), null);
            }

            void replace(StoredDataset[] storedDatasets)
            {
                Items.Clear();
                foreach (var storedDataset in storedDatasets)
                    Items.Add(storedDataset);
            }
        }

        public abstract partial class ExternalMsg : IEquatable<ExternalMsg>, IStructuralEquatable
        {
            // CloseDialog 0, DatasetLoaded 1, ErrorOccurred 2.
            public int Tag => this is DatasetLoaded ? 1 : this is ErrorOccurred ? 2 : 0;

            public static ExternalMsg CloseDialog { get; } = new CloseDialogCase();

            public static ExternalMsg NewDatasetLoaded(StoredDataset storedDataset, string name, LoadedDataset dataset) =>
                new DatasetLoaded(storedDataset, name, dataset);

            public static ExternalMsg NewErrorOccurred(Exception item) => new ErrorOccurred(item);

            public bool IsCloseDialog => Tag == 0;

            public bool IsDatasetLoaded => Tag == 1;

            sealed class CloseDialogCase : ExternalMsg
            {
            }

            // The loaded set handed to the application, with its stored entry and name.
            public sealed class DatasetLoaded : ExternalMsg
            {
                public StoredDataset Item1 { get; }
                public string Item2 { get; }
                public LoadedDataset Item3 { get; }

                internal DatasetLoaded(StoredDataset item1, string item2, LoadedDataset item3)
                {
                    Item1 = item1;
                    Item2 = item2;
                    Item3 = item3;
                }
            }

            object[] fields() =>
                this is DatasetLoaded loaded ? new object[] { loaded.Item1, loaded.Item2, loaded.Item3 }
                : this is ErrorOccurred error ? new object[] { error.Item }
                : new object[0];

            public bool Equals(ExternalMsg other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object other, IEqualityComparer comp) =>
                other is ExternalMsg that && Tag == that.Tag && ((IStructuralEquatable)fields()).Equals(that.fields(), comp);

            public override bool Equals(object other) => Equals(other as ExternalMsg);

            public int GetHashCode(IEqualityComparer comp) => Tag + ((IStructuralEquatable)fields()).GetHashCode(comp);

            public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public partial class Msg
        {
            // Work started by a handler failed; the dialog stays open.
            public static Msg NewWorkFailure(Exception item) => new WorkFailure(item);

            public sealed class WorkFailure : Msg
            {
                internal readonly Exception item;

                internal WorkFailure(Exception item) : base(38)
                {
                    this.item = item;
                }

                public Exception Item => item;
            }
        }

        /// <summary>Loads of stored sets: a newer open supersedes an older one.</summary>
        internal static readonly Da.Cs.TaskDebouncer<OpenProjectModel> loadDatasetsDebouncer = new Da.Cs.TaskDebouncer<OpenProjectModel>();
        internal static readonly Da.Cs.TaskDebouncer<OpenProjectModel> openStoredDatasetDebouncer = new Da.Cs.TaskDebouncer<OpenProjectModel>();
        /// <summary>Saves of a stored set's name and encoding, per set id.</summary>
        internal static readonly Da.Cs.TaskDebouncerByKey<Unit, Guid> saveStoredDatasetDebouncer = new Da.Cs.TaskDebouncerByKey<Unit, Guid>();
        /// <summary>Saves of a stored set's files index, per set id.</summary>
        internal static readonly Da.Cs.TaskDebouncerByKey<Unit, Guid> saveDatasetDebouncer = new Da.Cs.TaskDebouncerByKey<Unit, Guid>();

        /// <summary>The source of the stored-set list view.</summary>
        internal static readonly StoredDatasetsSource storedDatasetsSource = new StoredDatasetsSource();

        /// <summary>The encoding index a new set starts with; MakeCurrentEncodingDefault changes it.</summary>
        internal static int defaultEncodingIdx = Array.FindIndex(Types.encodings, IsWindows1252.Instance.Invoke);

        /// <summary>Keys of the nodes and snapshots of opened sets.</summary>
        static int nodeCounter = 0;

        internal static int nextNodeId() => Interlocked.Increment(ref nodeCounter);

        /// <summary>The view of the stored sets, grouped in Startup; made on the window's thread by startOnWindowThread (WPF).</summary>
        internal static System.Windows.Data.ListCollectionView storedDatasetsView => DatasetsView.view;

        /// <summary>
        /// Called once at start on the window's thread: makes the stored-set view there (reading
        /// Startup's datasetsView runs its static constructor, which makes storedDatasetsView and groups it) and
        /// hands every later change of the view's source to that thread through context.
        /// </summary>
        public static void startOnWindowThread(SynchronizationContext context)
        {
            storedDatasetsSource.Context = context;
            _ = Startup.DatasetManagement.datasetsView;
        }

        static class DatasetsView
        {
            internal static readonly System.Windows.Data.ListCollectionView view = new System.Windows.Data.ListCollectionView(storedDatasetsSource.Items);
        }

        /// <summary>The separator between the parts of a node's display path.</summary>
        internal const char displayPathSeparator = '/';

        /// <summary>Picks the default encoding: Windows-1252, the code page P6 writes .xer files in.</summary>
        internal sealed class IsWindows1252 : FSharpFunc<Types.FileEncoding, bool>
        {
            internal static readonly IsWindows1252 Instance = new IsWindows1252();

            public override bool Invoke(Types.FileEncoding encoding) => encoding.encoding.CodePage == 1252;
        }

        internal static T[] insertAt<T>(int index, T item, T[] items)
        {
            var result = new T[items.Length + 1];
            Array.Copy(items, result, index);
            result[index] = item;
            Array.Copy(items, index, result, index + 1, items.Length - index);
            return result;
        }

        internal static T[] removeAt<T>(int index, T[] items)
        {
            var result = new T[items.Length - 1];
            Array.Copy(items, result, index);
            Array.Copy(items, index + 1, result, index, items.Length - index - 1);
            return result;
        }
    }
}
