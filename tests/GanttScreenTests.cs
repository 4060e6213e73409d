/*
 * Drives the application through Program.update messages over a shared fixture of three snapshots
 * and checks the Gantt screen. The tests cover row and link text, the bounds of row selection,
 * filtering, sorting and WBS grouping, export of whole snapshots, and finding activities.
 * GanttScreenSet writes the weeks as .xer text and loads them once. xUnit's IClassFixture hands
 * that instance to each test, which derives new models from the stored one, and disposes it after
 * the class's tests have run. Models advance by folding messages through update and keeping only
 * each new model.
 */
using System;
using System.IO;
using System.Linq;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;
using Model = Da.Program.Model;
using Msg = Da.Program.Msg;

namespace Da.Tests
{
    /// <summary>
    /// Three weekly snapshots of project 1 (one project id, the same task and relationship ids),
    /// loaded through Program.update: A (W1) then B then E, A then C (lag 0, then 2h) then D then F
    /// (W2), with C SS E and B SS F 4h; at week 2 A is done and D lasts 6h instead of 4h; week 3
    /// has B, C, D done, E under way, F lasting 6h and G (W2) added after E.
    /// </summary>
    public sealed class GanttScreenSet : IDisposable
    {
        /// <summary>
        /// Temporary space for the week files, the application store and the export output; it is
        /// released by Dispose.
        /// </summary>
        public XerTestFiles Files { get; } = new XerTestFiles();
        public Model Model { get; }

