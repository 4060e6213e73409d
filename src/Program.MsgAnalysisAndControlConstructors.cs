using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Da {

    public static partial class Program {

        // Engine: an event stream
        // -----------------------

        /* DESCRIPTION OF THE MESSAGE TYPE Msg, which drives event stream handling.
        A) CompoundMsg: a sequence of Msg-s
        B) SetTargetActivityView: while in an activity window, the user selects the target activity.
                            We get an ActivityView msg carrying the activity's ElementHandle
        C) NearCritical editing: while in the near critical dialog, the user updates the near critical distance
           C.1) StartNearCriticalEdit
           C.2) EditNearCritical: a double from the field editing slider in the near critical dialog.
           C.3) SubmitNearCriticalEdit: the user presses Save or Submit to submit the new value.
           C.4) ClearNearCritical: clears the near critical analysis
           C.5) CancelNearCriticalEdit
        D) UpdatePanes: the user changes a visual element
        E) UpdateGanttColumns: Plain setter
        F) ReanalysisCompletedAfterTargetChanged, ReanalysisCompletedAfterNearCriticalEdit
        G) SelectNetworkNode: view a different node as current
        H) SetAnnotationPages: plain setter
        I) PrevAnnotationPage
        J) NextAnnotationPage
        K) GoToNetworkActivity: select an activity in gantt and go to the associated network activity
        L) GoToGanttActivity: select an activity in network and go to the associated gantt activity
        M) ChangeRevisionSortKey, ChangeRevisionSortKeyDirection
        N) FlushLogs, FlushLogsCompleted
        O) ErrorOccurred: if you must report an error
        P) ShutDown: reset app. use in major disconnection scenarios
        Q) Exit: exit application
        */
        public partial class Msg : IEquatable<Msg>, IStructuralEquatable {

            /// After the user selected a target activity, we get the ElementHandle from the ActivityView
            [CompilationMapping(SourceConstructFlags.UnionCase, 47)]
            public static Msg NewSetTargetActivityView(Da.Shared.ElementHandle item) {
                // Only the handle is carried; the activity itself is looked up by whoever handles
                // the message, so a stale handle reaches the handler unchanged.
                return new Msg.SetTargetActivityView(item);
            }

            public bool IsSetTargetActivityView {
                get { return Tag == 47; }
            }

            /// <summary>
            /// Cases without data are served as shared singletons, so every StartNearCriticalEdit
            /// is the same instance; they carry no state, and handlers should test them with
            /// IsStartNearCriticalEdit or Tag rather than expect a fresh object.
            /// </summary>
            public static Msg StartNearCriticalEdit {
                [CompilationMapping(SourceConstructFlags.UnionCase, 48)]
                get { return _unique_StartNearCriticalEdit; }
            }

            public bool IsStartNearCriticalEdit {
                get { return Tag == 48; }
            }

            /// <summary>
            /// The value comes straight from the slider and is not range-checked here; any bounds
            /// must be enforced by the handler before submit.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 49)]
            public static Msg NewEditNearCritical(double item) {
                return new Msg.EditNearCritical(item);
            }

            public bool IsEditNearCritical {
                get { return Tag == 49; }
            }

            public static Msg CancelNearCriticalEdit {
                [CompilationMapping(SourceConstructFlags.UnionCase, 50)]
                get { return _unique_CancelNearCriticalEdit; }
            }

            public bool IsCancelNearCriticalEdit {
                get { return Tag == 50; }
            }

            public static Msg SubmitNearCriticalEdit {
                [CompilationMapping(SourceConstructFlags.UnionCase, 51)]
                get { return _unique_SubmitNearCriticalEdit; }
            }

            public bool IsSubmitNearCriticalEdit {
                get { return Tag == 51; }
            }

            public static Msg ClearNearCritical {
                [CompilationMapping(SourceConstructFlags.UnionCase, 52)]
                get { return _unique_ClearNearCritical; }
            }

            public bool IsClearNearCritical {
                get { return Tag == 52; }
            }

            // Panes: The user changes the state of a pane by dragging the boundary between two panes
            // and releasing the mouse. That event sends a state update for the affected pane.
            [CompilationMapping(SourceConstructFlags.UnionCase, 53)]
            public static Msg NewUpdatePanes(PaneStates item1, string _setting, Da.Shared.ScreenPaneState _state) {
                // The pane collection, the setting name and the new state travel together so the
                // handler can update one pane by name without rebuilding the rest.
                return new Msg.UpdatePanes(item1, _setting, _state);
            }

            public bool IsUpdatePanes {
                get { return Tag == 53; }
            }

            // Plain setters for state components
            [CompilationMapping(SourceConstructFlags.UnionCase, 54)]
            public static Msg NewUpdateGanttColumns(Da.Shared.GanttColumn[] item) {
                return new Msg.UpdateGanttColumns(item);
            }

            public bool IsUpdateGanttColumns {
                get { return Tag == 54; }
            }

            /// <summary>
            /// The two reanalysis messages carry the same dataset type but have separate tags, so
            /// the handler can tell which user action started the run and finish the matching flow.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 55)]
            public static Msg NewReanalysisCompletedAfterTargetChanged(DelayCalculation.PartitionedDataset item) {
                return new Msg.ReanalysisCompletedAfterTargetChanged(item);
            }

            public bool IsReanalysisCompletedAfterTargetChanged {
                get { return Tag == 55; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 56)]
            public static Msg NewReanalysisCompletedAfterNearCriticalEdit(DelayCalculation.PartitionedDataset item) {
                return new Msg.ReanalysisCompletedAfterNearCriticalEdit(item);
            }

            public bool IsReanalysisCompletedAfterNearCriticalEdit {
                get { return Tag == 56; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 57)]
            public static Msg NewSelectNetworkNode(Da.Shared.NodeClickType item1, int item2) {
                return new Msg.SelectNetworkNode(item1, item2);
            }

            public bool IsSelectNetworkNode {
                get { return Tag == 57; }
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 58)]
            public static Msg NewSetAnnotationPages(Da.Shared.AnnotationPage[] item) {
                return new Msg.SetAnnotationPages(item);
            }

            public bool IsSetAnnotationPages {
                get { return Tag == 58; }
            }

            // From TimelineTopbar Buttons: < (Prev) and > (Next) icons
            public static Msg PrevAnnotationPage {
                [CompilationMapping(SourceConstructFlags.UnionCase, 59)]
                get { return _unique_PrevAnnotationPage; }
            }

            public bool IsPrevAnnotationPage {
                get { return Tag == 59; }
            }

            public static Msg NextAnnotationPage {
                [CompilationMapping(SourceConstructFlags.UnionCase, 60)]
                get { return _unique_NextAnnotationPage; }
            }

            public bool IsNextAnnotationPage {
                get { return Tag == 60; }
            }

            /// <summary>
            /// A value option is used so that "no activity" can be sent without a boxed null; the
            /// handler decides what an empty option means.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 61)]
            public static Msg NewGoToNetworkActivity(FSharpValueOption<int> item) {
                return new Msg.GoToNetworkActivity(item);
            }

            public bool IsGoToNetworkActivity {
                get { return Tag == 61; }
            }

            /// <summary>
            /// Besides the optional activity, the focus behaviour tells the Gantt view how to bring
            /// the activity into view.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 62)]
            public static Msg NewGoToGanttActivity(FSharpValueOption<int> item1, Da.Shared.ActivityFocusBehavior _focusBehavior) {
                return new Msg.GoToGanttActivity(item1, _focusBehavior);
            }

            public bool IsGoToGanttActivity {
                get { return Tag == 62; }
            }

            /// <summary>
            /// The key number selects which of several sort keys is changed; it is passed through
            /// unchecked, so out-of-range numbers reach the handler.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 63)]
            public static Msg NewChangeRevisionSortKey(SyntheticEventKind item1, int _keyNumber, Da.Shared.RevisionKey item3) {
                return new Msg.ChangeRevisionSortKey(item1, _keyNumber, item3);
            }

            public bool IsChangeRevisionSortKey {
                get { return Tag == 63; }
            }

            /// <summary>
            /// Direction changes use their own case so a key can be flipped without resending the
            /// key itself.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 64)]
            public static Msg NewChangeRevisionSortKeyDirection(SyntheticEventKind item1, int _keyNumber, Da.Shared.RevisionKeyDirection item3) {
                return new Msg.ChangeRevisionSortKeyDirection(item1, _keyNumber, item3);
            }

            public bool IsChangeRevisionSortKeyDirection {
                get { return Tag == 64; }
            }

            // Technical messages
            /// Get latest log events from the logger
            public static Msg FlushLogs {
                [CompilationMapping(SourceConstructFlags.UnionCase, 65)]
                get { return _unique_FlushLogs; }
            }

            public bool IsFlushLogs {
                get { return Tag == 65; }
            }

            /// <summary>
            /// Sent after FlushLogs finishes, so the loop can tell a pending flush from a completed
            /// one.
            /// </summary>
            public static Msg FlushLogsCompleted {
                [CompilationMapping(SourceConstructFlags.UnionCase, 66)]
                get { return _unique_FlushLogsCompleted; }
            }

            public bool IsFlushLogsCompleted {
                get { return Tag == 66; }
            }

            public static Msg Exit {
                [CompilationMapping(SourceConstructFlags.UnionCase, 67)]
                get { return _unique_Exit; }
            }

            public bool IsExit {
                get { return Tag == 67; }
            }

            /// <summary>
            /// ShutDown resets the application, unlike Exit, which ends it; the two must stay
            /// distinct cases.
            /// </summary>
            public static Msg ShutDown {
                [CompilationMapping(SourceConstructFlags.UnionCase, 68)]
                get { return _unique_ShutDown; }
            }

            public bool IsShutDown {
                get { return Tag == 68; }
            }

            /// <summary>
            /// The exception is carried whole so the handler can report its message and stack.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 69)]
            public static Msg NewErrorOccurred(Exception item) {
                return new Msg.ErrorOccurred(item);
            }

            public bool IsErrorOccurred {
                get { return Tag == 69; }
            }

            /// <summary>
            /// The sequence is stored as given, not copied here; a lazy sequence is evaluated only
            /// when a handler enumerates it, and an empty one stands for a message with nothing to
            /// do.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 70)]
            public static Msg NewCompoundMsg(IEnumerable<Msg> item) {
                return new Msg.CompoundMsg(item);
            }

            public bool IsCompoundMsg {
                get { return Tag == 70; }
            }

            // Idle doing nothing message
            public static Msg NoOp {
                [CompilationMapping(SourceConstructFlags.UnionCase, 71)]
                get { return _unique_NoOp; }
            }

            public bool IsNoOp {
                get { return Tag == 71; }
            }

            /// <summary>
            /// Tag is the only thing the Is* tests read; each case owns one fixed number, 47
            /// through 71 here, so a new or reordered case must keep these numbers distinct or two
            /// tests will report true for the same message.
            /// </summary>
            public int Tag {
                get { return _tag; }
            }

            /// <summary>
            /// Uses the %+0.8A format, which caps the printed depth for debugger displays of large
            /// nested messages.
            /// </summary>
            internal object __DebugDisplay() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(
                    new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Uses %+A with no depth cap, so printing a CompoundMsg or a large array prints all of
            /// it.
            /// </summary>
            public override string ToString() {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Msg, string>>(
                    new PrintfFormat<FSharpFunc<Msg, string>, Unit, string, string, Msg>("%+A")).Invoke(this);
            }
        }
    }
}
