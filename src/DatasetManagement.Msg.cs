/*
 * Models dataset-management messages as a tagged union in which each case carries an integer tag.
 * Cases without data are single shared instances held in static fields and exposed through
 * properties. Cases with data are built by the New… factory methods as subclasses. Each Is…
 * property tests the case by comparing Tag with that case's number, so code that reads a message
 * branches on these checks or on the tag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Windows;
using Dapper;
using HashDepot;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement
{
    public abstract partial class ExternalMsg
    {
        /// <summary>
        /// Message case that carries an exception.
        /// </summary>
        public sealed class ErrorOccurred : ExternalMsg
        {
            /// <summary>
            /// Exception held by this message. It is set only by the constructor and is read
            /// through Item.
            /// </summary>
            internal readonly Exception item;

            internal ErrorOccurred(Exception item)
            {
                this.item = item;
            }

            public Exception Item => item;
        }
    }

    [Serializable]
    public partial class Msg
    {
        /// <summary>
        /// Case number for this instance. Gaps in the numbers used by the static singletons, such
        /// as 1 and 5 to 11, belong to cases that carry data.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Cases with no payload are created once here and reused. For example, every read of
        /// LoadDialog returns this same object with tag 0.
        /// </summary>
        internal static readonly Msg _unique_LoadDialog = new Msg(0);
        internal static readonly Msg _unique_CancelDialog = new Msg(2);
        internal static readonly Msg _unique_BrowseForFiles = new Msg(3);
        internal static readonly Msg _unique_BrowseForFolder = new Msg(4);
        internal static readonly Msg _unique_OpenNewDataset = new Msg(12);
        internal static readonly Msg _unique_RequestQuickLoad = new Msg(14);
        internal static readonly Msg _unique_MakeCurrentEncodingDefault = new Msg(19);
        internal static readonly Msg _unique_LoadDataset = new Msg(20);
        internal static readonly Msg _unique_CancelUnalignedActivities = new Msg(25);
        internal static readonly Msg _unique_SubmitUnalignedActivities = new Msg(26);
        internal static readonly Msg _unique_CancelRdaConversion = new Msg(28);
        internal static readonly Msg _unique_SubmitRdaConversion = new Msg(29);
        internal static readonly Msg _unique_ShowExportXerCatalogDialog = new Msg(30);
        internal static readonly Msg _unique_CloseExportXerCatalogDialog = new Msg(31);
        internal static readonly Msg _unique_ObfuscateDataset = new Msg(32);
        /// <summary>
        /// NoOp uses tag 37, the highest number among the singletons shown.
        /// </summary>
        internal static readonly Msg _unique_NoOp = new Msg(37);

        /// <summary>
        /// Internal, so outside code obtains messages only through the static properties and New…
        /// factories.
        /// </summary>
        internal Msg(int _tag)
        {
            this._tag = _tag;
        }

        /// <summary>
        /// Returns the shared instance rather than allocating a new one, so IsLoadDialog on it sees
        /// tag 0 and returns true.
        /// </summary>
        public static Msg LoadDialog => _unique_LoadDialog;

        public bool IsLoadDialog => Tag == 0;

        /// <summary>
        /// A None option is still wrapped in a message, so one case can report both completion and
        /// cancellation.
        /// </summary>
        public static Msg NewLoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel> item) => new LoadDialogCompletedOrCanceled(item);

        public bool IsLoadDialogCompletedOrCanceled => Tag == 1;

        public static Msg CancelDialog => _unique_CancelDialog;

        public bool IsCancelDialog => Tag == 2;

        public static Msg BrowseForFiles => _unique_BrowseForFiles;

        public bool IsBrowseForFiles => Tag == 3;

        public static Msg BrowseForFolder => _unique_BrowseForFolder;

        public bool IsBrowseForFolder => Tag == 4;

        /// <summary>
        /// The option is None when no files were chosen and Some with the paths otherwise.
        /// </summary>
        public static Msg NewBrowseForFilesCompleted(FSharpOption<string[]> item) => new BrowseForFilesCompleted(item);

        public bool IsBrowseForFilesCompleted => Tag == 5;

        public static Msg NewBrowseForFolderCompleted(FSharpOption<string> item) => new BrowseForFolderCompleted(item);

        public bool IsBrowseForFolderCompleted => Tag == 6;

        public static Msg NewDropFiles(string[] item) => new DropFiles(item);

        public bool IsDropFiles => Tag == 7;

        public static Msg NewRemoveNode(int item) => new RemoveNode(item);

        public bool IsRemoveNode => Tag == 8;

        /// <summary>
        /// item1 is an integer that identifies the node and item2 is the new active flag. The
        /// snapshot variant below takes the same pair of arguments.
        /// </summary>
        public static Msg NewSetNodeIsActive(int item1, bool item2) => new SetNodeIsActive(item1, item2);

        public bool IsSetNodeIsActive => Tag == 9;

        public static Msg NewSetSnapshotIsActive(int item1, bool item2) => new SetSnapshotIsActive(item1, item2);

        public bool IsSetSnapshotIsActive => Tag == 10;

        public static Msg NewSetAllSnapshotsAreActive(bool item) => new SetAllSnapshotsAreActive(item);

        public bool IsSetAllSnapshotsAreActive => Tag == 11;

        public static Msg OpenNewDataset => _unique_OpenNewDataset;

        public bool IsOpenNewDataset => Tag == 12;

        /// <summary>
        /// Unlike the other factories, this one names its parameter _id. It still returns a message
        /// whose check is Tag == 13.
        /// </summary>
        public static Msg NewOpenStoredDataset(int _id) => new OpenStoredDataset(_id);

        public bool IsOpenStoredDataset => Tag == 13;

        public static Msg RequestQuickLoad => _unique_RequestQuickLoad;

        public bool IsRequestQuickLoad => Tag == 14;

        public static Msg NewRemoveStoredDataset(int item) => new RemoveStoredDataset(item);

        public bool IsRemoveStoredDataset => Tag == 15;

        public static Msg NewRemoveStoredDatasetCompleted(int item) => new RemoveStoredDatasetCompleted(item);

        public bool IsRemoveStoredDatasetCompleted => Tag == 16;

        public static Msg NewUpdateAnalysisSetName(string item) => new UpdateAnalysisSetName(item);

        public bool IsUpdateAnalysisSetName => Tag == 17;

        public static Msg NewUpdateAnalysisSetEncodingIdx(int item) => new UpdateAnalysisSetEncodingIdx(item);

        public bool IsUpdateAnalysisSetEncodingIdx => Tag == 18;

        public static Msg MakeCurrentEncodingDefault => _unique_MakeCurrentEncodingDefault;

        public bool IsMakeCurrentEncodingDefault => Tag == 19;

        /// <summary>
        /// Returns the shared instance created with tag 20.
        /// </summary>
        public static Msg LoadDataset => _unique_LoadDataset;
    }
}