        /// <summary>
        /// Whole hours after midnight of the base day, which is also the project's planned start
        /// H(0).
        /// </summary>
        static string H(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Every week uses the same ids: one project with data date H(24 * (week - 1)), so the
        /// snapshots fall a day apart, an all-day calendar, and seven relationships. cLag sets only
        /// the A-&gt;C lag in hours, and withG adds E-&gt;G. Each task row gets target_drtn_hr_cnt
        /// 8 appended, and each relationship row gets proj_id and pred_proj_id 1.
        /// </summary>
        string Week(int week, string[] tasks, int cLag, bool withG) => Files.Write($"week{week}.xer", new[]
            {
                "ERMHDR\t19.12",
                "%T\tPROJECT", "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id\tsched_progress_override",
                $"%R\t1\tP1\t{H(24 * (week - 1))}\t{H(0)}\t1\tN",
                "%T\tCALENDAR", "%F\tclndr_id\tclndr_name\tday_hr_cnt\tweek_hr_cnt\tmonth_hr_cnt\tyear_hr_cnt\tclndr_data",
                "%R\t1\tAlways\t24\t168\t720\t8760\t" + XerTestFiles.EveryDay("00:00|f|00:00"),
                "%T\tPROJWBS", "%F\twbs_id\tproj_id\tproj_node_flag\tparent_wbs_id\twbs_short_name\twbs_name",
                "%R\t1\t1\tY\t\tP1\tProject", "%R\t2\t1\tN\t1\tW1\tFirst", "%R\t3\t1\tN\t1\tW2\tSecond",
                "%T\tTASK",
                "%F\ttask_id\ttask_code\ttask_name\ttask_type\tremain_drtn_hr_cnt\tact_start_date\tact_end_date\tproj_id\twbs_id\tclndr_id\ttarget_drtn_hr_cnt",
            }
            .Concat(tasks.Select(t => $"%R\t{t}\t8"))
            .Concat(new[] { "%T\tTASKPRED", "%F\ttask_pred_id\ttask_id\tpred_task_id\tpred_type\tlag_hr_cnt\tproj_id\tpred_proj_id" })
            .Concat(new[] { "1\t2\t1\tPR_FS\t0", "2\t5\t2\tPR_FS\t0", $"3\t3\t1\tPR_FS\t{cLag}", "4\t4\t3\tPR_FS\t0", "5\t6\t4\tPR_FS\t0", "6\t5\t3\tPR_SS\t0", "7\t6\t2\tPR_SS\t4" }
                .Concat(withG ? new[] { "8\t7\t5\tPR_FS\t0" } : new string[0]).Select(r => $"%R\t{r}\t1\t1"))
            .Append("%E").ToArray());

        /// <summary>
        /// A negative start or finish leaves that date empty; the fixed 1s are proj_id and
        /// clndr_id, and Week appends the target duration.
        /// </summary>
        static string Task(int id, string code, string name, int remaining, int start, int finish, int wbs) =>
            $"{id}\t{code}\t{name}\tTT_Task\t{remaining}\t{(start < 0 ? "" : H(start))}\t{(finish < 0 ? "" : H(finish))}\t1\t{wbs}\t1";

        public GanttScreenSet()
        {
            // Nothing has started yet, and A->C has no lag.
            var week1 = Week(1, new[]
            {
                Task(1, "A", "Design", 8, -1, -1, 2), Task(2, "B", "Build", 16, -1, -1, 2), Task(3, "C", "Order", 8, -1, -1, 3),
                Task(4, "D", "Deliver", 4, -1, -1, 3), Task(5, "E", "Test", 8, -1, -1, 2), Task(6, "F", "Fit", 4, -1, -1, 3),
            }, 0, false);
            // A is recorded as done in its first 8 hours, D's remaining time rises to 6h and the
            // A->C lag to 2h.
            var week2 = Week(2, new[]
            {
                Task(1, "A", "Design", 0, 0, 8, 2), Task(2, "B", "Build", 16, -1, -1, 2), Task(3, "C", "Order", 8, -1, -1, 3),
                Task(4, "D", "Deliver", 6, -1, -1, 3), Task(5, "E", "Test", 8, -1, -1, 2), Task(6, "F", "Fit", 4, -1, -1, 3),
            }, 2, false);
            // B, C and D are done, E started at H(40) with 4h left, F now needs 6h, and G appears
            // together with E->G.
            var week3 = Week(3, new[]
            {
                Task(1, "A", "Design", 0, 0, 8, 2), Task(2, "B", "Build", 0, 24, 40, 2), Task(3, "C", "Order", 0, 26, 34, 3),
                Task(4, "D", "Deliver", 0, 34, 40, 3), Task(5, "E", "Test", 4, 40, -1, 2), Task(6, "F", "Fit", 6, -1, -1, 3),
                Task(7, "G", "Handover", 8, -1, -1, 3),
            }, 2, true);
            // The store sits in the temporary folder; init and update return a model and a
            // command, and only the model is kept.
            var model = Program.update(Msg.OpenDataset, Program.init(new Types.ApplicationContext(Path.Combine(Files.Folder, "store"))).Item1).Item1;
            // The first week goes in as a dropped file before the other two are loaded through
            // ProgramTests.Load.
            model = ProgramTests.Send(model, Msg.NewDatasetManagement(DatasetManagement.Msg.NewDropFiles(new[] { week1 })));
            Model = ProgramTests.Load(Files, model, week2, week3);
        }

        public void Dispose() => Files.Dispose();
    }

    public class GanttScreenTests : IClassFixture<GanttScreenSet>
    {
        readonly GanttScreenSet set;

        public GanttScreenTests(GanttScreenSet set) => this.set = set;

        /// <summary>The set on the Gantt screen with the second period picked in the timeline.</summary>
        Model AtPeriod2(params Msg[] msgs)
        {
            // Picks timeline node 1, the second period, using the Nearest offset mode.
            var model = Program.update(Msg.NewSelectTimelineNode(FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>>.NewValueSome(
                new SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>(
                    FSharpValueOption<int>.NewValueSome(1), true, 0, Controls.SuperListBoxSelectionOffsetMode.Nearest))), set.Model).Item1;
            model = Program.update(Msg.NewSelectScreen(Screen.Gantt), model).Item1;
            // Any extra messages are applied in order once the Gantt screen is showing.
            return msgs.Aggregate(model, (m, msg) => Program.update(msg, m).Item1);
        }

        /// <summary>
        /// WBS header lines carry a negative activity id and print as |; activity lines print their
        /// first word, the code.
        /// </summary>
        static string Codes(Model model) => string.Join(" ", Gantt.shownLines(model).Select(l => l.activityId < 0 ? "|" : l.text.Split(' ')[0]));

        /// <summary>
        /// Folds update over the messages in order, keeping only each new model.
        /// </summary>
        static Model Send(Model model, params Msg[] msgs) => msgs.Aggregate(model, (m, msg) => Program.update(msg, m).Item1);

