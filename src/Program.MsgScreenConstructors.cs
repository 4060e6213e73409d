/*
 * Supplies the factories and case tests of the Msg union for case indices 12 through 46. Each case
 * here that carries data gets a static New... factory that passes its arguments to the matching
 * case constructor. Each case without data gets a static property that returns the object held in
 * a _unique_ field. Every case also gets an Is... property that compares Tag with the index given
 * to its factory or getter by CompilationMapping. The attribute number and the Tag literal must
 * therefore change together, or reflection over the union and the Is... test will name different
 * cases.
 */
using Microsoft.FSharp.Core;

namespace Da;

public static partial class Program
{
    public partial class Msg
    {
        /// <summary>
        /// Case 12 is tested here only through Tag, with one integer comparison and no type test
        /// against a case class.
        /// </summary>
        public bool IsSetOverallCurCumChartSeriesMode =>
            Tag == 12;

        /// <summary>
        /// The second argument, 13, is the union case index that FSharp.Core reflection reads for
        /// this factory. It must match the literal in IsSetOverallCurCumChartXAxisMode just below.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 13)]
        public static Msg NewSetOverallCurCumChartXAxisMode(Da.Shared.CurCumChartXAxisMode item) =>
            new SetOverallCurCumChartXAxisMode(item);

        public bool IsSetOverallCurCumChartXAxisMode =>
            Tag == 13;

        /// <summary>
        /// For a case without data, the getter returns the value already held in
        /// _unique_LaunchReportExport instead of allocating, so each read yields that same field
        /// value.
        /// </summary>
        public static Msg LaunchReportExport
        {
            // On properties the case attribute sits on the getter, so index 14 is attached to the
            // member that produces the value.
            [CompilationMapping(SourceConstructFlags.UnionCase, 14)]
            get => _unique_LaunchReportExport;
        }

        public bool IsLaunchReportExport =>
            Tag == 14;

