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
        static string D(int hours) => new DateTime(2026, 1, 5).AddHours(hours).ToString("yyyy-MM-dd HH:mm");

        /// <summary>
        /// Six activities on an 8 h calendar (08:00-16:00 every day) from Monday 08:00 to Tuesday
        /// 08:00: A drives B drives C, D drives E, F is free. A is done as planned; D→E's lag is
        /// revised from 0 to 16 h and F gets a start-on-or-after Friday 08:00, so after the
        /// revisions D, E and F finish on Friday 16:00 and drive the project finish.
        /// Loaded through Program.update.
        /// </summary>
        static Program.Model Load(XerTestFiles files)
        {
            string xer(string name, int dataDate, int lag, string a, string f) => files.WriteProject(name, 1, D(dataDate), D(8), "Daily\t8\t56\t240\t2920\t" + XerTestFiles.EveryDay("08:00|f|16:00"),
                new[] { "1\tA\tA name\tTT_Task\t" + a, "2\tB\tB name\tTT_Task\t8\t\t\t\t", "3\tC\tC name\tTT_Task\t8\t\t\t\t", "4\tD\tD name\tTT_Task\t8\t\t\t\t", "5\tE\tE name\tTT_Task\t8\t\t\t\t", "6\tF\tF name\tTT_Task\t8\t\t\t" + f },
                new[] { "1\t2\t1\tPR_FS\t0", "2\t3\t2\tPR_FS\t0", $"3\t5\t4\tPR_FS\t{lag}" });
            return ProgramTests.Load(files, Program.init(new Types.ApplicationContext(Path.Combine(files.Folder, "store"))).Item1,
                xer("before.xer", 8, 0, $"8\t{D(8)}\t\t\t", "\t"), xer("after.xer", 32, 16, $"0\t{D(8)}\t{D(16)}\t\t", $"CS_MSOA\t{D(104)}"));
        }

        [Fact]
        public void TheDrivingPathAtFinishIsTheOneAfterTheRevisions()
        {
            using var files = new XerTestFiles();
            var analysis = Load(files).analysis.Value;
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;

            var period = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM()).periods.rawArrayUnsafe.Single();

            string path(DrivingPathInfo info) => string.Join(", ", info.activities.Select(a => codes[a]));
            Assert.Equal(new DateTime(2026, 1, 9, 16, 0, 0), period.targetFinishAtFinish);
            Assert.Equal("D, E, F", path(period.summaryDrivingPaths.atFinish));
            Assert.NotEqual("D, E, F", path(period.summaryDrivingPaths.atHalfStep));
        }

        // The row writers measure text with Windows Forms, so the sheets' rows are read, not run.
        [Fact]
        public void EveryKindOfRevisionThePeriodReplayedHasItsSheet()
        {
            using var files = new XerTestFiles();
            var analysis = Load(files).analysis.Value;
            var report = Main.buildReportData(analysis.partitioned, analysis.cache, FSharpValueOption<string>.ValueNone, FSharpValueOption<string>.ValueNone, new ReportDataVM());

            var sheets = (System.Collections.IEnumerable)typeof(Main).GetMethod("revisionSheets", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { analysis.partitioned,
                analysis.cache, report, null, Revisions.precomputeTableMetadata(analysis.partitioned, report, analysis.cache), false, null, report.periods.rawArrayUnsafe.Single() });

            string name(SyntheticEventKind kind) => typeof(SyntheticEventKind).GetProperties(BindingFlags.Public | BindingFlags.Static).Single(p => ((SyntheticEventKind)p.GetValue(null)).Tag == kind.Tag).Name;
            var kinds = sheets.Cast<object>().Select(s => s.GetType().GetProperty("table").GetValue(s)).OfType<Revisions.RevisionTable.EventKindTable>().Select(t => name(t.Item)).ToHashSet();
            var replayed = Simulation.replayedRevisions(analysis.cache.simulations.rawArrayUnsafe[0]).Select(r => r.GetType().Name + "Kind").ToHashSet();
            Assert.Equal(new[] { "ConstraintChangedKind", "LagChangedKind" }, replayed.Order());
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

            typeof(Main).GetMethod("writeSummary", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { ws, report.periods.rawArrayUnsafe.Single(), null });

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
            model = ProgramTests.Send(model, Program.Msg.ExportGantt, m => m.IsOnGanttExportComplete);

            Assert.True(model.ganttExport.Value.outcome.Value.Item.IsNone);
            Assert.True(File.Exists(Path.Combine(folder, "weeks.xer")));
        }
    }
}