        [Fact]
        public void TheGanttListsThePeriodsActivitiesWithTheirLinksAndDownAndUpStopAtItsEnds()
        {
            // With no period picked nothing is listed, so moving down selects no row.
            Assert.Empty(Gantt.shownLines(set.Model));
            Assert.True(Send(set.Model, Msg.GanttMoveSelectionDown).ganttSelectedRow.IsNone);

            // Ungrouped, period 2 lists all seven activities, G included, in ascending code order.
            var model = AtPeriod2(Msg.NewSetGanttIsGroupedByWbs(false));
            var lines = Gantt.shownLines(model);
            Assert.Equal("A B C D E F G", Codes(model));
            // B starts at the period's data date and runs its 16 hours on the all-day calendar.
            // Its link from A, done by then, is only a driving date, while E FS is critical.
            Assert.Equal("B  Build  2026-01-06 00:00  2026-01-06 16:00  float 0h  in: A FS driving date only  out: E FS critical, F SS driving date only", lines[1].text);
            Assert.EndsWith("float 6h  in: C FS driving  out: F FS driving", lines[3].text);
            // G exists only in week 3, so E->G shows as not existing on E's row, and G's own row
            // has no dates or float.
            Assert.EndsWith("out: G FS not existing", lines[4].text);
            Assert.Equal("G  Handover  -  -  float -  in: E FS not existing  out: ", lines[6].text);

            // Twelve steps each way overrun both ends; the selection stops at the last row (6) and
            // at the first (0).
            model = Send(model, Enumerable.Repeat(Msg.GanttMoveSelectionDown, 12).ToArray());
            Assert.Equal(6, model.ganttSelectedRow.Value);
            model = Send(model, Enumerable.Repeat(Msg.GanttMoveSelectionUp, 12).ToArray());
            Assert.Equal(0, model.ganttSelectedRow.Value);
        }

        [Fact]
        public void TheRowsShownAreFilteredSortedAndGroupedAsTheOptionsSay()
        {
            // Each call rebuilds period 2 ungrouped with filtering on, sets whether all filters
            // must match, and activates the given filters.
            string filtered(bool all, params Gantt.BuiltInActivityFilter[] filters) => Codes(AtPeriod2(
                new[] { Msg.NewSetGanttIsGroupedByWbs(false), Msg.NewSetGanttIsFilteringEnabled(true), Msg.NewSetGanttMustAllFiltersMatch(all) }
                    .Concat(filters.Select(f => Msg.NewSetGanttFilterIsActive(f, true))).ToArray()));
            Assert.Equal("B E", filtered(false, Gantt.BuiltInActivityFilter.Critical));
            Assert.Equal("A", filtered(false, Gantt.BuiltInActivityFilter.Complete));
            // G, having no dates, falls under neither Critical nor NonCritical.
            Assert.Equal("C D F", filtered(false, Gantt.BuiltInActivityFilter.NonCritical));
            // No activity is both critical and complete, so requiring all filters leaves nothing;
            // with any filter allowed, the union keeps the sort order.
            Assert.Equal("", filtered(true, Gantt.BuiltInActivityFilter.Critical, Gantt.BuiltInActivityFilter.Complete));
            Assert.Equal("A B E", filtered(false, Gantt.BuiltInActivityFilter.Critical, Gantt.BuiltInActivityFilter.Complete));

            Assert.Equal("G F E D C B A", Codes(AtPeriod2(Msg.NewSetGanttIsGroupedByWbs(false), Msg.NewSetGanttSortFieldIsAscending(false))));
            var grouped = AtPeriod2();
            // Grouping by WBS puts a header before each node's activities: W1 holds A, B and E,
            // and W2 holds C, D, F and G.
            Assert.Equal("| A B E | C D F G", Codes(grouped));
            Assert.Equal(new[] { "W1 First", "W2 Second" }, Gantt.shownLines(grouped).Where(l => l.activityId < 0).Select(l => l.text));
            // Collapsing everything leaves only the two headers; expanding restores every row.
            Assert.Equal("| |", Codes(Send(grouped, Msg.GanttCollapseAll)));
            Assert.Equal("| A B E | C D F G", Codes(Send(grouped, Msg.GanttCollapseAll, Msg.GanttExpandAll)));
        }

