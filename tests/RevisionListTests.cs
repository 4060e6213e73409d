/*
 * Builds a two-snapshot dataset with lag and duration revisions, runs it through the program's
 * init and update as a dataset-initialised message, and checks the revision rows kept in the
 * model. It also checks how the sort key and direction messages reorder them. Each row's before
 * and after value and floats are read through Row.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Core;
using Primavera.Scheduling;
using Xunit;
using Msg = Da.Program.Msg;

namespace Da.Tests
{
    public class RevisionListTests
    {
        /// <summary>
        /// A .xer file on a round-the-clock calendar: A then B (lag abHours), C then D (lag cdHours),
        /// and E alone, all unstarted; A, B, C, D take 8, 8, 4, 4 hours and E eHours.
        /// </summary>
        static string Xer(XerTestFiles files, int proj, int dataDateHours, int abHours, int cdHours, int eHours)
        {
            // Formats a time the given hours after the Monday midnight base, in the text form the
            // file rows use.
            string H(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");
            // Seven day entries each working 00:00 to 00:00, the round-the-clock working day.
            var days = string.Concat(Enumerable.Range(1, 7).Select(d => $"(0||{d}()((0||0(s|00:00|f|00:00)())))"));
            // A TASK row in the column order of the TASK %F line below: remaining and target hours
            // equal, WBS 1 and calendar 1.
            string task(int id, string code, int hours) => $"%R\t{id}\t{code}\t{code}\tTT_Task\t{hours}\t{proj}\t1\t1\t{hours}";
            // A full file in order: header, then the PROJECT, CALENDAR, PROJWBS, TASK and TASKPRED
            // tables, closed by %E.
            return files.Write($"p{proj}.xer",
                "ERMHDR\t19.12",
                "%T\tPROJECT", "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id",
                $"%R\t{proj}\tP{proj}\t{H(dataDateHours)}\t{H(0)}\t1",
                "%T\tCALENDAR", "%F\tclndr_id\tclndr_name\tday_hr_cnt\tweek_hr_cnt\tmonth_hr_cnt\tyear_hr_cnt\tclndr_data",
                $"%R\t1\tAlways\t24\t168\t720\t8760\t(0||CalendarData()((0||DaysOfWeek()({days}))))",
                "%T\tPROJWBS", "%F\twbs_id\tproj_id\tproj_node_flag\tparent_wbs_id\twbs_short_name\twbs_name",
                $"%R\t1\t{proj}\tY\t\tP{proj}\tProject",
                "%T\tTASK", "%F\ttask_id\ttask_code\ttask_name\ttask_type\tremain_drtn_hr_cnt\tproj_id\twbs_id\tclndr_id\ttarget_drtn_hr_cnt",
                task(1, "A", 8), task(2, "B", 8), task(3, "C", 4), task(4, "D", 4), task(5, "E", eHours),
                "%T\tTASKPRED", "%F\ttask_pred_id\ttask_id\tpred_task_id\tpred_type\tlag_hr_cnt\tproj_id\tpred_proj_id",
                $"%R\t1\t2\t1\tPR_FS\t{abHours}\t{proj}\t{proj}",
                $"%R\t2\t4\t3\tPR_FS\t{cdHours}\t{proj}\t{proj}",
                "%E");
        }

        /// <summary>
        /// Reduces a lag or forecast-duration revision to code, before, after, before float and
        /// after float. Any other kind throws with its type name, so an unexpected revision fails
        /// the test visibly.
        /// </summary>
        static (string, int, int, int, int) Row(ScheduleRevisionProps props) => props.Event switch
        {
            AnnotatedSyntheticEvent.AnnotatedLagChanged lag => (props.Code, lag.Item.@event.before, lag.Item.@event.after, lag.Item.beforeFloat, lag.Item.afterFloat),
            AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged d => (props.Code, d.Item.@event.durationBefore, d.Item.@event.durationAfter, d.Item.beforeFloat, d.Item.afterFloat),
            _ => throw new InvalidOperationException(props.Event.GetType().Name),
        };

        [Fact]
        public void APeriodsLagAndDurationRevisionsAreListedWithTheirFloatsAndSortedByTheModelsKeys()
        {
            using var files = new XerTestFiles();
            // First snapshot: data date 0, both lags 0, E 10 h.
            var first = Xer(files, 1, 0, 0, 0, 10);
            // Second snapshot: data date 1 h, A-B lag 2 h, C-D lag 6 h, E 12 h.
            var second = Xer(files, 2, 1, 2, 6, 12);
            var loaded = DelayCalculation.loadDataset(FSharpValueOption<Encoding>.ValueNone, new[] { first, second }).ResultValue;
            var partitioned = DelayCalculation.partition(DelayCalculation.analyzeStructure(loaded));
            var parameters = new Simulation.SimulationParameters(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), 0);
            var cache = Simulation.simulateDataset(CancellationToken.None, FuncConvert.FromAction<double>(_ => { }), parameters, partitioned);
            // Starts from the program's initial model and applies the dataset-initialised message;
            // Item1 takes the model out of update's returned pair.
            var model = Program.update(Msg.NewDatasetInitialized(TimeSpan.Zero, Guid.Empty, "set", cache, partitioned), Program.init(new Types.ApplicationContext("")).Item1).Item1;

            // The single period's revision rows, held in the model's analysis cache.
            var rows = model.analysis.Value.cache.revisions.rawArrayUnsafe.Single();
            var lag = SyntheticEventKind.LagChangedKind;
            // Keeps the rows of one kind and orders them with the model's current sort keys for
            // that kind.
            ScheduleRevisionProps[] sorted(SyntheticEventKind kind) =>
                TimelineModule.sortRevisions(kind, model.revisionSortKeys, rows.Where(r => r.kind.Equals(kind)).Select(r => r.props));
            // At the period's end (data date 1h) E, 10h to 12h, has 6h of float before (the project
            // finishes at 17h) and 4h after. Then the lags: A-B's 2h moves the finish to 19h with B
            // critical throughout; C-D's 6h leaves D at 15h, 10h of float before and 4h after.
            Assert.Equal(new[] { ("E", 600, 720, 360, 240) }, sorted(SyntheticEventKind.ForecastDurationChangedKind).Select(Row));
            // Lag rows are named "predecessor - successor". Values are minutes, so A-B's lag goes
            // from 0 to 120.
            Assert.Equal(new[] { ("A - B", 0, 120, 0, 0), ("C - D", 0, 360, 600, 240) }, sorted(lag).Select(Row));

            // With key 1 set to Change, C-D (360) sorts before A-B (120).
            model = Program.update(Msg.NewChangeRevisionSortKey(lag, 1, RevisionKey.Change), model).Item1;
            Assert.Equal(new[] { "C - D", "A - B" }, sorted(lag).Select(p => p.Code));
            // Ascending order reverses that.
            model = Program.update(Msg.NewChangeRevisionSortKeyDirection(lag, 1, RevisionKeyDirection.Ascending), model).Item1;
            Assert.Equal(new[] { "A - B", "C - D" }, sorted(lag).Select(p => p.Code));
            // Sorting by FloatBefore, descending, puts C-D (600) before A-B (0).
            model = Program.update(Msg.NewChangeRevisionSortKey(lag, 1, RevisionKey.FloatBefore), model).Item1;
            model = Program.update(Msg.NewChangeRevisionSortKeyDirection(lag, 1, RevisionKeyDirection.Descending), model).Item1;
            Assert.Equal(new[] { "C - D", "A - B" }, sorted(lag).Select(p => p.Code));
        }
    }
}