        public static Msg ExportReport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 15)]
            get => _unique_ExportReport;
        }

        public bool IsExportReport =>
            Tag == 15;

        /// <summary>
        /// The payload nests two wrappers: Types.Cancellable around an FSharpValueOption of
        /// ExportError. ValueSome carries an error and ValueNone carries none, and the whole value
        /// goes to the OnReportExportComplete constructor as one argument.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 16)]
        public static Msg NewOnReportExportComplete(Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>> item) =>
            new OnReportExportComplete(item);

        public bool IsOnReportExportComplete =>
            Tag == 16;

        public static Msg CancelReportExport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 17)]
            get => _unique_CancelReportExport;
        }

        public bool IsCancelReportExport =>
            Tag == 17;

        public static Msg CloseReportExport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 18)]
            get => _unique_CloseReportExport;
        }

        public bool IsCloseReportExport =>
            Tag == 18;

        /// <summary>
        /// The argument is a value option, so ValueNone is accepted and carries no row index.
        /// ValueSome 3 carries row 3.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 19)]
        public static Msg NewGanttSelectRow(FSharpValueOption<int> item) =>
            new GanttSelectRow(item);

        public bool IsGanttSelectRow =>
            Tag == 19;

        public static Msg GanttMoveSelectionDown
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 20)]
            get => _unique_GanttMoveSelectionDown;
        }

        public bool IsGanttMoveSelectionDown =>
            Tag == 20;

        public static Msg GanttMoveSelectionUp
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 21)]
            get => _unique_GanttMoveSelectionUp;
        }

        public bool IsGanttMoveSelectionUp =>
            Tag == 21;

        [CompilationMapping(SourceConstructFlags.UnionCase, 22)]
        public static Msg NewGanttChangeSelectedActivitySubView(Da.Shared.SelectedActivityDetailsSubView item) =>
            new GanttChangeSelectedActivitySubView(item);

        public bool IsGanttChangeSelectedActivitySubView =>
            Tag == 22;

        /// <summary>
        /// Cases with a bool payload hold the flag itself. NewSetGanttLock(true) and
        /// NewSetGanttLock(false) both give IsSetGanttLock == true, so handlers must read the
        /// payload to learn which value was sent.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 23)]
        public static Msg NewSetGanttLock(bool item) =>
            new SetGanttLock(item);

        public bool IsSetGanttLock =>
            Tag == 23;

        [CompilationMapping(SourceConstructFlags.UnionCase, 24)]
        public static Msg NewSetGanttSortField(Da.Shared.ActivitySortField item) =>
            new SetGanttSortField(item);

        public bool IsSetGanttSortField =>
            Tag == 24;

        /// <summary>
        /// The sort direction is its own case, separate from the sort field at index 24, so one
        /// message changes only one of the two values.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 25)]
        public static Msg NewSetGanttSortFieldIsAscending(bool item) =>
            new SetGanttSortFieldIsAscending(item);

        public bool IsSetGanttSortFieldIsAscending =>
            Tag == 25;

        [CompilationMapping(SourceConstructFlags.UnionCase, 26)]
        public static Msg NewSetGanttIsGroupedByWbs(bool item) =>
            new SetGanttIsGroupedByWbs(item);

        public bool IsSetGanttIsGroupedByWbs =>
            Tag == 26;

        [CompilationMapping(SourceConstructFlags.UnionCase, 27)]
        public static Msg NewSetGanttIsFilteringEnabled(bool item) =>
            new SetGanttIsFilteringEnabled(item);

        public bool IsSetGanttIsFilteringEnabled =>
            Tag == 27;

        [CompilationMapping(SourceConstructFlags.UnionCase, 28)]
        public static Msg NewSetGanttMustAllFiltersMatch(bool item) =>
            new SetGanttMustAllFiltersMatch(item);

        public bool IsSetGanttMustAllFiltersMatch =>
            Tag == 28;

        /// <summary>
        /// This case has two separate fields, item1 and item2, rather than one tuple. Each message
        /// pairs one BuiltInActivityFilter with one flag.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 29)]
        public static Msg NewSetGanttFilterIsActive(Gantt.BuiltInActivityFilter item1, bool item2) =>
            new SetGanttFilterIsActive(item1, item2);

        public bool IsSetGanttFilterIsActive =>
            Tag == 29;

        [CompilationMapping(SourceConstructFlags.UnionCase, 30)]
        public static Msg NewSetGanttShowExceptionLines(bool item) =>
            new SetGanttShowExceptionLines(item);

        public bool IsSetGanttShowExceptionLines =>
            Tag == 30;

        /// <summary>
        /// This is one of the data-less cases. Like the other getters, it returns its _unique_
        /// field, so comparing Tag or calling IsUpdateGanttStructure identifies it.
        /// </summary>
        public static Msg UpdateGanttStructure
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 31)]
            get => _unique_UpdateGanttStructure;
        }

        public bool IsUpdateGanttStructure =>
            Tag == 31;

        public static Msg GanttCollapseAll
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 32)]
            get => _unique_GanttCollapseAll;
        }

        public bool IsGanttCollapseAll =>
            Tag == 32;

        public static Msg GanttExpandAll
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 33)]
            get => _unique_GanttExpandAll;
        }

        public bool IsGanttExpandAll =>
            Tag == 33;

        public static Msg LaunchGanttExport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 34)]
            get => _unique_LaunchGanttExport;
        }

        public bool IsLaunchGanttExport =>
            Tag == 34;

        public static Msg ExportGantt
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 35)]
            get => _unique_ExportGantt;
        }

        public bool IsExportGantt =>
            Tag == 35;

        /// <summary>
        /// This mirrors the report case at index 16, but the error type is Gantt.ExportError.
        /// Handlers for the two export results therefore cannot share a payload type.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 36)]
        public static Msg NewOnGanttExportComplete(Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item) =>
            new OnGanttExportComplete(item);

        public bool IsOnGanttExportComplete =>
            Tag == 36;

        public static Msg CancelGanttExport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 37)]
            get => _unique_CancelGanttExport;
        }

        public bool IsCancelGanttExport =>
            Tag == 37;

        public static Msg CloseGanttExport
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 38)]
            get => _unique_CloseGanttExport;
        }

        public bool IsCloseGanttExport =>
            Tag == 38;

        /// <summary>
        /// This case and the next two each hold one setting value. Indices 39 to 41 sit between the
        /// Gantt export cases and the timeline cases.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 39)]
        public static Msg NewSetLabelsMode(Da.Shared.LabelsMode item) =>
            new SetLabelsMode(item);

        public bool IsSetLabelsMode =>
            Tag == 39;

        [CompilationMapping(SourceConstructFlags.UnionCase, 40)]
        public static Msg NewSetColorsMode(Da.Shared.ColorsMode item) =>
            new SetColorsMode(item);

        public bool IsSetColorsMode =>
            Tag == 40;

        [CompilationMapping(SourceConstructFlags.UnionCase, 41)]
        public static Msg NewSetIsLegendPaneExpanded(bool item) =>
            new SetIsLegendPaneExpanded(item);

        public bool IsSetIsLegendPaneExpanded =>
            Tag == 41;

        [CompilationMapping(SourceConstructFlags.UnionCase, 42)]
        public static Msg NewSetPartitionScheme(Da.Shared.TimelinePartitionScheme item) =>
            new SetPartitionScheme(item);

        public bool IsSetPartitionScheme =>
            Tag == 42;

        [CompilationMapping(SourceConstructFlags.UnionCase, 43)]
        public static Msg NewSetShowDelayAnnotations(bool item) =>
            new SetShowDelayAnnotations(item);

        public bool IsSetShowDelayAnnotations =>
            Tag == 43;

        /// <summary>
        /// Both fields are positional and unnamed, an int then a bool. NewSetNodeExpansion(5, true)
        /// stores 5 in item1 and true in item2.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 44)]
        public static Msg NewSetNodeExpansion(int item1, bool item2) =>
            new SetNodeExpansion(item1, item2);

        public bool IsSetNodeExpansion =>
            Tag == 44;

        /// <summary>
        /// These parameters keep their underscore names and are passed on in the same order.
        /// Swapping the two bool arguments still compiles, so call sites must follow _isActive,
        /// then _openSearchAutomatically.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 45)]
        public static Msg NewSetIsFindActive(bool _isActive, bool _openSearchAutomatically) =>
            new SetIsFindActive(_isActive, _openSearchAutomatically);

        public bool IsSetIsFindActive =>
            Tag == 45;

        /// <summary>
        /// This factory mixes a positional item1 with a named _focusOnActivity. Passing ValueNone
        /// for item1 carries no ElementHandle, but the focus flag is still stored.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 46)]
        public static Msg NewSetActivityToFind(FSharpValueOption<Da.Shared.ElementHandle> item1, bool _focusOnActivity) =>
            new SetActivityToFind(item1, _focusOnActivity);

        /// <summary>
        /// Index 46 is the highest case tested here, and it matches the attribute on
        /// NewSetActivityToFind.
        /// </summary>
        public bool IsSetActivityToFind =>
            Tag == 46;
    }
}