        [Fact]
        public void TheScheduleExportWritesEachSnapshotWholeToAFileNamedAfterItsSource()
        {
            // Export output goes to a fresh folder inside the fixture's temporary space.
            var folder = Path.Combine(set.Files.Folder, "out");
            var model = Send(set.Model, Msg.LaunchGanttExport);
            // The export state is copied with the new folder, then ExportGantt is sent together
            // with a test for the OnGanttExportComplete message.
            model = ProgramTests.Send(model with { ganttExport = FSharpValueOption<Program.ExportState<Gantt.ExportError>>.NewValueSome(model.ganttExport.Value with { folder = folder }) },
                Msg.ExportGantt, m => m.IsOnGanttExportComplete);

            var outcome = model.ganttExport.Value.outcome.Value;
            // The outcome is case tag 1 and carries no error value.
            Assert.True(outcome.Tag == 1 && outcome.Item.IsNone);
            // Each output file takes its source week's name and parses to exactly one schedule.
            var written = new[] { "week1.xer", "week2.xer", "week3.xer" }.Select(f => Assert.Single(XerScheduleTests.Parse(Path.Combine(folder, f)))).ToArray();
            // Whole snapshots are written, with G and its relationship only in week 3.
            Assert.Equal(new[] { 6, 6, 7 }, written.Select(s => s.Activities.rawArrayUnsafe.Length));
            Assert.Equal(new[] { 7, 7, 8 }, written.Select(s => s.Relationships.rawArrayUnsafe.Length));
            // Hours come back as minutes: the A->C lag of 0, 2 and 2 hours, and D's remaining 4, 6
            // and 0 hours.
            Assert.Equal(new[] { 0, 120, 120 }, written.Select(s => s.Relationships.rawArrayUnsafe.Single(r => r.Id == 3).Lag));
            Assert.Equal(new[] { 240, 360, 0 }, written.Select(s => s.Activities.rawArrayUnsafe.Single(a => a.Code == "D").RemainingDuration));
        }

        [Fact]
        public void FindingAnActivitySelectsAndShowsItsRowWithItsRelationshipsOrItsRevisions()
        {
            // Find runs with every group collapsed; the text fit matches F's name, Fit, despite
            // the different case.
            var model = AtPeriod2(Msg.GanttCollapseAll, Msg.NewSetIsFindActive(true, false), Msg.NewFindActivity(new FindActivityArgs("fit")));

            var lines = Gantt.shownLines(model);
            // The found id 5 is also the activity of the selected row, so finding brings the row
            // back into view.
            Assert.Equal(5, model.activityToFind.Value.id);
            Assert.Equal(5, lines[model.ganttSelectedRow.Value].activityId);
            // The details show F's incoming links by default: B SS and D FS.
            Assert.Equal(new[] { "from B SS driving date only", "from D FS driving" }, Gantt.selectedDetails(model, lines).Select(d => d.text));
            model = Send(model, Msg.NewGanttChangeSelectedActivitySubView(SelectedActivityDetailsSubView.Revisions));
            // The Revisions subview lists F's duration change from 4h to 6h made in week 3.
            Assert.Equal(new[] { "ForecastDurationChanged: F" }, Gantt.selectedDetails(model, lines).Select(d => d.text));

            // A relationship's activity is selected through SelectActivity; text no activity holds finds none.
            model = Send(model, Msg.NewSelectActivity(new SelectActivityArgs(3, ActivityFocusBehavior.ScrollIntoView)));
            // Selecting activity 3 moves the row selection onto D; the row is read from the lines
            // built earlier.
            Assert.Equal(3, lines[model.ganttSelectedRow.Value].activityId);
            // Text that matches no activity leaves no find target.
            Assert.True(Send(model, Msg.NewFindActivity(new FindActivityArgs("zzz"))).activityToFind.IsNone);
            // An activity the period adds is found by its name too.
            Assert.Equal(6, Send(model, Msg.NewFindActivity(new FindActivityArgs("hand"))).activityToFind.Value.id);
        }
    }
}
