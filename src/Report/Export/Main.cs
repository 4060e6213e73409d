/*
 * Helpers for the report export: adapters over curried F# functions, export thunks for each
 * workbook, and error helpers. The adapters narrow a table writer's two Stream parameters to
 * MemoryStream, one curried step at a time. exportProjectOverview and exportPeriodDataset wrap
 * workbook writing in Unit thunks that return an optional ExportError. On failure, each thunk
 * cancels the shared linked CancellationTokenSource so that exports watching its token can stop.
 * DirectoryWorkbookPaths roots every output file in one directory, and the remaining helpers
 * classify IOExceptions, map error tags to retry values and convert option types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Dapper;
using Da.Views;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using OfficeOpenXml.DataValidation;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table.PivotTable;
using Primavera;
namespace Da.Report.Export;

public static partial class Main
{
    internal sealed partial class TitledMemoryStreamAdapter : FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>
    {
        /// <summary>
        /// writeTable takes Stream arguments while this adapter exposes MemoryStream ones; a
        /// MemoryStream is a Stream, so values passed to the adapter can flow into writeTable
        /// unchanged.
        /// </summary>
        internal TitledMemoryStreamAdapter(FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writeTable)
        {
            this.writeTable = writeTable;
        }

        public override FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>> Invoke(FSharpValueOption<string> title)
        {
            // Only the title argument is applied here; the rest of the curried arguments are
            // handed on to MemoryStreamAdapter.
            return new MemoryStreamAdapter(writeTable.Invoke(title));
        }
    }

    /// <summary>
    /// Narrows the stream parameters from Stream to MemoryStream for each WorkbookPaths value. The
    /// paths argument is applied first, then the result is wrapped in TitledMemoryStreamAdapter.
    /// </summary>
    static FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>> adaptWorkbookPaths(
        FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>> buildForPaths)
    {
        // Each call with a WorkbookPaths value applies buildForPaths to it immediately and wraps
        // the resulting function, so the remaining arguments can still be supplied later one at a
        // time.
        return FuncConvert.FromFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>>(paths =>
            new TitledMemoryStreamAdapter(buildForPaths.Invoke(paths)));
    }

    /// <summary>
    /// Produces a curried builder: after the token, paths, title and the remaining arguments are
    /// supplied, it ends in a call into the function progressTableWriter returned, and that call
    /// fills the given ExcelWorksheet.
    /// </summary>
    static FSharpFunc<CancellationToken, FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>>> periodWorksheetBuilder(
        Dispatcher dispatcher,
        DelayCalculation.PartitionedDataset partitioned,
        DelayCalculation.ScheduleInputsOutputsCache inputsOutputsCache,
        DpiScale dpiScale,
        Core.ReportData reportData)
    {
        // The cancellation token is taken before the workbook paths, so the token that is passed
        // in reaches progressTableWriter together with the fixed report inputs.
        return FuncConvert.FromFunc<CancellationToken, FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>>>(ct =>
            adaptWorkbookPaths(progressTableWriter(dispatcher, partitioned, inputsOutputsCache, dpiScale, reportData, ct)));
    }

    /// <summary>
    /// An IOException's HResult carries a Win32 error code in its low 16 bits; 32 is the Win32
    /// sharing-violation code.
    /// </summary>
    static bool isSharingViolation(Exception exn)
    {
        if (exn is IOException io)
        {
            // Example: HResult 0x80070020 masked with 0xFFFF gives 0x20, which is 32, so the
            // result is true. Any other low word gives false.
            return (io.HResult & 0xFFFF) == 32;
        }
        // Exceptions that are not IOExceptions are never treated as sharing violations, even if
        // their HResult matches.
        return false;
    }

    internal sealed partial class PercentProgressReporter : FSharpFunc<int, Unit>
    {
        /// <summary>
        /// Receives whole-number percentages for the whole export.
        /// </summary>
        public FSharpFunc<int, Unit> reportProgressPercent;
        /// <summary>
        /// A dictionary shared across reporters and keyed by an int index; exportProjectOverview
        /// uses index 0 and each period export uses its periodNumber.
        /// </summary>
        public Dictionary<int, double> percentCompleteByFuncIndex;
        /// <summary>
        /// progressStart and progressSpan give the part of the overall progress range assigned to
        /// this group of exports.
        /// </summary>
        public double progressStart;
        public double progressSpan;
        public int index;

        internal PercentProgressReporter(FSharpFunc<int, Unit> reportProgressPercent, Dictionary<int, double> percentCompleteByFuncIndex, double progressStart, double progressSpan, int index)
        {
            this.reportProgressPercent = reportProgressPercent;
            this.percentCompleteByFuncIndex = percentCompleteByFuncIndex;
            this.progressStart = progressStart;
            this.progressSpan = progressSpan;
            this.index = index;
        }
    }

    /// <summary>
    /// Implements Core.WorkbookPaths explicitly, so these paths are reachable only through that
    /// interface.
    /// </summary>
    internal sealed class DirectoryWorkbookPaths : Core.WorkbookPaths
    {
        public bool enableMacros;
        public string directory;

        /// <summary>
        /// The file name comes from projectOverviewFileName and depends on enableMacros; the folder
        /// is always the configured directory.
        /// </summary>
        string Core.WorkbookPaths.OverviewPath => Path.Combine(directory, projectOverviewFileName(enableMacros));

        string Core.WorkbookPaths.GetPeriodPath(Core.PeriodData periodData) => Path.Combine(directory, getPeriodFileName(enableMacros, periodData));

        /// <summary>
        /// The legend file name is fixed and ignores enableMacros.
        /// </summary>
        string Core.WorkbookPaths.ProgressTablesLegendPath => Path.Combine(directory, "Progress Tables Legend.xlsx");
    }

    static FSharpFunc<Unit, FSharpValueOption<Core.ExportError>> exportProjectOverview(
        Dispatcher dispatcher,
        FSharpFunc<int, Unit> reportProgressPercent,
        DelayCalculation.PartitionedDataset partitioned,
        Core.ReportData reportData,
        int maxLongestPathFragments,
        bool enableMacros,
        ExportMode mode,
        Dictionary<int, double> percentCompleteByFuncIndex,
        double progressStart,
        double progressSpan,
        CancellationTokenSource linkedCts,
        Core.WorkbookPaths workbookPaths)
    {
        // The thunk delays all work until it is invoked, so several exports can be prepared first
        // and run later.
        return FuncConvert.FromFunc<Unit, FSharpValueOption<Core.ExportError>>(_ =>
          {
              // The overview reports progress under index 0 and honours the token of the linked
              // source, which other failing exports may cancel.
              var result = writeOverviewWorkbook(dispatcher,
                                 partitioned,
                                 reportData,
                                 maxLongestPathFragments,
                                 enableMacros,
                                 mode,
                                 linkedCts.Token,
                                 stepProgressReporter(reportProgressPercent, percentCompleteByFuncIndex, progressStart, progressSpan, 0),
                                 workbookPaths);
              // A ValueNone result means success, and the thunk falls through to return ValueNone.
              if (!result.IsSome)
              {

              }
              else
              {
                  var err = result.Value;
                  // Cancelling here signals every export that shares linkedCts, so a single
                  // failure stops the rest; the error is still returned to the caller.
                  linkedCts.Cancel();
                  return FSharpValueOption<Core.ExportError>.NewValueSome(err);
              }

              return FSharpValueOption<Core.ExportError>.ValueNone;
          });
    }

    static FSharpFunc<Unit, FSharpValueOption<Core.ExportError>> exportPeriodDataset(
        Dispatcher dispatcher,
        FSharpFunc<int, Unit> reportProgressPercent,
        DelayCalculation.PartitionedDataset partitioned,
        DelayCalculation.ScheduleInputsOutputsCache inputsOutputsCache,
        DpiScale dpiScale,
        Core.ReportData reportData,
        bool enableMacros,
        ExportMode mode,
        FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<Core.PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<ValueTuple<bool, ExcelShape>>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> buildPeriodTableOfContents,
        Revisions.PrecomputedMetadata metadata,
        byte[] plusIcon,
        byte[] minusIcon,
        byte[] periodSummaryTableLegend,
        Dictionary<int, double> percentCompleteByFuncIndex,
        double progressStart,
        double progressSpan,
        CancellationTokenSource linkedCts,
        Core.WorkbookPaths workbookPaths,
        Core.PeriodData period)
    {
        // Like the overview thunk, this defers writePeriodWorkbook until invoked with unit.
        return FuncConvert.FromFunc<Unit, FSharpValueOption<Core.ExportError>>(_ =>
        {
            // Progress for a period is reported under that period's periodNumber, keeping its
            // entry in percentCompleteByFuncIndex separate from the overview's index 0 when
            // periodNumber is not 0.
            var result = writePeriodWorkbook(dispatcher,
                                   partitioned,
                                   inputsOutputsCache,
                                   dpiScale,
                                   reportData,
                                   enableMacros,
                                   mode,
                                   buildPeriodTableOfContents,
                                   metadata,
                                   plusIcon,
                                   minusIcon,
                                   periodSummaryTableLegend,
                                   linkedCts.Token,
                                   stepProgressReporter(reportProgressPercent, percentCompleteByFuncIndex, progressStart, progressSpan, period.periodNumber),
                                   workbookPaths,
                                   period);
            if (!result.IsSome)
            {

            }
            else
            {
                var err = result.Value;
                // As with the overview, a failed period cancels the shared source before its error
                // is returned.
                linkedCts.Cancel();
                return FSharpValueOption<Core.ExportError>.NewValueSome(err);
            }

            return FSharpValueOption<Core.ExportError>.ValueNone;
        });
    }

    /// <summary>
    /// F# represents the unit value as null, so invoking with null runs the thunk.
    /// </summary>
    static FSharpValueOption<Core.ExportError> exportIndividualChecked(FSharpFunc<Unit, FSharpValueOption<Core.ExportError>> func) => func.Invoke(null);

    /// <summary>
    /// Maps the ExportError union case tag to an int: tag 2 gives 1, tags 4 and 5 give 2, tag 3
    /// gives 3, tag 6 gives 4, and every other tag gives 0.
    /// </summary>
    static int mapToRetryInterval(Core.ExportError err)
    {
        switch (err.Tag)
        {
            case 2:
                return 1;
            case 4:
            case 5:
                return 2;
            case 3:
                return 3;
            case 6:
                return 4;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Converts the struct ValueOption into a reference FSharpOption, keeping Some or None and the
    /// contained error.
    /// </summary>
    static FSharpOption<Core.ExportError> mapExportErrorOption(FSharpValueOption<Core.ExportError> error) => UtilFs.ValueOption.toOption(error);
}
