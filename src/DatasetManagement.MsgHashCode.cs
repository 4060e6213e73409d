/*
 * Gives the Msg union its per-case tag tests, factory methods, shared instances for cases without
 * fields, text formatting and structural hashing. Each case is a subclass told apart by the
 * integer in _tag. The Is... properties compare Tag with a fixed number, and the New... methods
 * wrap their arguments in the matching subclass. GetHashCode(IEqualityComparer) switches on the
 * same tag, casts to the subclass and folds that case's fields into one int. The parameterless
 * GetHashCode routes through it with the F# generic comparer, so both give the same result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using static Da.DelayCalculation;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class DatasetManagement {

    public partial class Msg : IEquatable<Msg>, IStructuralEquatable {
        /// <summary>
        /// Tag is the only discriminator that the Is... properties and the hash switch read, so the
        /// numbers tested below must match the values stored in _tag for each case.
        /// </summary>
        public int Tag {
            get {
                return _tag;
            }
        }

        /// <summary>
        /// Each Is... property is one integer comparison against Tag, with no type test or cast;
        /// code that needs a case's fields still casts after checking.
        /// </summary>
        public bool IsLoadDataset {
            get {
                return this.Tag == 20;
            }
        }

        /// <summary>
        /// Returns the base Msg type, so a consumer reaches the LoadDatasetSucceeded fields only
        /// after testing IsLoadDatasetSucceeded or Tag and casting, as GetHashCode does for tag 21.
        /// </summary>
        public static Msg NewLoadDatasetSucceeded(LoadedDataset item) {
            return new LoadDatasetSucceeded(item);
        }

        public bool IsLoadDatasetSucceeded {
            get {
                return this.Tag == 21;
            }
        }

        public static Msg NewLoadDatasetFailed(LoadFailureInfo item) {
            return new LoadDatasetFailed(item);
        }

        public bool IsLoadDatasetFailed {
            get {
                return this.Tag == 22;
            }
        }

        /// <summary>
        /// The four arguments become the fields that case 23 of GetHashCode hashes in reverse
        /// order: the dictionary first and the stored dataset last.
        /// </summary>
        public static Msg NewShowUnalignedActivitiesDialog(StoredDataset _storedDataset, string _datasetName, LoadedDataset _dataset, Dictionary<int, int[]> _unalignedActivities) {
            return new ShowUnalignedActivitiesDialog(_storedDataset, _datasetName, _dataset, _unalignedActivities);
        }

        public bool IsShowUnalignedActivitiesDialog {
            get {
                return this.Tag == 23;
            }
        }

        public static Msg NewSetShouldAlignActivities(bool _shouldAlign) {
            return new SetShouldAlignActivities(_shouldAlign);
        }

        public bool IsSetShouldAlignActivities {
            get {
                return this.Tag == 24;
            }
        }

        /// <summary>
        /// Reads the same stored instance every time instead of allocating a new one. Its tag, 25,
        /// has no branch in GetHashCode, so this message hashes to 25.
        /// </summary>
        public static Msg CancelUnalignedActivities {
            get {
                return _unique_CancelUnalignedActivities;
            }
        }

        public bool IsCancelUnalignedActivities {
            get {
                return this.Tag == 25;
            }
        }

        public static Msg SubmitUnalignedActivities {
            get {
                return _unique_SubmitUnalignedActivities;
            }
        }

        public bool IsSubmitUnalignedActivities {
            get {
                return this.Tag == 26;
            }
        }

        public static Msg NewShowRdaConversionDialog(StoredDataset _storedDataset, string _datasetName, LoadedDataset item3) {
            return new ShowRdaConversionDialog(_storedDataset, _datasetName, item3);
        }

        public bool IsShowRdaConversionDialog {
            get {
                return this.Tag == 27;
            }
        }

        /// <summary>
        /// Like the other shared instances, tag 28 reaches the final return of GetHashCode and
        /// hashes to 28.
        /// </summary>
        public static Msg CancelRdaConversion {
            get {
                return _unique_CancelRdaConversion;
            }
        }

        public bool IsCancelRdaConversion {
            get {
                return this.Tag == 28;
            }
        }

        public static Msg SubmitRdaConversion {
            get {
                return _unique_SubmitRdaConversion;
            }
        }

        public bool IsSubmitRdaConversion {
            get {
                return this.Tag == 29;
            }
        }

        public static Msg ShowExportXerCatalogDialog {
            get {
                return _unique_ShowExportXerCatalogDialog;
            }
        }

        public bool IsShowExportXerCatalogDialog {
            get {
                return this.Tag == 30;
            }
        }

        public static Msg CloseExportXerCatalogDialog {
            get {
                return _unique_CloseExportXerCatalogDialog;
            }
        }

        public bool IsCloseExportXerCatalogDialog {
            get {
                return this.Tag == 31;
            }
        }

        public static Msg ObfuscateDataset {
            get {
                return _unique_ObfuscateDataset;
            }
        }

        public bool IsObfuscateDataset {
            get {
                return this.Tag == 32;
            }
        }

        /// <summary>
        /// Case 33 of GetHashCode mixes the error count in before the output directory, and a null
        /// directory contributes 0.
        /// </summary>
        public static Msg NewObfuscateDatasetCompleted(string _outputDir, int _filesWithError) {
            return new ObfuscateDatasetCompleted(_outputDir, _filesWithError);
        }

        public bool IsObfuscateDatasetCompleted {
            get {
                return this.Tag == 33;
            }
        }

        /// <summary>
        /// Case 34 hashes _saveDatasetFiles first and item1 second, which is the reverse of the
        /// argument order here.
        /// </summary>
        public static Msg NewOperationCompleted(OpenProjectModel item1, bool _saveDatasetFiles) {
            return new OperationCompleted(item1, _saveDatasetFiles);
        }

        public bool IsOperationCompleted {
            get {
                return this.Tag == 34;
            }
        }

        /// <summary>
        /// The option may be None. Case 35 hashes it with the F# generic hash and the caller's
        /// comparer rather than through a method on the payload.
        /// </summary>
        public static Msg NewOperationCompletedOrCanceled(FSharpOption<OpenProjectModel> item) {
            return new OperationCompletedOrCanceled(item);
        }

        public bool IsOperationCompletedOrCanceled {
            get {
                return this.Tag == 35;
            }
        }

        /// <summary>
        /// Case 36 hashes the wrapped ExternalMsg through its own GetHashCode(comp), passing the
        /// comparer down.
        /// </summary>
        public static Msg NewExternal(ExternalMsg item) {
            return new External(item);
        }

        public bool IsExternal {
            get {
                return this.Tag == 36;
            }
        }

        /// <summary>
        /// Tag 37 has no branch in GetHashCode, so NoOp hashes to 37 through the final return.
        /// </summary>
        public static Msg NoOp {
            get {
                return _unique_NoOp;
            }
        }

        public bool IsNoOp {
            get {
                return this.Tag == 37;
            }
        }

        /// <summary>
        /// The debugger shows this method's result; its %+0.8A specifier differs from the %+A that
        /// ToString uses, so the debugger text and ToString output need not match.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(
                new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, string>("%+0.8A")
            ).Invoke(this);
        }

        /// <summary>
        /// Builds a printf format function from the %+A specifier and invokes it with this message
        /// as its only argument, so the text comes from F# structured formatting of the case and
        /// its fields.
        /// </summary>
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(
                new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, Msg>("%+A")
            ).Invoke(this);
        }

        /// <summary>
        /// Each field step computes offset + (fieldHash + ((hash &lt;&lt; 6) + (hash &gt;&gt; 2))),
        /// where hash starts as the case's tag number. Each step feeds the previous hash back into
        /// the shifts, so field order changes the result. Cases hash their fields from last to
        /// first.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            if (this == null) {
                return 0;
            } else {
                int hash = 0;
                // Only tags whose cases carry fields have a branch. Every other tag falls through
                // to the return of _tag at the end.
                switch (this.Tag) {
                    case 1: {
                        LoadDialogCompletedOrCanceled caseMsg = (LoadDialogCompletedOrCanceled)this;
                        hash = 1;
                        // Option and array payloads go through GenericHashWithComparerIntrinsic,
                        // so comp decides how their contents, including array elements, turn into
                        // a hash.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<OpenProjectModel>>(comp, caseMsg.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 5: {
                        BrowseForFilesCompleted caseMsg = (BrowseForFilesCompleted)this;
                        hash = 5;
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string[]>>(comp, caseMsg.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 6: {
                        BrowseForFolderCompleted caseMsg = (BrowseForFolderCompleted)this;
                        hash = 6;
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, caseMsg.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 7: {
                        DropFiles caseMsg = (DropFiles)this;
                        hash = 7;
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, caseMsg.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 8: {
                        RemoveNode caseMsg = (RemoveNode)this;
                        hash = 8;
                        // An int payload is added as it is. For RemoveNode with item 5: hash
                        // starts at 8; (8 << 6) + (8 >> 2) = 512 + 2 = 514; adding 5 gives 519;
                        // adding the offset gives -1640531008.
                        hash = -1640531527 + (caseMsg.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 9: {
                        SetNodeIsActive caseMsg = (SetNodeIsActive)this;
                        hash = 9;
                        // The bool enters first as 1 or 0, and item1 enters second. With item2
                        // true, 9 becomes 576 + 2 + 1 + offset = -1640530948. That value is
                        // shifted again for item1, where << 6 drops high bits and >> 2 keeps the
                        // sign of the negative value.
                        hash = -1640531527 + ((caseMsg.item2 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg.item1 + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 10: {
                        SetSnapshotIsActive caseMsg = (SetSnapshotIsActive)this;
                        hash = 10;
                        hash = -1640531527 + ((caseMsg.item2 ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg.item1 + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 11: {
                        SetAllSnapshotsAreActive caseMsg = (SetAllSnapshotsAreActive)this;
                        hash = 11;
                        hash = -1640531527 + ((caseMsg.item ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 13: {
                        OpenStoredDataset caseMsg = (OpenStoredDataset)this;
                        hash = 13;
                        hash = -1640531527 + (caseMsg._id + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 15: {
                        RemoveStoredDataset caseMsg = (RemoveStoredDataset)this;
                        hash = 15;
                        hash = -1640531527 + (caseMsg.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 16: {
                        RemoveStoredDatasetCompleted caseMsg = (RemoveStoredDatasetCompleted)this;
                        hash = 16;
                        hash = -1640531527 + (caseMsg.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 17: {
                        UpdateAnalysisSetName caseMsg = (UpdateAnalysisSetName)this;
                        hash = 17;
                        int offset = -1640531527;
                        string text = caseMsg.item;
                        int textHash;
                        // A null string contributes 0 instead of having GetHashCode called on it.
                        // A non-null string uses its own GetHashCode and does not go through comp.
                        if (text == null) {
                            textHash = 0;
                        } else {
                            textHash = text.GetHashCode();
                        }
                        hash = offset + (textHash + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 18: {
                        UpdateAnalysisSetEncodingIdx caseMsg = (UpdateAnalysisSetEncodingIdx)this;
                        hash = 18;
                        hash = -1640531527 + (caseMsg.item + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 21: {
                        LoadDatasetSucceeded caseMsg = (LoadDatasetSucceeded)this;
                        hash = 21;
                        // The payload hashes through its own GetHashCode(comp), so the caller's
                        // comparer also governs nested fields.
                        hash = -1640531527 + (caseMsg.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 22: {
                        LoadDatasetFailed caseMsg = (LoadDatasetFailed)this;
                        hash = 22;
                        hash = -1640531527 + (caseMsg.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 23: {
                        ShowUnalignedActivitiesDialog caseMsg = (ShowUnalignedActivitiesDialog)this;
                        hash = 23;
                        // Four fields are hashed from last to first: the dictionary through the
                        // generic hash with comp, then the loaded dataset, then the dataset name
                        // (null counts as 0), then the stored dataset. Swapping two fields' values
                        // of the same type would change the hash because each step re-shifts the
                        // running value.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Dictionary<int, int[]>>(comp, caseMsg._unalignedActivities) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg._dataset.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        int offset = -1640531527;
                        string text = caseMsg._datasetName;
                        int textHash;
                        if (text == null) {
                            textHash = 0;
                        } else {
                            textHash = text.GetHashCode();
                        }
                        hash = offset + (textHash + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg._storedDataset.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 24: {
                        SetShouldAlignActivities caseMsg = (SetShouldAlignActivities)this;
                        hash = 24;
                        hash = -1640531527 + ((caseMsg._shouldAlign ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 27: {
                        ShowRdaConversionDialog caseMsg = (ShowRdaConversionDialog)this;
                        hash = 27;
                        // This follows the scheme of case 23 without the dictionary: item3 first,
                        // then the name with null as 0, then the stored dataset.
                        hash = -1640531527 + (caseMsg.item3.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        int offset = -1640531527;
                        string text = caseMsg._datasetName;
                        int textHash;
                        if (text == null) {
                            textHash = 0;
                        } else {
                            textHash = text.GetHashCode();
                        }
                        hash = offset + (textHash + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg._storedDataset.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 33: {
                        ObfuscateDatasetCompleted caseMsg = (ObfuscateDatasetCompleted)this;
                        hash = 33;
                        // The error count is mixed in first with the running hash starting at 33.
                        // The output directory follows, with null counting as 0.
                        hash = -1640531527 + (caseMsg._filesWithError + ((hash << 6) + (hash >> 2)));
                        int offset = -1640531527;
                        string text = caseMsg._outputDir;
                        int textHash;
                        if (text == null) {
                            textHash = 0;
                        } else {
                            textHash = text.GetHashCode();
                        }
                        hash = offset + (textHash + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 34: {
                        OperationCompleted caseMsg = (OperationCompleted)this;
                        hash = 34;
                        // The save flag enters as 1 or 0 before the project model, which is hashed
                        // with its GetHashCode(comp).
                        hash = -1640531527 + ((caseMsg._saveDatasetFiles ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                        hash = -1640531527 + (caseMsg.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 35: {
                        OperationCompletedOrCanceled caseMsg = (OperationCompletedOrCanceled)this;
                        hash = 35;
                        // This is the same option hashing as case 1, with a starting value of 35
                        // instead of 1, so equal payloads in the two cases still give different
                        // hashes.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<OpenProjectModel>>(comp, caseMsg.item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    case 36: {
                        External caseMsg = (External)this;
                        hash = 36;
                        hash = -1640531527 + (caseMsg.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    // This is the same formula in one expression with the tag inlined: (38 << 6) +
                    // (38 >> 2) = 2432 + 9 = 2441, which is added to the payload hash and the
                    // offset. The payload's parameterless GetHashCode is used here, so comp is not
                    // passed down.
                    case 38:
                        return -1640531527 + (((WorkFailure)this).item.GetHashCode() + ((38 << 6) + (38 >> 2)));
                }
                // Tags without a branch hash to their own tag number, so two messages of the same
                // field-less case always get equal hashes.
                return this._tag;
            }
        }

        /// <summary>
        /// Passing GenericEqualityComparer makes plain GetHashCode agree with the comparer-based
        /// overload when that comparer is used. Being sealed, it cannot be replaced by the case
        /// subclasses.
        /// </summary>
        public sealed override int GetHashCode() { return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
    }
}
