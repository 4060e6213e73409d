/*
 * Exports a schedule-delay analysis to Excel workbooks with EPPlus: one overview workbook listing
 * every period, and one workbook per period with a summary sheet, two progress tables and the
 * revision sheets. Each workbook goes through runWorkbook, which checks the export mode, creates
 * the folder, lets a writer fill a fresh package, optionally adds a VBA macro and saves, turning
 * exceptions into an ExportError. Cancellation is polled with the shared token inside the writers,
 * and runWorkbook catches it and returns no error. The per-period writer threads one geometry
 * stack through both progress tables and collects a render error beside runWorkbook's result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Da.Shared;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using UtilFs.Collections;

namespace Da.Report
{
    /// <summary>What the export does with a workbook that is already there: replace it, or stop with FileAlreadyExists.</summary>
    public enum ExportMode
    {
        /// <summary>
        /// An existing workbook at the path is replaced when saved.
        /// </summary>
        Overwrite,
        /// <summary>
        /// runWorkbook returns FileAlreadyExists before touching the folder when the file is
        /// already there.
        /// </summary>
        CreateNew,
    }
}

namespace Da.Report.Export
{
    /// <summary>
    /// The workbook writers: the project overview (writeOverviewWorkbook), one workbook per
    /// period (writePeriodWorkbook) and the progress-table sheets in it (progressTableWriter), and
    /// the export that runs them.
    /// </summary>
    public static partial class Main
    {
        static TypedIndexArray<T> typedIndexArray<T>(T[] items) => new TypedIndexArray<T>(items);

        /// <summary>
        /// Wraps an error as ValueSome; every error return below goes through it, and ValueNone
        /// means success or a cancelled export.
        /// </summary>
        static FSharpValueOption<Core.ExportError> some(Core.ExportError err) => FSharpValueOption<Core.ExportError>.NewValueSome(err);

        /// <summary>The error an exception met while writing a workbook stands for.</summary>
        static Core.ExportError mapException(Exception exn, string path)
        {
            // EPPlus wraps what went wrong when saving.
            if (exn is InvalidOperationException && exn.InnerException != null)
                exn = exn.InnerException;
            // Switch arms are tested in order, so the sharing-violation arm must stay above the
            // plain IOException arm or an in-use file would be reported as a generic write
            // failure; UnauthorizedAccessException is not an IOException and gets its own arm.
            return exn switch
            {
                IOException io when isSharingViolation(io) => Core.ExportError.NewFileInUse(path),
                UnauthorizedAccessException => Core.ExportError.NewAccessDenied(path),
                IOException io => Core.ExportError.NewWriteFailed(io.Message),
                OutOfMemoryException => Core.ExportError.NewOutOfMemory(exn.Message),
                _ => Core.ExportError.NewUnknown(exn.Message),
            };
        }

        /// <summary>
        /// Writes one workbook to path: checks the mode and the folder, lets write fill a new
        /// package, and saves it unless the token was cancelled (then nothing is written and no
        /// error returned: the caller tells a cancelled export by its token).
        /// </summary>
        static FSharpValueOption<Core.ExportError> runWorkbook(string path, bool enableMacros, ExportMode mode, CancellationToken ct, Action<ExcelPackage> write)
        {
            // The existence check runs before the folder is created, so a CreateNew export of an
            // existing file changes nothing on disk.
            if (mode == ExportMode.CreateNew && File.Exists(path))
                return some(Core.ExportError.NewFileAlreadyExists(path));
            try
            {
                // GetFullPath first makes sure a bare file name still yields a folder to pass on;
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            }
            catch (Exception)
            {
                return some(Core.ExportError.NewCouldNotCreateDirectory(Path.GetDirectoryName(path)));
            }
            try
            {
                // The package lives in memory and is disposed on every exit, including the early
                // return on cancellation.
                using var package = new ExcelPackage();
                write(package);
                // The macro is added after write has built all the sheets, and only when macros
                // are on.
                if (enableMacros)
                    addFollowLinkMacro(package);
                // This check covers cancellation that write noticed without throwing: the filled
                // package is dropped unsaved.
                if (ct.IsCancellationRequested)
                    return FSharpValueOption<Core.ExportError>.ValueNone;
                package.SaveAs(new FileInfo(path));
                // Only a completed save reaches this success return.
                return FSharpValueOption<Core.ExportError>.ValueNone;
            }
            catch (OperationCanceledException)
            {
                return FSharpValueOption<Core.ExportError>.ValueNone;
            }
            catch (Exception exn)
            {
                // Any other failure from write, the macro or SaveAs is mapped against the target
                // path.
                return some(mapException(exn, path));
            }
        }

        /// <summary>
        /// With macros, links to other periods are links to their own cell with the target sheet
        /// in the next cell (Revisions.writeAtCompleteDurationCells); this macro follows them to
        /// "Period n" in the same folder.
        /// </summary>
        static void addFollowLinkMacro(ExcelPackage package)
        {
            package.Workbook.CreateVBAProject();
            package.Workbook.CodeModule.Code =
                "Private Sub Workbook_SheetFollowHyperlink(ByVal Sh As Object, ByVal Target As Hyperlink)\r\n" +
                "    Dim sheetName As String, n As String, wb As Workbook\r\n" +
                "    sheetName = Target.Range.Offset(0, 1).Value\r\n" +
                "    If Left(sheetName, 1) <> \"P\" Or InStr(sheetName, \" - \") = 0 Then Exit Sub\r\n" +
                "    n = Mid(sheetName, 2, InStr(sheetName, \" - \") - 2)\r\n" +
                "    Set wb = Workbooks.Open(ThisWorkbook.Path & \"\\Period \" & n & \".xlsm\")\r\n" +
                "    wb.Sheets(sheetName).Activate\r\n" +
                "End Sub\r\n";
        }

        /// <summary>
        /// Sheet names follow "P{n} - {label}", e.g. period 3 and "Summary" give "P3 - Summary";
        /// the overview's HYPERLINK and the macro's parsing both depend on this form.
        /// </summary>
        static ExcelWorksheet addSheet(ExcelPackage package, Core.PeriodData period, string label) =>
            package.Workbook.Worksheets.Add($"P{period.periodNumber} - {label}");

        /// <summary>
        /// Titles go in column C, the column where every table on these sheets starts.
        /// </summary>
        static void setTitle(ExcelWorksheet ws, int row, string text)
        {
            ws.Cells[row, 3].Value = text;
            ws.Cells[row, 3].Style.Font.Size = 14f;
        }

        /// <summary>The target as the texts name it: the target activity, or the project finish.</summary>
        internal static string targetString(Core.PeriodData period) =>
            period.targetActivityId.IsSome ? $"finish of {period.targetActivityId.Value}" : "project finish";

        /// <summary>
        /// One decimal with thousands grouping, e.g. 1234.56 becomes "1,234.6" under a culture that
        /// groups with commas and uses a decimal point.
        /// </summary>
        static string workDays(double days) => days.ToString("#,##0.0");

        // ---- progressTableWriter: a progress table ----

        static readonly (string, string, string)[] progressLegend =
        {
            ("", "Delay", "The activity's working time in the period that was neither recorded delay from another cause nor a gap, in work days. Negative when more was recorded than the activity worked."),
            ("", "Recorded Delay", "Working time in the period the analysis puts down to another cause, in work days."),
            ("", "Gaps", "Working time in the period the activity was not meant to progress (e.g. suspended), in work days."),
            ("", "Timeline", "The period on the activity's calendar: working time (grey), recorded delay (red), gaps (white), and the actual start and finish."),
        };

        /// <summary>
        /// Writes a progress table: per row the activity, its delay, recorded delay and gaps in work
        /// days, its actual dates and its timeline over the period
        /// drawn as bars. Arguments: the workbook paths, the title (ValueNone: by the table), the
        /// table (0: the progress impacts, the rows with delay; 1: every activity in progress), whether
        /// links use the macro (no link here needs it), the geometry arguments to reuse, the plus and minus icons (not
        /// drawn), the period and the sheet.
        /// </summary>
        static FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>> progressTableWriter(
            Dispatcher dispatcher, DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, DpiScale dpiScale, Core.ReportData reportData, CancellationToken ct) =>
            Fn((Core.WorkbookPaths paths) => Fn((FSharpValueOption<string> title) => Fn((int table) => Fn((bool isUsingMacros) =>
            Fn((Stack<GanttControlGeometry.ComputeTileGeometryArgs> geometryArgs) => Fn((Stream plusIcon) => Fn((Stream minusIcon) =>
            Fn((Core.PeriodData period) => Fn((ExcelWorksheet ws) =>
            {
                // Without a title, table 0 is named "Progress Impacts" and any other table
                // "Progress Activities".
                writeProgressTable(partitioned, cache, reportData, paths, title.IsSome ? title.Value : table == 0 ? "Progress Impacts" : "Progress Activities",
                    table, isUsingMacros, geometryArgs, period, ws, ct);
                // F# unit has no instance in C#, so null stands in as the Unit return.
                return (Unit)null;
            })))))))));

        /// <summary>
        /// Writes one row per entry from row 5 down, headers above, then draws each row's bars, and
        /// places the title and legend below the table.
        /// </summary>
        static void writeProgressTable(DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, Core.ReportData reportData, Core.WorkbookPaths paths,
            string title, int table, bool isUsingMacros, Stack<GanttControlGeometry.ComputeTileGeometryArgs> geometryArgs, Core.PeriodData period, ExcelWorksheet ws, CancellationToken ct)
        {
            // Table 0 uses the period's impact entries as they are; any other table takes every
            // full entry and keeps only its inner entry.
            var rows = table == 0 ? period.progressTableEntries : period.fullProgressTableEntries.Select(e => e.entry).ToArray();
            // Dates, calendars and the chart's finish all come from the snapshot after the
            // period's diff.
            var after = partitioned.diffs.rawArrayUnsafe[period.diffId].snapshotAfter;
            // Data rows start at row 5, so the last one is 4 + count, e.g. three entries fill rows
            // 5 to 7 and lastRow is 7.
            var lastRow = 4 + rows.Length;
            // col is passed by ref to createTableHeaders and comes back moved past the header
            // columns.
            var col = 3;
            var daysFormat = FSharpValueOption<string>.NewValueSome("#,##0.0");
            var dateFormat = FSharpValueOption<string>.NewValueSome("dd-MMM-yy HH:mm");
            Revisions.createTableHeaders(ws, ref col, lastRow, new[]
            {
                Tuple.Create(FSharpValueOption<string>.ValueNone, new[]
                {
                    new Revisions.TableHeader { width = 14, name = "Activity ID" },
                    new Revisions.TableHeader { width = 40, name = "Activity Name" },
                    new Revisions.TableHeader { width = 10, name = "Delay", NumberFormat = daysFormat },
                    new Revisions.TableHeader { width = 10, name = "Recorded Delay", NumberFormat = daysFormat },
                    new Revisions.TableHeader { width = 10, name = "Gaps", NumberFormat = daysFormat },
                    new Revisions.TableHeader { width = 16, name = "Actual Start", NumberFormat = dateFormat },
                    new Revisions.TableHeader { width = 16, name = "Actual Finish", NumberFormat = dateFormat },
                }),
                Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { new Revisions.TableHeader { width = 60, name = "Timeline" } }),
            });
            // The column just before where the headers leave col holds the timeline bars and ends
            // the table for the title and legend.
            var timelineCol = col - 1;
            // The args object is reused across calls: popped here, pushed back at the end, so both
            // progress tables of a period share one instance through the stack.
            var args = geometryArgs.Count > 0 ? geometryArgs.Pop() : new GanttControlGeometry.ComputeTileGeometryArgs();
            // The chart spans the period, from the data date before the diff to the one after it.
            args.chartStart = partitioned.diffs.rawArrayUnsafe[period.diffId].snapshotBefore.dataDate;
            args.chartFinish = after.dataDate;
            // 60 * 7 = 420 pixels is the width computeTileGeometry scales the period onto.
            args.widthPx = 60 * 7;
            for (var i = 0; i < rows.Length; i++)
            {
                // Per-row check; the exception unwinds to runWorkbook, which saves nothing.
                ct.ThrowIfCancellationRequested();
                var entry = rows[i];
                var row = 5 + i;
                // Each activity's minutes are converted with its own calendar's conversion
                // factors, looked up through the activity's calendar id in the after snapshot.
                var conv = after.calendarVersion.rawArrayUnsafe[after.activityCalendarId.rawArrayUnsafe[entry.actId]].conversionFactors;
                double days(int minutes) => Helpers.minutesToWorkDays(conv, minutes);
                ws.SetValue(row, 3, entry.code);
                ws.SetValue(row, 4, entry.name);
                ws.SetValue(row, 5, entry.delay);
                ws.SetValue(row, 6, days(entry.stats.TotalDelayMinutes));
                ws.SetValue(row, 7, days(entry.stats.TotalGapSizeInMinutes));
                var timeline = entry.timeline;
                // int.MaxValue marks a missing actual date, which leaves the cell empty; otherwise
                // the date is baseDate plus the minutes, e.g. 90 gives baseDate + 1:30.
                if (timeline.actualStart < int.MaxValue)
                    ws.SetValue(row, 8, timeline.baseDate.AddMinutes(timeline.actualStart));
                if (timeline.actualFinish < int.MaxValue)
                    ws.SetValue(row, 9, timeline.baseDate.AddMinutes(timeline.actualFinish));
                // A fixed row height keeps the bars, which sit at fixed pixel offsets within the
                // row, inside their row.
                ws.Row(row).Height = 18d;
                drawTimeline(ws, args, row, timelineCol, timeline);
            }
            // Returned for the next table of the same period to pop.
            geometryArgs.Push(args);
            // Title and legend go in the row after the last data row, spanning column C to the
            // timeline column.
            Revisions.addTableTitle(period, ws, title, rows.Length, 3, timelineCol, lastRow + 1, 120);
            // The legend's name is the title with spaces turned to underscores, e.g.
            // "Progress_Impacts".
            Revisions.addTableLegend(ws, 600, 120, title.Replace(' ', '_'), lastRow + 1, 3, timelineCol, progressLegend);
        }

        /// <summary>
        /// A header group titled "At-Complete Duration" of seven columns; only the Impact and
        /// Current columns get the day format, the three change columns stay text.
        /// </summary>
        static Tuple<FSharpValueOption<string>, Revisions.TableHeader[]> atCompleteHeaders(FSharpValueOption<string> daysFormat) =>
            Tuple.Create(FSharpValueOption<string>.NewValueSome("At-Complete Duration"), new[]
            {
                new Revisions.TableHeader { width = 9, name = "Impact", NumberFormat = daysFormat },
                new Revisions.TableHeader { width = 24, name = "Previous Change" },
                new Revisions.TableHeader { width = 9, name = "Current", NumberFormat = daysFormat },
                new Revisions.TableHeader { width = 9, name = "Impact", NumberFormat = daysFormat },
                new Revisions.TableHeader { width = 24, name = "Next Change" },
                new Revisions.TableHeader { width = 9, name = "Impact", NumberFormat = daysFormat },
                new Revisions.TableHeader { width = 24, name = "Last Change" },
            });

        /// <summary>Bars in the row's timeline cell: the calendar's working time, then recorded delay and gaps over it.</summary>
        static void drawTimeline(ExcelWorksheet ws, GanttControlGeometry.ComputeTileGeometryArgs args, int row, int col, ActivityTimelineData timeline)
        {
            // Each bar is a borderless solid rectangle; start and finish are mapped to a pixel
            // left and width by the chart's geometry.
            void bar(string name, int start, int finish, System.Drawing.Color color, int top, int height)
            {
                var (left, width) = GanttControlGeometry.computeTileGeometry(args, start, finish);
                // Including the sheet's current drawing count keeps names distinct, e.g. with 12
                // drawings already present a work bar on row 5 is "work5_12".
                var shape = ws.Drawings.AddShape($"{name}{row}_{ws.Drawings.Count}", eShapeStyle.Rect);
                shape.Fill.Style = eFillStyle.SolidFill;
                shape.Fill.Color = color;
                shape.Border.Fill.Style = eFillStyle.NoFill;
                // EPPlus SetPosition takes zero-based row and column, hence the minus ones; top
                // and left are pixel offsets within the cell.
                shape.SetPosition(row - 1, top, col - 1, left);
                shape.SetSize(width, height);
            }
            // Working time is added first so the delay and gap bars, added later, are drawn above
            // it.
            foreach (var w in timeline.workingIntervals)
                bar("work", w.start, w.finish, System.Drawing.Color.FromArgb(217, 217, 217), 6, 12);
            // Gaps are white, so they read as holes cut out of the grey working time; other
            // intervals are red delay.
            foreach (var t in timeline.timelineIntervals)
                bar(t.isGap ? "gap" : "delay", t.start, t.finish, t.isGap ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(192, 80, 77), 6, 12);
            // Actual start and finish become zero-length bars, taller than the others, drawn only
            // when the date falls inside the chart's range.
            foreach (var date in new[] { timeline.actualStart, timeline.actualFinish })
                if (date >= args.chartStart && date < args.chartFinish)
                    bar("actual", date, date, System.Drawing.Color.Black, 3, 18);
        }

        // ---- writeOverviewWorkbook: the project overview ----

        /// <summary>
        /// Writes the overview workbook: one sheet listing every period with its dates, revision
        /// count, impacts, target finishes and the activities on the driving paths at its finish
        /// (at most maxLongestPathFragments of them), each period linked to its workbook.
        /// </summary>
        static FSharpValueOption<Core.ExportError> writeOverviewWorkbook(Dispatcher dispatcher, DelayCalculation.PartitionedDataset partitioned, Core.ReportData reportData, int maxLongestPathFragments,
            bool enableMacros, ExportMode mode, CancellationToken ct, FSharpFunc<int, Unit> reportProgress, Core.WorkbookPaths paths) =>
            writeOverview(partitioned, reportData, maxLongestPathFragments, enableMacros, mode, ct, reportProgress, paths);

        /// <summary>writeOverviewWorkbook's work, which needs no dispatcher: nothing in the overview is rendered.</summary>
        static FSharpValueOption<Core.ExportError> writeOverview(DelayCalculation.PartitionedDataset partitioned, Core.ReportData reportData, int maxLongestPathFragments,
            bool enableMacros, ExportMode mode, CancellationToken ct, FSharpFunc<int, Unit> reportProgress, Core.WorkbookPaths paths) =>
            runWorkbook(paths.OverviewPath, enableMacros, mode, ct, package =>
            {
                // The overview has a single sheet; its title and table also start in column C.
                var ws = package.Workbook.Worksheets.Add("Project Overview");
                var periods = reportData.periods.rawArrayUnsafe;
                var codes = partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;
                setTitle(ws, 2, "Project Overview");
                // The target line is taken from the first period only, and is left out when there
                // are no periods.
                if (periods.Length > 0)
                    ws.Cells[3, 3].Value = $"Target: {targetString(periods[0])}";
                // As in the progress table, data rows run from row 5, so lastRow is 4 + period
                // count.
                var lastRow = 4 + periods.Length;
                var col = 3;
                var daysFormat = FSharpValueOption<string>.NewValueSome("#,##0.0");
                var dateFormat = FSharpValueOption<string>.NewValueSome("dd-MMM-yy HH:mm");
                Revisions.createTableHeaders(ws, ref col, lastRow, new[]
                {
                    Tuple.Create(FSharpValueOption<string>.ValueNone, new[]
                    {
                        new Revisions.TableHeader { width = 10, name = "Period" },
                        new Revisions.TableHeader { width = 16, name = "Start", NumberFormat = dateFormat },
                        new Revisions.TableHeader { width = 16, name = "Finish", NumberFormat = dateFormat },
                        new Revisions.TableHeader { width = 10, name = "Revisions" },
                    }),
                    Tuple.Create(FSharpValueOption<string>.NewValueSome("Impact (days)"), new[]
                    {
                        new Revisions.TableHeader { width = 10, name = "Progress", NumberFormat = daysFormat },
                        new Revisions.TableHeader { width = 10, name = "Revisions", NumberFormat = daysFormat },
                        new Revisions.TableHeader { width = 10, name = "Net", NumberFormat = daysFormat },
                    }),
                    Tuple.Create(FSharpValueOption<string>.NewValueSome("Target Finish"), new[]
                    {
                        new Revisions.TableHeader { width = 16, name = "At Start", NumberFormat = dateFormat },
                        new Revisions.TableHeader { width = 16, name = "At Half-Step", NumberFormat = dateFormat },
                        new Revisions.TableHeader { width = 16, name = "At Finish", NumberFormat = dateFormat },
                    }),
                    Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { new Revisions.TableHeader { width = 80, name = "Driving Activities at Finish" } }),
                });
                // Fills one row per period in report order: link, dates, revision count, the three
                // impacts, the three target finishes and the driving activities.
                for (var i = 0; i < periods.Length; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    var period = periods[i];
                    var row = 5 + i;
                    var link = ws.Cells[row, 3];
                    // An external-workbook HYPERLINK to cell A1 of the period's summary sheet,
                    // which addSheet names "P{n} - Summary".
                    link.Formula = $"HYPERLINK(\"[{paths.GetPeriodPath(period)}]'P{period.periodNumber} - Summary'!A1\",\"Period {period.periodNumber}\")";
                    link.Style.Font.UnderLine = true;
                    ws.SetValue(row, 4, period.periodStart);
                    ws.SetValue(row, 5, period.periodFinish);
                    ws.SetValue(row, 6, period.numScheduleRevisions);
                    ws.SetValue(row, 7, period.progressImpactDays);
                    ws.SetValue(row, 8, period.revisionImpactDays);
                    ws.SetValue(row, 9, period.netImpactDays);
                    ws.SetValue(row, 10, period.targetFinishAtStart);
                    ws.SetValue(row, 11, period.targetFinishAtHalfStep);
                    ws.SetValue(row, 12, period.targetFinishAtFinish);
                    var driving = period.summaryDrivingPaths.atFinish.activities;
                    // At most maxLongestPathFragments codes are listed, with ", …" when some are
                    // cut, e.g. a limit of 3 and five activities give "A, B, C, …".
                    ws.SetValue(row, 13, string.Join(", ", driving.Take(maxLongestPathFragments).Select(a => codes[a])) + (driving.Length > maxLongestPathFragments ? ", …" : ""));
                    // Integer percentage of periods done, e.g. three periods report 33, 66 and
                    // 100; the loop only runs with at least one period, so the division is never
                    // by zero.
                    reportProgress.Invoke(100 * (i + 1) / periods.Length);
                }
            });

        // ---- writePeriodWorkbook: a period's workbook ----

        /// <summary>One revision sheet: its table key, the label its sheet and sidebar link carry, and its writer.</summary>
        sealed record RevisionSheet(Revisions.RevisionTable table, string label, Func<ExcelWorksheet, int> write);

        /// <summary>
        /// Writes a period's workbook: the summary sheet (impacts with the gauge, target finishes,
        /// the revision text and the table legend picture), the two progress tables
        /// (progressTableWriter), and a sheet for each kind of revision the period has; then the
        /// sidebar on every sheet: the table of contents (buildPeriodTableOfContents) and a link to
        /// each revision sheet.
        /// </summary>
        static FSharpValueOption<Core.ExportError> writePeriodWorkbook(Dispatcher dispatcher, DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, DpiScale dpiScale,
            Core.ReportData reportData, bool enableMacros, ExportMode mode,
            FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<Core.PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<ValueTuple<bool, ExcelShape>>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> buildPeriodTableOfContents,
            Revisions.PrecomputedMetadata metadata, byte[] plusIcon, byte[] minusIcon, byte[] periodSummaryTableLegend, CancellationToken ct, FSharpFunc<int, Unit> reportProgress,
            Core.WorkbookPaths paths, Core.PeriodData period)
        {
            // The same path function the overview's links use, so the links reach these files.
            var path = paths.GetPeriodPath(period);
            // Captured by the writer lambda because runWorkbook only returns its own errors; a
            // failed gauge does not stop the workbook.
            FSharpValueOption<Core.ExportError> renderError = FSharpValueOption<Core.ExportError>.ValueNone;
            var result = runWorkbook(path, enableMacros, mode, ct, package =>
            {
                // One measurer for the whole workbook, handed to the revision sheets and to every
                // sidebar link.
                using var textMeasurer = new Core.TextMeasurer(new System.Drawing.Font("Calibri", 11f));
                var summary = addSheet(package, period, "Summary");
                writeSummary(summary, period, periodSummaryTableLegend);
                renderError = writeRevisionGauge(dispatcher, summary, period);
                // Progress is reported at fixed points: 10 after the summary, 40 after the
                // progress tables, 80 after the revision sheets and 100 at the end.
                reportProgress.Invoke(10);

                var progressSheets = new List<ExcelWorksheet>();
                // The builder is applied to the token and paths once; each table call below then
                // supplies title, table, macro flag, geometry stack, icons, period and sheet.
                var writeTable = periodWorksheetBuilder(dispatcher, partitioned, cache, dpiScale, reportData).Invoke(ct).Invoke(paths);
                // Shared by both table calls so the geometry args are allocated once per workbook.
                var geometryArgs = new Stack<GanttControlGeometry.ComputeTileGeometryArgs>();
                // Missing icons become empty streams so the builder always receives streams.
                using var plus = new MemoryStream(plusIcon ?? System.Array.Empty<byte>());
                using var minus = new MemoryStream(minusIcon ?? System.Array.Empty<byte>());
                foreach (var (table, label) in new[] { (0, "Progress Impacts"), (1, "Progress Activities") })
                {
                    var ws = addSheet(package, period, label);
                    writeTable.Invoke(FSharpValueOption<string>.NewValueSome(label)).Invoke(table).Invoke(enableMacros).Invoke(geometryArgs).Invoke(plus).Invoke(minus).Invoke(period).Invoke(ws);
                    progressSheets.Add(ws);
                }
                reportProgress.Invoke(40);

                // For each kept revision sheet: the sheet, the last row its writer returned, first
                // column 3 and the column after the used range.
                var worksheetInfo = new Dictionary<Revisions.RevisionTable, Tuple<ExcelWorksheet, int, int, int>>();
                // The revision sheets are built as a list first; the order of that list is the
                // order of the sheets, the hosts and the sidebar links.
                var sheets = revisionSheets(partitioned, cache, reportData, paths, metadata, enableMacros, textMeasurer, period);
                foreach (var sheet in sheets)
                {
                    ct.ThrowIfCancellationRequested();
                    var ws = addSheet(package, period, sheet.label);
                    var lastRow = sheet.write(ws);
                    // A writer that returns 5 has its sheet deleted and no worksheetInfo entry,
                    // which keeps it out of the hosts and the first-table choice below.
                    if (lastRow == 5)
                    {
                        package.Workbook.Worksheets.Delete(ws);
                        continue;
                    }
                    var lastCol = ws.Dimension.End.Column + 1;
                    worksheetInfo[sheet.table] = Tuple.Create(ws, lastRow, 3, lastCol);
                }
                reportProgress.Invoke(80);

                // The summary and progress sheets host no revision table: a key no sheet has stands for them.
                var noRevisionTable = Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.StructureChangedKind);
                // Sidebar hosts with their sheet index: 0 for the summary, 1 and 2 for the
                // progress tables, and 3 for every revision sheet.
                var hosts = new List<(ExcelWorksheet, int, Revisions.RevisionTable)> { (summary, 0, noRevisionTable), (progressSheets[0], 1, noRevisionTable), (progressSheets[1], 2, noRevisionTable) };
                hosts.AddRange(sheets.Where(s => worksheetInfo.ContainsKey(s.table)).Select(s => (worksheetInfo[s.table].Item1, 3, s.table)));
                var toc = buildPeriodTableOfContents.Invoke(paths);
                // The label of the first kept revision sheet; with none kept, FirstOrDefault gives
                // the default struct value, which is ValueNone.
                var firstTable = sheets.Where(s => worksheetInfo.ContainsKey(s.table)).Select(s => FSharpValueOption<string>.NewValueSome(s.label)).FirstOrDefault();
                foreach (var (ws, sheetIndex, host) in hosts)
                {
                    // One list names the sidebar's shapes (sidebarLink0, 1, ...): the table of contents, then the revision tables.
                    var sidebar = new List<(bool, ExcelShape)>();
                    toc.Invoke(firstTable).Invoke(sheetIndex).Invoke(period).Invoke(period.progressTableEntries.Length).Invoke(period.fullProgressTableEntries.Length).Invoke(sidebar).Invoke(ws);
                    // Reset for each host sheet and shared by all its addSidebarTableLink calls.
                    var firstPresent = new FSharpRef<FSharpValueOption<string>>(FSharpValueOption<string>.ValueNone);
                    foreach (var sheet in sheets)
                        Revisions.addSidebarTableLink(period, textMeasurer, worksheetInfo, firstPresent, ws, host, sidebar, sheet.table, sheet.label);
                    // Positions are set only after every link for the sheet has been added, so the
                    // list order fixes the vertical order.
                    layOutSidebar(ws, sidebar);
                }
                reportProgress.Invoke(100);
            });
            // A write or save error from runWorkbook takes precedence; otherwise the gauge's
            // render error, if any, is returned.
            return result.IsSome ? result : renderError;
        }

        /// <summary>Stacks the sidebar's links down columns A and B, the current sheet's in bold.</summary>
        static void layOutSidebar(ExcelWorksheet ws, List<(bool, ExcelShape)> sidebar)
        {
            // Column A is a narrow margin and column B holds the sidebar.
            ws.Column(1).Width = 2;
            ws.Column(2).Width = 30;
            for (var i = 0; i < sidebar.Count; i++)
            {
                var (isCurrent, shape) = sidebar[i];
                // Pixel offsets from the sheet's top-left: 20 pixels per entry, e.g. the fourth
                // entry (i = 3) sits 64 pixels down and 10 in.
                shape.SetPosition(4 + i * 20, 10);
                if (isCurrent)
                    shape.Font.Bold = true;
            }
        }

        /// <summary>
        /// The summary sheet: the period's range, the near-critical threshold and the target, the
        /// progress, revision and net impacts, the target finishes, the text on the revisions and
        /// the table legend picture.
        /// </summary>
        static void writeSummary(ExcelWorksheet ws, Core.PeriodData period, byte[] legendPicture)
        {
            // The summary writes a fixed block: title in row 2, range in row 3, threshold in row
            // 4, header in row 5, Period Start in row 6 and the three impacts in rows 7 to 9.
            setTitle(ws, 2, $"Period {period.periodNumber} | Summary");
            // The period's range text is the concatenation of its fragments' texts.
            ws.Cells[3, 3].Value = string.Concat(period.rangeFragments.Select(f => f.text));
            ws.Column(3).Width = 24;
            ws.Column(4).Width = 14;
            ws.Column(5).Width = 16;
            // Each impact is paired with the target finish it is shown beside: progress with the
            // half-step finish, revision and net with the finish.
            var rows = new[]
            {
                ("Progress Impact", period.progressImpactDays, period.targetFinishAtHalfStep),
                ("Revision Impact", period.revisionImpactDays, period.targetFinishAtFinish),
                ("Net Impact", period.netImpactDays, period.targetFinishAtFinish),
            };
            // Without a threshold, row 4 stays empty.
            if (period.nearCriticalThreshold.IsSome)
                ws.Cells[4, 3].Value = $"Near-critical threshold: {period.nearCriticalThreshold.Value}";
            ws.Cells[5, 3].Value = $"Target: {targetString(period)}";
            ws.Cells[5, 4].Value = "Days";
            ws.Cells[5, 5].Value = "Target Finish";
            // The Period Start row has only a target finish, no days.
            ws.Cells[6, 3].Value = "Period Start";
            ws.Cells[6, 5].Value = period.targetFinishAtStart;
            for (var i = 0; i < rows.Length; i++)
            {
                var (label, days, finish) = rows[i];
                ws.Cells[7 + i, 3].Value = label;
                ws.Cells[7 + i, 4].Value = days;
                ws.Cells[7 + i, 5].Value = finish;
            }
            ws.Cells[5, 3, 5, 5].Style.Font.Bold = true;
            // Day values in D7:D9 and dates in E6:E9, matching the rows written above.
            ws.Cells[7, 4, 9, 4].Style.Numberformat.Format = "#,##0.0";
            ws.Cells[6, 5, 9, 5].Style.Numberformat.Format = "dd-MMM-yy HH:mm";

            // Math.Round rounds halves to even, e.g. 2.6 gives 3 but 2.5 gives 2.
            var revisionImpact = (int)Math.Round(period.revisionImpactDays);
            // The text receives the signed rounded impact and the unsigned impact in work days,
            // e.g. -3.24 days gives -3 and "3.2".
            var text = Revisions.describeRevisionImpact(period, period.numScheduleRevisions, revisionImpact, targetString(period), workDays(Math.Abs(period.revisionImpactDays)), "");
            // The text fills a merged block C11:H16, wrapped and aligned to the top.
            var textCell = ws.Cells[11, 3, 16, 8];
            textCell.Merge = true;
            textCell.Value = text;
            textCell.Style.WrapText = true;
            textCell.Style.VerticalAlignment = ExcelVerticalAlignment.Top;

            // The legend picture is optional; null or empty bytes skip it.
            if (legendPicture != null && legendPicture.Length > 0)
                addPicture(ws, "summaryTableLegend", legendPicture, 4, 7);
        }

        /// <summary>
        /// The summary sheet's revision gauge, drawn on the period's scale and rendered on the
        /// dispatcher's thread; the error tells if it failed.
        /// </summary>
        static FSharpValueOption<Core.ExportError> writeRevisionGauge(Dispatcher dispatcher, ExcelWorksheet ws, Core.PeriodData period)
        {
            // Renders the gauge to a PNG stream, then places it on the sheet; any failure other
            // than cancellation becomes RenderFailed instead of failing the workbook.
            try
            {
                using var gauge = new MemoryStream();
                // The renderer gets the push-pull scalar and the same rounded revision impact as
                // the summary text, and writes into the stream.
                var renderer = new Revisions.ImpactGaugeRenderer(period.pushPullSummaryScalar, (int)Math.Round(period.revisionImpactDays), gauge);
                (dispatcher ?? Dispatcher.CurrentDispatcher).Invoke(() => renderer.Invoke());
                // The gauge goes at row 7 with column index 5 passed to addPicture.
                addPicture(ws, "revisionImpactGauge", gauge.ToArray(), 7, 5);
            }
            catch (Exception exn) when (exn is not OperationCanceledException)
            {
                // Cancellation is excluded by the filter above so it still reaches runWorkbook and
                // ends the export unsaved.
                return some(Core.ExportError.NewRenderFailed(exn.Message));
            }
            return FSharpValueOption<Core.ExportError>.ValueNone;
        }

        /// <summary>
        /// Places a PNG picture whose top-left is row - 1 (zero-based, i.e. the given sheet row)
        /// and col unchanged as a zero-based column, 10 pixels in; e.g. row 4, col 7 lands in H4.
        /// </summary>
        static void addPicture(ExcelWorksheet ws, string name, byte[] png, int row, int col)
        {
            // The stream is disposed when the method returns, after the image has been read into
            // the drawing.
            using var stream = new MemoryStream(png);
            var picture = ws.Drawings.AddPicture(name, System.Drawing.Image.FromStream(stream));
            picture.SetPosition(row - 1, 0, col, 10);
        }
    }
}
