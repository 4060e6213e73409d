/*
 * Computes structural hash codes for the Msg union. The parameterless override forwards to the
 * comparer-taking overload, passing F#'s generic equality comparer. That overload switches on the
 * case tag and folds each carried field into one running int. Every branch that hashes fields
 * first seeds the accumulator with its own tag number, then mixes in one field at a time with the
 * same shift-and-add step. The comparer is handed down to nested values so inner structural types
 * are hashed the same way. Tags without a branch fall through to the stored tag value.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

#nullable enable
namespace Da;

public static partial class Program {
    public partial class Msg : IEquatable<Msg>, IStructuralEquatable
    {
        /// <summary>
        /// Sealed, so the case subclasses cannot replace it; all of them share this one tag-based
        /// dispatch.
        /// </summary>
        public sealed override int GetHashCode()
        {
            // Routing through the comparer overload keeps a single implementation. A Dictionary or
            // HashSet key therefore hashes the same as F# structural hashing with the generic
            // comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Entry point for IStructuralEquatable. comp is passed on to every nested
        /// GetHashCode(comp) and generic-hash call, so the caller's comparer reaches the whole
        /// message tree, apart from the few fields hashed with their own parameterless GetHashCode.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            // Running accumulator. Each branch reassigns it to its tag before mixing, and the
            // default branch returns _tag, so this initial 0 never reaches a returned hash.
            var a = 0;
            // Each branch downcasts this to the case class that matches the tag. The cast only
            // succeeds if Tag and the concrete subclass agree; a mismatch throws
            // InvalidCastException.
            switch (Tag)
            {
                case 4:
                {
                    var datasetManagement = (Msg.DatasetManagement)this;
                    // Seeding with the tag number gives each case a different starting value, so
                    // cases carrying identical field values still start from different seeds.
                    a = 4;
                    // Mixing step used in every branch: add the fixed constant, the field's hash,
                    // the accumulator shifted left by 6 and the accumulator shifted right by 2.
                    // The right shift is arithmetic and keeps the sign. In an unchecked context
                    // the additions wrap around instead of throwing.
                    a = (((-1640531527 + datasetManagement.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 5:
                {
                    var datasetInitialized = (Msg.DatasetInitialized)this;
                    a = 5;
                    // Fields are mixed from last to first, item5 down to item1. Each step feeds on
                    // the previous accumulator, so the order matters: swapping two differing
                    // values changes the result.
                    a = (((-1640531527 + datasetInitialized.item5.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    // GenericHashWithComparerIntrinsic is F#'s generic hash for values of any
                    // type. Passing comp lets collections, records or unions inside this field be
                    // hashed with the caller's comparer.
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, datasetInitialized.item4)) + (a << 6)) + (a >> 2));
                    var text = datasetInitialized.item3;
                    // This field is hashed with its own parameterless GetHashCode, not comp, so a
                    // custom comparer has no effect on it. A null value contributes 0 instead of
                    // throwing.
                    a = (((-1640531527 + (text == null ? 0 : text.GetHashCode())) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, datasetInitialized.item2)) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, datasetInitialized.item1)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 6:
                {
                    var cancelDatasetProcessing = (Msg.CancelDatasetProcessing)this;
                    a = 6;
                    // Single-field cases like this one differ only in their seed and in how the
                    // one field is hashed.
                    a = (((-1640531527 + cancelDatasetProcessing.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 7:
                {
                    var selectTimelineNode = (Msg.SelectTimelineNode)this;
                    a = 7;
                    a = (((-1640531527 + selectTimelineNode.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 8:
                {
                    var selectActivity = (Msg.SelectActivity)this;
                    a = 8;
                    // Uses the generic hash with comp rather than a direct GetHashCode(comp) call
                    // on the field.
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, selectActivity.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 9:
                {
                    var findActivity = (Msg.FindActivity)this;
                    a = 9;
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, findActivity.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 10:
                {
                    var selectScreen = (Msg.SelectScreen)this;
                    a = 10;
                    a = (((-1640531527 + selectScreen.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 11:
                {
                    var goToReportSection = (Msg.GoToReportSection)this;
                    a = 11;
                    // _sectionId is added directly as a number rather than hashed, so its value is
                    // its contribution.
                    a = (((-1640531527 + goToReportSection._sectionId) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 12:
                {
                    var seriesMode = (Msg.SetOverallCurCumChartSeriesMode)this;
                    a = 12;
                    // The field is cast to int and that number is its whole contribution.
                    // Renumbering the values of its type therefore changes these hashes.
                    a = (((-1640531527 + ((int)seriesMode.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 13:
                {
                    var xAxisMode = (Msg.SetOverallCurCumChartXAxisMode)this;
                    a = 13;
                    a = (((-1640531527 + ((int)xAxisMode.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 16:
                {
                    var reportExportComplete = (Msg.OnReportExportComplete)this;
                    a = 16;
                    a = (((-1640531527 + reportExportComplete.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 19:
                {
                    var ganttSelectRow = (Msg.GanttSelectRow)this;
                    a = 19;
                    a = (((-1640531527 + ganttSelectRow.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 22:
                {
                    var subView = (Msg.GanttChangeSelectedActivitySubView)this;
                    a = 22;
                    a = (((-1640531527 + ((int)subView.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 23:
                {
                    var ganttLock = (Msg.SetGanttLock)this;
                    a = 23;
                    // Booleans count as 1 or 0. With item true: a = 23, a << 6 = 1472 and a >> 2 =
                    // 5, so the hash is -1640531527 + 1 + 1472 + 5 = -1640530049. With item false
                    // it is -1640530050.
                    a = (((-1640531527 + (ganttLock.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 24:
                {
                    var sortField = (Msg.SetGanttSortField)this;
                    a = 24;
                    a = (((-1640531527 + sortField.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 25:
                {
                    var sortAscending = (Msg.SetGanttSortFieldIsAscending)this;
                    a = 25;
                    a = (((-1640531527 + (sortAscending.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 26:
                {
                    var groupedByWbs = (Msg.SetGanttIsGroupedByWbs)this;
                    a = 26;
                    a = (((-1640531527 + (groupedByWbs.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 27:
                {
                    var filteringEnabled = (Msg.SetGanttIsFilteringEnabled)this;
                    a = 27;
                    a = (((-1640531527 + (filteringEnabled.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 28:
                {
                    var allFiltersMatch = (Msg.SetGanttMustAllFiltersMatch)this;
                    a = 28;
                    a = (((-1640531527 + (allFiltersMatch.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 29:
                {
                    var filterIsActive = (Msg.SetGanttFilterIsActive)this;
                    a = 29;
                    // Two-field case: item2 is mixed before item1, following the same
                    // last-to-first order as the other multi-field branches.
                    a = (((-1640531527 + (filterIsActive.item2 ? 1 : 0)) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + filterIsActive.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 30:
                {
                    var exceptionLines = (Msg.SetGanttShowExceptionLines)this;
                    a = 30;
                    a = (((-1640531527 + (exceptionLines.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 36:
                {
                    var ganttExportComplete = (Msg.OnGanttExportComplete)this;
                    a = 36;
                    a = (((-1640531527 + ganttExportComplete.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 39:
                {
                    var labelsMode = (Msg.SetLabelsMode)this;
                    a = 39;
                    a = (((-1640531527 + labelsMode.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 40:
                {
                    var colorsMode = (Msg.SetColorsMode)this;
                    a = 40;
                    a = (((-1640531527 + colorsMode.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 41:
                {
                    var legendPaneExpanded = (Msg.SetIsLegendPaneExpanded)this;
                    a = 41;
                    a = (((-1640531527 + (legendPaneExpanded.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 42:
                {
                    var partitionScheme = (Msg.SetPartitionScheme)this;
                    a = 42;
                    a = (((-1640531527 + partitionScheme.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 43:
                {
                    var delayAnnotations = (Msg.SetShowDelayAnnotations)this;
                    a = 43;
                    a = (((-1640531527 + (delayAnnotations.item ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 44:
                {
                    var nodeExpansion = (Msg.SetNodeExpansion)this;
                    a = 44;
                    // First step with item2 false: a = 44, so the result is -1640531527 + 0 + 2816
                    // + 11 = -1640528700. That negative value is then shifted in the next step,
                    // where >> 2 keeps it negative.
                    a = (((-1640531527 + (nodeExpansion.item2 ? 1 : 0)) + (a << 6)) + (a >> 2));
                    // item1 is added directly as a number rather than through comp.
                    a = (((-1640531527 + nodeExpansion.item1) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 45:
                {
                    var findActive = (Msg.SetIsFindActive)this;
                    a = 45;
                    // _openSearchAutomatically goes in before _isActive. Exchanging the two flags'
                    // values changes the result because of the shifts between steps.
                    a = (((-1640531527 + (findActive._openSearchAutomatically ? 1 : 0)) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + (findActive._isActive ? 1 : 0)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 46:
                {
                    var activityToFind = (Msg.SetActivityToFind)this;
                    a = 46;
                    // _focusOnActivity is mixed before item1, as with the other
                    // named-plus-positional pairs.
                    a = (((-1640531527 + (activityToFind._focusOnActivity ? 1 : 0)) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + activityToFind.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 47:
                {
                    var targetActivityView = (Msg.SetTargetActivityView)this;
                    a = 47;
                    a = (((-1640531527 + targetActivityView.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 49:
                {
                    var editNearCritical = (Msg.EditNearCritical)this;
                    a = 49;
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, editNearCritical.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 53:
                {
                    var updatePanes = (Msg.UpdatePanes)this;
                    a = 53;
                    // _state is hashed with comp. _setting below is hashed without it.
                    a = (((-1640531527 + updatePanes._state.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    var setting = updatePanes._setting;
                    // Like item3 in case 5, _setting uses its own GetHashCode, and null
                    // contributes 0.
                    a = (((-1640531527 + (setting == null ? 0 : setting.GetHashCode())) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + updatePanes.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 54:
                {
                    var ganttColumns = (Msg.UpdateGanttColumns)this;
                    a = 54;
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ganttColumns.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 55:
                {
                    var afterTargetChanged = (Msg.ReanalysisCompletedAfterTargetChanged)this;
                    a = 55;
                    a = (((-1640531527 + afterTargetChanged.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 56:
                {
                    var afterNearCriticalEdit = (Msg.ReanalysisCompletedAfterNearCriticalEdit)this;
                    a = 56;
                    a = (((-1640531527 + afterNearCriticalEdit.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 57:
                {
                    var networkNode = (Msg.SelectNetworkNode)this;
                    a = 57;
                    // item2 is added directly as a number, then item1 is hashed with comp.
                    a = (((-1640531527 + networkNode.item2) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + networkNode.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 58:
                {
                    var annotationPages = (Msg.SetAnnotationPages)this;
                    a = 58;
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, annotationPages.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 61:
                {
                    var networkActivity = (Msg.GoToNetworkActivity)this;
                    a = 61;
                    a = (((-1640531527 + networkActivity.item.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 62:
                {
                    var ganttActivity = (Msg.GoToGanttActivity)this;
                    a = 62;
                    // _focusBehavior goes in before item1, and both are hashed with comp.
                    a = (((-1640531527 + ganttActivity._focusBehavior.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + ganttActivity.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 63:
                {
                    var sortKey = (Msg.ChangeRevisionSortKey)this;
                    a = 63;
                    // Only the case tag of item3 is mixed in, not whatever that case carries.
                    // Values that differ only inside item3's payload share this contribution, and
                    // Equals has to tell them apart.
                    a = (((-1640531527 + sortKey.item3.Tag) + (a << 6)) + (a >> 2));
                    // _keyNumber is added directly as a number between the tag of item3 and the
                    // hash of item1.
                    a = (((-1640531527 + sortKey._keyNumber) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + sortKey.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 64:
                {
                    var sortKeyDirection = (Msg.ChangeRevisionSortKeyDirection)this;
                    a = 64;
                    // Same three-field scheme as case 63. The different seeds, 63 and 64, separate
                    // the two message kinds when their fields are equal.
                    a = (((-1640531527 + sortKeyDirection.item3.Tag) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + sortKeyDirection._keyNumber) + (a << 6)) + (a >> 2));
                    a = (((-1640531527 + sortKeyDirection.item1.GetHashCode(comp)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 69:
                {
                    var errorOccurred = (Msg.ErrorOccurred)this;
                    a = 69;
                    // The error payload goes through the generic hash with comp, whatever its
                    // type.
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, errorOccurred.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                case 70:
                {
                    var compoundMsg = (Msg.CompoundMsg)this;
                    a = 70;
                    // The compound message's payload is hashed with comp, so its contents, not
                    // only its presence, decide the result.
                    a = (((-1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, compoundMsg.item)) + (a << 6)) + (a >> 2));
                    return a;
                }
                default:
                    // Any tag without a branch here returns the stored _tag value and ignores
                    // whatever the case carries. A case whose fields should affect the hash needs
                    // its own branch above.
                    return _tag;
            }
        }
    }
}
