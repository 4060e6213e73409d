/*
 * Loads a three-snapshot set built with known progress and revisions, then checks the report data
 * built from its analysis. It covers the driving path at a period's finish, which revision kinds
 * get sheets, the summary's threshold and target lines, where an export writes, and the report
 * screen's text. The first file is dropped before ProgramTests.Load drops, stores and analyses the
 * other two. Private writers are reached through reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Da.Report.Export;
using Da.Shared;
using Microsoft.FSharp.Core;
using Xunit;

namespace Da.Tests
{
    public class ReportRevisionsTests
    {
        /// <summary>
        /// Hours after the base day's midnight as XER date text. For example, D(8) is 08:00 that
        /// day and D(104) is 08:00 four days later.
        /// </summary>
        static string D(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Six activities on an 8 h calendar (08:00-16:00 every day): A drives B drives C, D drives
        /// E, F is free. Period 1, Monday 08:00 to Tuesday 08:00: A is done as planned; D→E's lag
        /// is revised from 0 to 16 h and F gets a start-on-or-after Friday 08:00 (and C a new name), so after the
        /// revisions D, E and F finish on Friday 16:00 and drive the project finish. Period 2, to
        /// Wednesday 08:00: B is done as planned, D does not start, E's remaining duration is
        /// revised from 8 to 16 h. Loaded through Program.update.
        /// </summary>
        static Program.Model Load(XerTestFiles files)
        {
            // After each name come the remaining duration, actual start, actual finish, and
            // constraint type and date. a and b carry these for A and B, and e is E's remaining
            // duration. At data date 8, C keeps its name, F has no constraint and D→E has no lag.
            // Later files rename C, constrain F and give that link a 16 h lag.
            string xer(string name, int dataDate, string a, string b, int e) => files.WriteProject(name, 1, D(dataDate), D(8), "Daily\t8\t56\t240\t2920\t" + XerTestFiles.EveryDay("08:00|f|16:00"),
                new[] { "1\tA\tA name\tTT_Task\t" + a, "2\tB\tB name\tTT_Task\t" + b, $"3\tC\tC {(dataDate == 8 ? "name" : "renamed")}\tTT_Task\t8\t\t\t\t", "4\tD\tD name\tTT_Task\t8\t\t\t\t",
                    $"5\tE\tE name\tTT_Task\t{e}\t\t\t\t", "6\tF\tF name\tTT_Task\t8\t\t\t" + (dataDate == 8 ? "\t" : $"CS_MSOA\t{D(104)}") },
                new[] { "1\t2\t1\tPR_FS\t0", "2\t3\t2\tPR_FS\t0", $"3\t5\t4\tPR_FS\t{(dataDate == 8 ? 0 : 16)}" });
            var (todo, done) = ("8\t\t\t\t", $"0\t{D(8)}\t{D(16)}\t\t");
            var model = Program.update(Program.Msg.OpenDataset, Program.init(new Types.ApplicationContext(Path.Combine(files.Folder, "store"))).Item1).Item1;
            // p1, at data date 8, is dropped on its own before Load drops p2 (32) and p3 (56). In
            // p3, B finished between D(32) and D(40).
            model = ProgramTests.Send(model, Program.Msg.NewDatasetManagement(DatasetManagement.Msg.NewDropFiles(new[] { xer("p1.xer", 8, $"8\t{D(8)}\t\t\t", todo, 8) })));
            return ProgramTests.Load(files, model, xer("p2.xer", 32, done, todo, 8), xer("p3.xer", 56, done, $"0\t{D(32)}\t{D(40)}\t\t", 16));
        }

        [Fact]
        public void TheDrivingPathAtFinishIsTheOneAfterTheRevisions()
        {
            using var files = new XerTestFiles();
            var analysis = Load(files).analysis.Value;
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;

            // The two ValueNone arguments leave out the target and threshold text that are passed
            // as "F" and "1 days" further down. Period 0 runs from the first data date to the
            // second.
            var period = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM()).periods.rawArrayUnsafe[0];

            string path(DrivingPathInfo info) => string.Join(", ", info.activities.Select(a => codes[a]));
            Assert.Equal(new DateTime(2026, 1, 9, 16, 0, 0), period.targetFinishAtFinish);
            Assert.Equal("D, E, F", path(period.summaryDrivingPaths.atFinish));
            // At the half-step another path drives, so the finish path is the one after the
            // revisions.
            Assert.NotEqual("D, E, F", path(period.summaryDrivingPaths.atHalfStep));
        }

        // The row writers measure text with Windows Forms, so the sheets' rows are read, not run.
        [Fact]
        public void EveryKindOfRevisionThePeriodReplayedHasItsSheet()
        {
            using var files = new XerTestFiles();
            var analysis = Load(files).analysis.Value;
            var report = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());

            // revisionSheets is private and is invoked through reflection, so the argument array
            // must match its parameters in count and order.
            var sheets = (System.Collections.IEnumerable)typeof(Main).GetMethod("revisionSheets", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { analysis.partitioned,
                analysis.cache, report, null, Revisions.precomputeTableMetadata(analysis.partitioned, report, analysis.cache), false, null, report.periods.rawArrayUnsafe[0] });

            // Finds the name of the static property whose kind has the same Tag.
            string name(SyntheticEventKind kind) => typeof(SyntheticEventKind).GetProperties(BindingFlags.Public | BindingFlags.Static).Single(p => ((SyntheticEventKind)p.GetValue(null)).Tag == kind.Tag).Name;
            var kinds = sheets.Cast<object>().Select(s => s.GetType().GetProperty("table").GetValue(s)).OfType<Revisions.RevisionTable.EventKindTable>().Select(t => name(t.Item)).ToHashSet();
            // Each replayed revision's type name with "Kind" appended matches those property
            // names, so the two sets compare directly.
            var replayed = Simulation.replayedRevisions(analysis.cache.simulations.rawArrayUnsafe[0]).Select(r => r.GetType().Name + "Kind").ToHashSet();
            Assert.Equal(new[] { "ActivityNameChangedKind", "ConstraintChangedKind", "LagChangedKind" }, replayed.Order());
            // Each replayed kind must have a sheet, and the sheets may cover more kinds.
            Assert.Subset(kinds, replayed);
        }

        [Fact]
        public void TheSummarySheetNamesTheNearCriticalThreshold()
        {
            using var files = new XerTestFiles();
            var analysis = Load(files).analysis.Value;
            var report = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.NewValueSome("F"), FSharpValueOption<string>.NewValueSome("1 days"), new ReportDataVM());
            using var package = new OfficeOpenXml.ExcelPackage();
            var ws = package.Workbook.Worksheets.Add("P1 - Summary");

            // writeSummary is private. It writes the first period's summary into the given
            // worksheet.
            typeof(Main).GetMethod("writeSummary", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ws, report.periods.rawArrayUnsafe[0], null });

            // Column 3 holds the threshold text in row 4 and the target text in row 5, as handed
            // to buildReportData.
            Assert.Equal(("Near-critical threshold: 1 days", "Target: finish of F"), (ws.Cells[4, 3].Value, ws.Cells[5, 3].Value));
        }

        [Fact]
        public void AnExportWritesToTheFolderItsViewModelHolds()
        {
            using var files = new XerTestFiles();
            var model = ProgramTests.Send(Load(files), Program.Msg.LaunchGanttExport);
            var folder = Path.Combine(files.Folder, "chosen");

            // What Browse… does once a folder is picked (its dialog is Windows Forms).
            model.ganttExport.Value.vm.ExportPath = folder;
            // ExportGantt takes the folder from the view model, so the files land in the folder
            // set there.
            model = ProgramTests.Send(model, Program.Msg.ExportGantt, m => m.IsOnGanttExportComplete);

            Assert.True(model.ganttExport.Value.outcome.Value.Item.IsNone);
            // p1.xer is among the files written.
            Assert.True(File.Exists(Path.Combine(folder, "p1.xer")));
        }

        [Fact]
        public void TheReportScreenShowsTheChosenSection()
        {
            using var files = new XerTestFiles();
            var model = Load(files);
            var analysis = model.analysis.Value;
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;
            var periods = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM()).periods.rawArrayUnsafe;

            // Renders the current section on every call, so each message's effect shows in the
            // next call.
            string[] lines() => Views.ReportView.sectionText(model, codes, periods).Split(Environment.NewLine);

            // Period 1: the revisions (lag, constraint) move the project finish 2 days; period 2:
            // D's stall and E's longer duration move it 1 day each.
            Assert.Equal("Period 2: 06-Jan-26 08:00 to 07-Jan-26 08:00; progress 1.0, revisions 1.0, net 2.0", lines()[3]);
            // Cumulative series on a date axis turn the lines into running totals labelled by
            // period end. Revisions go 2 then 2+1=3, and net goes 2 then 2+2=4.
            model = ProgramTests.Send(model, Program.Msg.NewSetOverallCurCumChartSeriesMode(CurCumChartSeriesMode.Cumulative));
            model = ProgramTests.Send(model, Program.Msg.NewSetOverallCurCumChartXAxisMode(CurCumChartXAxisMode.Dates));
            Assert.Equal(new[] { "Impacts in calendar days, cumulative", "06-Jan-26 08:00: 05-Jan-26 08:00 to 06-Jan-26 08:00; progress 0.0, revisions 2.0, net 2.0",
                "07-Jan-26 08:00: 06-Jan-26 08:00 to 07-Jan-26 08:00; progress 1.0, revisions 3.0, net 4.0" }, lines()[1..4]);
            // In section 2 the target finish moves a day at the half-step and another by the
            // finish, matching net 2.0.
            model = ProgramTests.Send(model, Program.Msg.NewGoToReportSection(2));
            var period = lines();
            Assert.Equal(("Period 2: 06-Jan-26 08:00 to 07-Jan-26 08:00", "Target finish: 09-Jan-26 16:00 at the start, 10-Jan-26 16:00 at the half-step, 11-Jan-26 16:00 at the finish"), (period[0], period[2]));
            Assert.Equal(new[] { "Schedule revisions: 1", "Progress impacts (delay in work days):", "  B  B name  0.0",
                "Driving paths: at the start D, E, F; at the half-step D, E; at the finish D, E" }, period[4..8]);
        }
    }
}
