/*
 * Adapts curried F# functions and progress reporting for the export. MemoryStreamAdapter lets a
 * curried writer that takes Stream arguments be passed where MemoryStream arguments are expected,
 * and it forwards each argument unchanged. PercentProgressReporter merges the percentages of
 * several export steps, kept in one shared dictionary, into a single overall percent. The
 * remaining helpers build workbook file names, whose extension depends on whether macros are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;

namespace Da.Report.Export
{
    public static partial class Main
    {
        internal sealed partial class TitledMemoryStreamAdapter
        {
            internal FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> writeTable;
        }

        /// <summary>Presents a function over Stream arguments as one over MemoryStream arguments.</summary>
        internal sealed class MemoryStreamAdapter : FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>
        {
            readonly FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>> f;

            internal MemoryStreamAdapter(FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>> f)
            {
                this.f = f;
            }

            /// <summary>
            /// Returns nested closures that collect the bool, stack and two MemoryStreams. The
            /// wrapped f is first invoked only once s2 arrives, with every argument passed through
            /// as is, because a MemoryStream is a Stream. What f returns still expects the
            /// PeriodData and worksheet, so the adapter's last two stages are f's own.
            /// </summary>
            public override FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<MemoryStream, FSharpFunc<MemoryStream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>> Invoke(int n) =>
                Fn((bool b) => Fn((Stack<GanttControlGeometry.ComputeTileGeometryArgs> stack) => Fn((MemoryStream s1) => Fn((MemoryStream s2) =>
                    f.Invoke(n).Invoke(b).Invoke(stack).Invoke(s1).Invoke(s2)))));
        }

        /// <summary>
        /// Wraps a delegate as an F# function value, so lambdas can be nested into curried
        /// FSharpFunc chains.
        /// </summary>
        static FSharpFunc<A, B> Fn<A, B>(Func<A, B> f) => FuncConvert.FromFunc(f);

        internal sealed partial class PercentProgressReporter
        {
            /// <summary>
            /// Records this step's percent and reports progressStart + progressSpan times the mean
            /// percent of all the steps (the two place the export inside the caller's progress range).
            /// </summary>
            public override Unit Invoke(int percent)
            {
                double total;
                // Each step's reporter shares this dictionary (see stepProgressReporter), so the
                // write and the average are done under one lock to read a consistent set of
                // entries.
                lock (percentCompleteByFuncIndex)
                {
                    percentCompleteByFuncIndex[index] = percent;
                    total = 0;
                    foreach (var value in percentCompleteByFuncIndex.Values)
                        total += value;
                    // The mean is taken over every key in the dictionary, including steps that
                    // have not reported yet and still hold 0. Example: three entries with one at
                    // 50 give a total of 16.67.
                    total /= percentCompleteByFuncIndex.Count;
                }
                // Maps the mean into the caller's range and rounds it; with start 0 and span 100,
                // a mean of 16.67 reports 17. The callback runs outside the lock.
                return reportProgressPercent.Invoke((int)Math.Round(progressStart + progressSpan * total / 100.0));
            }
        }

        /// <summary>
        /// Builds one reporter per step; index is that step's key in the shared dictionary.
        /// </summary>
        static FSharpFunc<int, Unit> stepProgressReporter(FSharpFunc<int, Unit> reportProgressPercent, Dictionary<int, double> percentCompleteByFuncIndex, double progressStart, double progressSpan, int index) =>
            new PercentProgressReporter(reportProgressPercent, percentCompleteByFuncIndex, progressStart, progressSpan, index);

        /// <summary>
        /// With macros the workbook gets the macro-enabled extension, so the file names below
        /// follow that choice.
        /// </summary>
        static string workbookExtension(bool enableMacros) => enableMacros ? ".xlsm" : ".xlsx";

        static string projectOverviewFileName(bool enableMacros) => "Project Overview" + workbookExtension(enableMacros);

        /// <summary>
        /// Example: period 3 with macros enabled gives "Period 3.xlsm".
        /// </summary>
        static string getPeriodFileName(bool enableMacros, Core.PeriodData period) => $"Period {period.periodNumber}" + workbookExtension(enableMacros);
    }
}
