/*
 * Gives the Msg union its equality: two messages are equal only when they carry the same case tag
 * and their payloads then match case by case. Equals(object, IEqualityComparer) serves
 * IStructuralEquatable and passes the comparer down into nested payload comparisons. Equals(Msg)
 * serves IEquatable and uses F# generic equality without a comparer, and Equals(object) routes
 * through it. Both methods keep the same tag-first check and the same table of cases. The case
 * subclasses below each store one readonly payload and pass a fixed tag to the base constructor,
 * and that tag is the number the switches match on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Core;
namespace Da;

public static partial class DatasetManagement
{
  public partial class Msg : IEquatable<Msg>, System.Collections.IStructuralEquatable
  {
    /// <summary>
    /// Structural equality for the IStructuralEquatable path. Every nested comparison that accepts
    /// a comparer receives comp, so a caller-supplied comparer reaches into option, array and
    /// record payloads. Tags are compared first, and only then are payload fields read. A different
    /// tag, or an obj that is not a Msg, gives false.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp)
    {
      if (this != null)
      {
        // The as-cast turns a null or non-Msg argument into null, so both of those fall through to
        // the final false rather than throwing.
        Msg obj2 = obj as Msg;
        if (obj2 != null)
        {
          // The raw _tag fields are compared before any cast. This is what makes the per-case
          // casts below valid: once the tags match, both objects are the same case subclass.
          int objTag = _tag;
          int tag = obj2._tag;
          if (objTag == tag)
          {
            // Each case compares only that subclass's fields, and nested && logic is written out
            // as if/else ladders. Cases with two or more fields stop at the first field that
            // differs.
            switch (Tag)
            {
              case (1):
              {
                var tobj = (Msg.LoadDialogCompletedOrCanceled)(object)this;
                var t2 = (Msg.LoadDialogCompletedOrCanceled)(object)obj2;
                // The option payload goes through F# generic equality with the comparer. None
                // equals None, and Some values are compared by their contents through comp.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<OpenProjectModel>>(comp, (tobj).item, (t2).item);
              }

              case (5):
              {
                var tobj = (Msg.BrowseForFilesCompleted)(object)this;
                var t2 = (Msg.BrowseForFilesCompleted)(object)obj2;
                // F# generic equality compares arrays element by element, so two distinct arrays
                // holding the same paths in the same order are equal. The same paths in a
                // different order are not.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string[]>>(comp, (tobj).item, (t2).item);
              }

              case (6):
              {
                var tobj = (Msg.BrowseForFolderCompleted)(object)this;
                var t2 = (Msg.BrowseForFolderCompleted)(object)obj2;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, (tobj).item, (t2).item);
              }

              case (7):
              {
                var tobj = (Msg.DropFiles)(object)this;
                var t2 = (Msg.DropFiles)(object)obj2;
                // The dropped-file array is compared element-wise rather than by reference. For
                // example, {"a","b"} equals a fresh {"a","b"} but not {"b","a"}.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comp, (tobj).item, (t2).item);
              }

              case (8):
              {
                var tobj = (Msg.RemoveNode)(object)this;
                var t2 = (Msg.RemoveNode)(object)obj2;
                // The payload is a plain int, so == is enough here and comp is not consulted.
                return ((tobj).item == (t2).item);
              }

              case (9):
              {
                var tobj = (Msg.SetNodeIsActive)(object)this;
                var t2 = (Msg.SetNodeIsActive)(object)obj2;
                // Both fields must match. The second field is checked only when the first is
                // equal.
                if ((tobj).item1 == (t2).item1)
                {
                  return (tobj).item2 == (t2).item2;
                }
                else
                {
                  return false;
                }
              }

              case (10):
              {
                var tobj = (Msg.SetSnapshotIsActive)(object)this;
                var t2 = (Msg.SetSnapshotIsActive)(object)obj2;
                if ((tobj).item1 == (t2).item1)
                {
                  return (tobj).item2 == (t2).item2;
                }
                else
                {
                  return false;
                }
              }

              case (11):
              {
                var tobj = (Msg.SetAllSnapshotsAreActive)(object)this;
                var t2 = (Msg.SetAllSnapshotsAreActive)(object)obj2;
                return ((tobj).item == (t2).item);
              }

              case (13):
              {
                var tobj = (Msg.OpenStoredDataset)(object)this;
                var t2 = (Msg.OpenStoredDataset)(object)obj2;
                // Only the _id field takes part in this case's equality.
                return ((tobj)._id == (t2)._id);
              }

              case (15):
              {
                var tobj = (Msg.RemoveStoredDataset)(object)this;
                var t2 = (Msg.RemoveStoredDataset)(object)obj2;
                return ((tobj).item == (t2).item);
              }

              case (16):
              {
                var tobj = (Msg.RemoveStoredDatasetCompleted)(object)this;
                var t2 = (Msg.RemoveStoredDatasetCompleted)(object)obj2;
                return ((tobj).item == (t2).item);
              }

              case (17):
              {
                var tobj = (Msg.UpdateAnalysisSetName)(object)this;
                var t2 = (Msg.UpdateAnalysisSetName)(object)obj2;
                // Static string.Equals is ordinal and null-tolerant. Two null names compare equal,
                // and a null name never equals a non-null one.
                return (string.Equals((tobj).item, (t2).item));
              }

              case (18):
              {
                var tobj = (Msg.UpdateAnalysisSetEncodingIdx)(object)this;
                var t2 = (Msg.UpdateAnalysisSetEncodingIdx)(object)obj2;
                return ((tobj).item == (t2).item);
              }

              case (21):
              {
                var tobj = (Msg.LoadDatasetSucceeded)(object)this;
                var t2 = (Msg.LoadDatasetSucceeded)(object)obj2;
                // Record payloads are compared by their own structural Equals with comp, so the
                // comparer keeps propagating into their fields.
                DelayCalculation.LoadedDataset _ = (tobj).item;
                DelayCalculation.LoadedDataset loadedDataset = (t2).item;
                return (_).Equals(loadedDataset, comp);
              }

              case (22):
              {
                var tobj = (Msg.LoadDatasetFailed)(object)this;
                var t2 = (Msg.LoadDatasetFailed)(object)obj2;
                DelayCalculation.LoadFailureInfo _ = (tobj).item;
                DelayCalculation.LoadFailureInfo loadFailureInfo = (t2).item;
                return (_).Equals(loadFailureInfo, comp);
              }

              case (23):
              {
                var tobj = (Msg.ShowUnalignedActivitiesDialog)(object)this;
                var t2 = (Msg.ShowUnalignedActivitiesDialog)(object)obj2;
                StoredDataset storedDataset = (tobj)._storedDataset;
                StoredDataset storedDataset2 = (t2)._storedDataset;
                // Checks run in this order: stored dataset, then name, then loaded dataset, then
                // the unaligned-activities map. The first mismatch returns false without looking
                // at the rest.
                if ((storedDataset).Equals(storedDataset2, comp))
                {
                  if ((string.Equals((tobj)._datasetName, (t2)._datasetName)))
                  {
                    DelayCalculation.LoadedDataset _ = (tobj)._dataset;
                    DelayCalculation.LoadedDataset loadedDataset = (t2)._dataset;
                    if ((_).Equals(loadedDataset, comp))
                    {
                      // Dictionary does not override Equals, so F# generic equality on it comes
                      // down to the dictionary's own Equals rather than an entry-by-entry
                      // comparison.
                      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Dictionary<int, int[]>>(comp, (tobj)._unalignedActivities, (t2)._unalignedActivities);
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }

              case (24):
              {
                var tobj = (Msg.SetShouldAlignActivities)(object)this;
                var t2 = (Msg.SetShouldAlignActivities)(object)obj2;
                // A single-field case is equal when the flags are equal under ==.
                return ((tobj)._shouldAlign == (t2)._shouldAlign);
              }

              case (27):
              {
                var tobj = (Msg.ShowRdaConversionDialog)(object)this;
                var t2 = (Msg.ShowRdaConversionDialog)(object)obj2;
                StoredDataset storedDataset = (tobj)._storedDataset;
                StoredDataset storedDataset2 = (t2)._storedDataset;
                // Same prefix as the unaligned-activities case: stored dataset first, then name.
                // Only after both match is the third field compared.
                if ((storedDataset).Equals(storedDataset2, comp))
                {
                  if ((string.Equals((tobj)._datasetName, (t2)._datasetName)))
                  {
                    DelayCalculation.LoadedDataset dataset = (tobj).item3;
                    DelayCalculation.LoadedDataset dataset2 = (t2).item3;
                    return ((dataset).Equals(dataset2, comp));
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }

              case (33):
              {
                var tobj = (Msg.ObfuscateDatasetCompleted)(object)this;
                var t2 = (Msg.ObfuscateDatasetCompleted)(object)obj2;
                // Both the output directory, compared as an ordinal string, and _filesWithError
                // must match. _filesWithError is compared with == and is read only when the
                // directories are equal.
                if (string.Equals((tobj)._outputDir, (t2)._outputDir))
                {
                  return (tobj)._filesWithError == (t2)._filesWithError;
                }
                else
                {
                  return false;
                }
              }

              case (34):
              {
                var tobj = (Msg.OperationCompleted)(object)this;
                var t2 = (Msg.OperationCompleted)(object)obj2;
                OpenProjectModel _ = (tobj).item1;
                OpenProjectModel openProjectModel = (t2).item1;
                // The project model is compared structurally with comp first. The
                // _saveDatasetFiles field decides the result only when the models are equal.
                if ((_).Equals(openProjectModel, comp))
                {
                  return (tobj)._saveDatasetFiles == (t2)._saveDatasetFiles;
                }
                else
                {
                  return false;
                }
              }

              case (35):
              {
                var tobj = (Msg.OperationCompletedOrCanceled)(object)this;
                var t2 = (Msg.OperationCompletedOrCanceled)(object)obj2;
                // Same option comparison as tag 1, applied to this case's optional project model.
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<OpenProjectModel>>(comp, (tobj).item, (t2).item);
              }

              case (36):
              {
                var tobj = (Msg.External)(object)this;
                var t2 = (Msg.External)(object)obj2;
                ExternalMsg _ = (tobj).item;
                ExternalMsg externalMsg = (t2).item;
                // The wrapped external message is compared through its own structural Equals, so
                // nested union equality also sees comp.
                return (_).Equals(externalMsg, comp);
              }

              case (38):
                // This case casts directly instead of going through object. That works because the
                // tag check above has already established the runtime type.
                return ((Msg.WorkFailure)this).item == ((Msg.WorkFailure)obj2).item;

            }
            // Any tag with no branch here returns true as soon as the tags match. Whatever such a
            // case might carry plays no part in equality.
            return true;
          }
          else
          {
            // Different tags mean different cases, and these are never equal, whatever their
            // payloads.
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        // When this is null, the result is true only if obj is also null.
        return (object)obj == null;
      }
    }

    /// <summary>
    /// IEquatable equality, used by Equals(object) and by generic collections. It has the same case
    /// table as the comparer overload, but nested calls use F# equivalence-relation generic
    /// equality and parameterless Equals, with no comparer passed down. A change to which fields
    /// count must be made in both methods, or the two notions of equality drift apart.
    /// </summary>
    public bool Equals(Msg obj)
    {
      if (this != null)
      {
        // A null argument is never equal to a live message.
        if (obj != null)
        {
          int objTag = _tag;
          int tag = obj._tag;
          if (objTag == tag)
          {
            switch (Tag)
            {
              case (1):
              {
                var tobj = (Msg.LoadDialogCompletedOrCanceled)(object)this;
                var t2 = (Msg.LoadDialogCompletedOrCanceled)(object)obj;
                // Option payloads use the equivalence-relation form of F# generic equality: None
                // equals None, and Some values are compared by content.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<OpenProjectModel>>((tobj).item, (t2).item);
              }

              case (5):
              {
                var tobj = (Msg.BrowseForFilesCompleted)(object)this;
                var t2 = (Msg.BrowseForFilesCompleted)(object)obj;
                // The file array inside the option is compared element by element, not by
                // reference.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string[]>>((tobj).item, (t2).item);
              }

              case (6):
              {
                var tobj = (Msg.BrowseForFolderCompleted)(object)this;
                var t2 = (Msg.BrowseForFolderCompleted)(object)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>((tobj).item, (t2).item);
              }

              case (7):
              {
                var tobj = (Msg.DropFiles)(object)this;
                var t2 = (Msg.DropFiles)(object)obj;
                // Dropped files are compared element-wise, in order, just as in the comparer
                // overload.
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>((tobj).item, (t2).item);
              }

              case (8):
              {
                var tobj = (Msg.RemoveNode)(object)this;
                var t2 = (Msg.RemoveNode)(object)obj;
                return ((tobj).item == (t2).item);
              }

              case (9):
              {
                var tobj = (Msg.SetNodeIsActive)(object)this;
                var t2 = (Msg.SetNodeIsActive)(object)obj;
                // The second field is examined only when the first already matches.
                if ((tobj).item1 == (t2).item1)
                {
                  return (tobj).item2 == (t2).item2;
                }
                else
                {
                  return false;
                }
              }

              case (10):
              {
                var tobj = (Msg.SetSnapshotIsActive)(object)this;
                var t2 = (Msg.SetSnapshotIsActive)(object)obj;
                if ((tobj).item1 == (t2).item1)
                {
                  return (tobj).item2 == (t2).item2;
                }
                else
                {
                  return false;
                }
              }

              case (11):
              {
                var tobj = (Msg.SetAllSnapshotsAreActive)(object)this;
                var t2 = (Msg.SetAllSnapshotsAreActive)(object)obj;
                return ((tobj).item == (t2).item);
              }

              case (13):
              {
                var tobj = (Msg.OpenStoredDataset)(object)this;
                var t2 = (Msg.OpenStoredDataset)(object)obj;
                return ((tobj)._id == (t2)._id);
              }

              case (15):
              {
                var tobj = (Msg.RemoveStoredDataset)(object)this;
                var t2 = (Msg.RemoveStoredDataset)(object)obj;
                return ((tobj).item == (t2).item);
              }

              case (16):
              {
                var tobj = (Msg.RemoveStoredDatasetCompleted)(object)this;
                var t2 = (Msg.RemoveStoredDatasetCompleted)(object)obj;
                return ((tobj).item == (t2).item);
              }

              case (17):
              {
                var tobj = (Msg.UpdateAnalysisSetName)(object)this;
                var t2 = (Msg.UpdateAnalysisSetName)(object)obj;
                // Ordinal, null-tolerant comparison: two null names are equal.
                return (string.Equals((tobj).item, (t2).item));
              }

              case (18):
              {
                var tobj = (Msg.UpdateAnalysisSetEncodingIdx)(object)this;
                var t2 = (Msg.UpdateAnalysisSetEncodingIdx)(object)obj;
                return ((tobj).item == (t2).item);
              }

              case (21):
              {
                var tobj = (Msg.LoadDatasetSucceeded)(object)this;
                var t2 = (Msg.LoadDatasetSucceeded)(object)obj;
                DelayCalculation.LoadedDataset _ = (tobj).item;
                DelayCalculation.LoadedDataset loadedDataset = (t2).item;
                // Nested records use their parameterless Equals, which keeps this overload free of
                // any external comparer.
                return (_).Equals(loadedDataset);
              }

              case (22):
              {
                var tobj = (Msg.LoadDatasetFailed)(object)this;
                var t2 = (Msg.LoadDatasetFailed)(object)obj;
                DelayCalculation.LoadFailureInfo _ = (tobj).item;
                DelayCalculation.LoadFailureInfo loadFailureInfo = (t2).item;
                return (_).Equals(loadFailureInfo);
              }

              case (23):
              {
                var tobj = (Msg.ShowUnalignedActivitiesDialog)(object)this;
                var t2 = (Msg.ShowUnalignedActivitiesDialog)(object)obj;
                StoredDataset storedDataset = (tobj)._storedDataset;
                StoredDataset storedDataset2 = (t2)._storedDataset;
                if ((storedDataset).Equals(storedDataset2))
                {
                  if ((string.Equals((tobj)._datasetName, (t2)._datasetName)))
                  {
                    DelayCalculation.LoadedDataset _ = (tobj)._dataset;
                    DelayCalculation.LoadedDataset loadedDataset = (t2)._dataset;
                    if ((_).Equals(loadedDataset))
                    {
                      // The dictionary is reached only after stored dataset, name and loaded
                      // dataset all match. It goes through generic equality without a comparer.
                      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Dictionary<int, int[]>>((tobj)._unalignedActivities, (t2)._unalignedActivities);
                    }
                    else
                    {
                      return false;
                    }
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }

              case (24):
              {
                var tobj = (Msg.SetShouldAlignActivities)(object)this;
                var t2 = (Msg.SetShouldAlignActivities)(object)obj;
                return ((tobj)._shouldAlign == (t2)._shouldAlign);
              }

              case (27):
              {
                var tobj = (Msg.ShowRdaConversionDialog)(object)this;
                var t2 = (Msg.ShowRdaConversionDialog)(object)obj;
                StoredDataset storedDataset = (tobj)._storedDataset;
                StoredDataset storedDataset2 = (t2)._storedDataset;
                if ((storedDataset).Equals(storedDataset2))
                {
                  if ((string.Equals((tobj)._datasetName, (t2)._datasetName)))
                  {
                    // The third field is compared only when the stored dataset and the name are
                    // already equal.
                    return (tobj).item3.Equals((t2).item3);
                  }
                  else
                  {
                    return false;
                  }
                }
                else
                {
                  return false;
                }
              }

              case (33):
              {
                var tobj = (Msg.ObfuscateDatasetCompleted)(object)this;
                var t2 = (Msg.ObfuscateDatasetCompleted)(object)obj;
                if (string.Equals((tobj)._outputDir, (t2)._outputDir))
                {
                  return (tobj)._filesWithError == (t2)._filesWithError;
                }
                else
                {
                  return false;
                }
              }

              case (34):
              {
                var tobj = (Msg.OperationCompleted)(object)this;
                var t2 = (Msg.OperationCompleted)(object)obj;
                OpenProjectModel _ = (tobj).item1;
                OpenProjectModel openProjectModel = (t2).item1;
                if ((_).Equals(openProjectModel))
                {
                  // The _saveDatasetFiles field is compared with == after the project models have
                  // matched.
                  return (tobj)._saveDatasetFiles == (t2)._saveDatasetFiles;
                }
                else
                {
                  return false;
                }
              }

              case (35):
              {
                var tobj = (Msg.OperationCompletedOrCanceled)(object)this;
                var t2 = (Msg.OperationCompletedOrCanceled)(object)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<OpenProjectModel>>((tobj).item, (t2).item);
              }

              case (36):
              {
                var tobj = (Msg.External)(object)this;
                var t2 = (Msg.External)(object)obj;
                ExternalMsg _ = (tobj).item;
                ExternalMsg externalMsg = (t2).item;
                return (_).Equals(externalMsg);
              }

              case (38):
                return ((Msg.WorkFailure)this).item == ((Msg.WorkFailure)obj).item;

            }
            // Any tag without a branch counts as equal once the tags agree, mirroring the comparer
            // overload.
            return true;
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      else
      {
        return (object)obj == null;
      }
    }

    /// <summary>
    /// Sealed override so that object.Equals, and the hashing collections that call it, agree with
    /// Equals(Msg). A null argument or a non-Msg argument returns false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      Msg msg = obj as Msg;
      if (msg != null)
      {
        return Equals(msg);
      }
      // Any object that is not a Msg, including null, is unequal.
      return false;
    }

    /// <summary>
    /// Case subclass with tag 1. It holds an optional project model, and equality reads the item
    /// field directly.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class LoadDialogCompletedOrCanceled : Msg
    {
      /// <summary>
      /// Hidden from the debugger's field view; the value is exposed through the Item property
      /// instead.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<OpenProjectModel> item;
      /// <summary>
      /// DynamicDependency keeps Msg's public and non-public fields and properties from being
      /// removed by trimming when this constructor is kept.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
      [DebuggerNonUserCode]
      internal LoadDialogCompletedOrCanceled(FSharpOption<OpenProjectModel> item)
        : base(1)
      {
        // The payload is assigned once and is readonly afterwards, so equality results for an
        // instance cannot change later.
        this.item = item;
      }

      /// <summary>
      /// The CompilationMapping arguments mark this property as field 0 of union case tag 1, which
      /// F# reflection uses to map the case's fields.
      /// </summary>
      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
      public FSharpOption<OpenProjectModel> Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    /// <summary>
    /// Case subclass with tag 5. It carries an optional array of chosen file paths.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class BrowseForFilesCompleted : Msg
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<string[]> item;
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
      [DebuggerNonUserCode]
      internal BrowseForFilesCompleted(FSharpOption<string[]> item)
        : base(5)
      {
        // Only the array reference is stored. Equality still compares the elements, so a caller
        // mutating the array afterwards changes how this message compares.
        this.item = item;
      }

      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
      public FSharpOption<string[]> Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    /// <summary>
    /// Case subclass with tag 6. It carries an optional single folder path.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class BrowseForFolderCompleted : Msg
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<string> item;
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
      [DebuggerNonUserCode]
      internal BrowseForFolderCompleted(FSharpOption<string> item)
        : base(6)
      {
        this.item = item;
      }

      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
      public FSharpOption<string> Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    /// <summary>
    /// Case subclass with tag 7. It carries the dropped paths as a plain array, which may not be
    /// wrapped in an option.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class DropFiles : Msg
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string[] item;
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
      [DebuggerNonUserCode]
      internal DropFiles(string[] item)
        : base(7)
      {
        // The array is kept as given, without a copy.
        this.item = item;
      }

      [DebuggerNonUserCode]
      [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 7, 0)]
      public string[] Item
      {
        [DebuggerNonUserCode]
        get
        {
          return item;
        }
      }
    }

    [System.Runtime.CompilerServices.SpecialName]
    [Serializable]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public partial class RemoveNode : Msg
    {
      /// <summary>
      /// Integer payload for the tag 8 case. It is hidden from the debugger view like the other
      /// case fields.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int item;
      /// <summary>
      /// Constructor for tag 8. The base call is what sets _tag, and _tag must equal the number in
      /// the switch branch that reads this class's item.
      /// </summary>
      [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
      [DebuggerNonUserCode]
      internal RemoveNode(int item)
        : base(8)
      {
        // The int is stored once. Equality for this case is a plain integer comparison.
        this.item = item;
      }
    }
  }
}
