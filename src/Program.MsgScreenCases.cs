/*
 * Defines screen, report, Gantt and display-setting cases of the Msg message union, each as a
 * subclass of Program.Msg that keeps its payload in readonly fields. Each case constructor passes
 * a fixed integer tag to the Msg base constructor. The CompilationMapping attribute on each
 * payload property repeats that tag along with the field's position, so the tag identifies the
 * case and the second number orders its fields. A case value holds no mutable state: once built it
 * never changes, and code that handles it reads the Item properties.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
namespace Da
{
    public static partial class Program
    {
        public partial class Msg : IEquatable<Program.Msg>, IStructuralEquatable
        {
            public partial class SelectActivity : Program.Msg
            {
                /// <summary>
                /// The attribute's 8 ties this accessor to case tag 8, field slot 0. It has to stay
                /// in step with the tag this case passes to the base constructor.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 8, 0)]
                public Da.Shared.SelectActivityArgs Item
                {
                    get { return item; }
                }
            }
            public class FindActivity : Program.Msg
            {
                internal readonly Da.Shared.FindActivityArgs item;
                /// <summary>
                /// The constructor is internal, so only code in this assembly can create the case.
                /// The base(9) call stores the tag that tells this case apart from the other Msg
                /// cases.
                /// </summary>
                internal FindActivity(Da.Shared.FindActivityArgs item) : base(9)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 9, 0)]
                public Da.Shared.FindActivityArgs Item
                {
                    get { return item; }
                }
            }
            public class SelectScreen : Program.Msg
            {
                internal readonly Da.Shared.Screen item;
                /// <summary>
                /// Tag 10 carries a single Screen value naming the screen to switch to.
                /// </summary>
                internal SelectScreen(Da.Shared.Screen item) : base(10)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 10, 0)]
                public Da.Shared.Screen Item
                {
                    get { return item; }
                }
            }
            public class GoToReportSection : Program.Msg
            {
                /// <summary>
                /// The field keeps a leading underscore because the public accessor takes the name
                /// sectionId, and one class cannot declare a field and a property with the same
                /// name.
                /// </summary>
                internal readonly int _sectionId;
                internal GoToReportSection(int _sectionId) : base(11)
                {
                    this._sectionId = _sectionId;
                }
                /// <summary>
                /// sectionId is the only field, so it sits in slot 0 under tag 11. Any int,
                /// including zero or a negative value, is stored exactly as given, with no range
                /// check.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 11, 0)]
                public int sectionId
                {
                    get { return _sectionId; }
                }
            }
            public class SetOverallCurCumChartSeriesMode : Program.Msg
            {
                internal readonly Da.Shared.CurCumChartSeriesMode item;
                /// <summary>
                /// Tags 12 and 13 follow the same single-payload shape, one for the series mode and
                /// one for the x-axis mode of the overall current/cumulative chart.
                /// </summary>
                internal SetOverallCurCumChartSeriesMode(Da.Shared.CurCumChartSeriesMode item) : base(12)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 12, 0)]
                public Da.Shared.CurCumChartSeriesMode Item
                {
                    get { return item; }
                }
            }
            public class SetOverallCurCumChartXAxisMode : Program.Msg
            {
                internal readonly Da.Shared.CurCumChartXAxisMode item;
                internal SetOverallCurCumChartXAxisMode(Da.Shared.CurCumChartXAxisMode item) : base(13)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 13, 0)]
                public Da.Shared.CurCumChartXAxisMode Item
                {
                    get { return item; }
                }
            }
            public class OnReportExportComplete : Program.Msg
            {
                /// <summary>
                /// The payload is a Cancellable wrapping a struct option of ExportError. Because
                /// FSharpValueOption is a value type, the absence of an error is ValueNone rather
                /// than a null reference.
                /// </summary>
                internal readonly Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>> item;
                internal OnReportExportComplete(Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>> item) : base(16)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 16, 0)]
                public Types.Cancellable<FSharpValueOption<Da.Report.Core.ExportError>> Item
                {
                    get { return item; }
                }
            }
            public class GanttSelectRow : Program.Msg
            {
                /// <summary>
                /// ValueNone lets this message carry no row index at all. ValueSome carries the int
                /// as given, with no bounds check here.
                /// </summary>
                internal readonly FSharpValueOption<int> item;
                internal GanttSelectRow(FSharpValueOption<int> item) : base(19)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 19, 0)]
                public FSharpValueOption<int> Item
                {
                    get { return item; }
                }
            }
            public class GanttChangeSelectedActivitySubView : Program.Msg
            {
                internal readonly Da.Shared.SelectedActivityDetailsSubView item;
                internal GanttChangeSelectedActivitySubView(Da.Shared.SelectedActivityDetailsSubView item) : base(22)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 22, 0)]
                public Da.Shared.SelectedActivityDetailsSubView Item
                {
                    get { return item; }
                }
            }
            /// <summary>
            /// Tags 23 through 28 and 30 are one-bool cases, each carrying a single Gantt setting's
            /// new value. They differ only in their tag, so handlers must match on the case and not
            /// on the bool alone.
            /// </summary>
            public class SetGanttLock : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttLock(bool item) : base(23) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 23, 0)]
                public bool Item { get { return item; } }
            }
            public class SetGanttSortField : Program.Msg
            {
                internal readonly Da.Shared.ActivitySortField item;
                internal SetGanttSortField(Da.Shared.ActivitySortField item) : base(24) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 24, 0)]
                public Da.Shared.ActivitySortField Item { get { return item; } }
            }
            public class SetGanttSortFieldIsAscending : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttSortFieldIsAscending(bool item) : base(25) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 25, 0)]
                public bool Item { get { return item; } }
            }
            public class SetGanttIsGroupedByWbs : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttIsGroupedByWbs(bool item) : base(26) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 26, 0)]
                public bool Item { get { return item; } }
            }
            public class SetGanttIsFilteringEnabled : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttIsFilteringEnabled(bool item) : base(27) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 27, 0)]
                public bool Item { get { return item; } }
            }
            public class SetGanttMustAllFiltersMatch : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttMustAllFiltersMatch(bool item) : base(28) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 28, 0)]
                public bool Item { get { return item; } }
            }
            public class SetGanttFilterIsActive : Program.Msg
            {
                /// <summary>
                /// This is the one case here with two fields: the filter and its on/off flag.
                /// </summary>
                internal readonly Gantt.BuiltInActivityFilter item1;
                internal readonly bool item2;
                /// <summary>
                /// The argument order must match the slot numbers in the attributes below: item1 is
                /// slot 0 and item2 is slot 1, both under tag 29. Swapping them would misalign any
                /// code that reads fields by position.
                /// </summary>
                internal SetGanttFilterIsActive(Gantt.BuiltInActivityFilter item1, bool item2) : base(29)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                [CompilationMapping(SourceConstructFlags.Field, 29, 0)]
                public Gantt.BuiltInActivityFilter Item1 { get { return item1; } }
                [CompilationMapping(SourceConstructFlags.Field, 29, 1)]
                public bool Item2 { get { return item2; } }
            }
            public class SetGanttShowExceptionLines : Program.Msg
            {
                internal readonly bool item;
                internal SetGanttShowExceptionLines(bool item) : base(30) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 30, 0)]
                public bool Item { get { return item; } }
            }
            public class OnGanttExportComplete : Program.Msg
            {
                /// <summary>
                /// Tag 36 has the same shape as the report export result, except that the optional
                /// error type is Gantt.ExportError.
                /// </summary>
                internal readonly Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item;
                internal OnGanttExportComplete(Types.Cancellable<FSharpValueOption<Gantt.ExportError>> item) : base(36)
                {
                    this.item = item;
                }
                [CompilationMapping(SourceConstructFlags.Field, 36, 0)]
                public Types.Cancellable<FSharpValueOption<Gantt.ExportError>> Item
                {
                    get { return item; }
                }
            }
            public class SetLabelsMode : Program.Msg
            {
                internal readonly Da.Shared.LabelsMode item;
                /// <summary>
                /// Tag 39 carries the new labels mode as a single value.
                /// </summary>
                internal SetLabelsMode(Da.Shared.LabelsMode item) : base(39) { this.item = item; }
                [CompilationMapping(SourceConstructFlags.Field, 39, 0)]
                public Da.Shared.LabelsMode Item { get { return item; } }
            }
            public partial class SetColorsMode : Program.Msg
            {
                /// <summary>
                /// Because this field is readonly, it can only be assigned in a constructor or an
                /// initializer, so the colors mode stays fixed for the life of the message.
                /// </summary>
                internal readonly Da.Shared.ColorsMode item;
            }
        }
    }

}
