using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;

namespace Da.Report
{
    public enum ExportMode { Overwrite, CreateNew }
}
namespace Da.Report.Export
{
    public static partial class Main
    {
        static FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<bool, FSharpFunc<Stack<GanttControlGeometry.ComputeTileGeometryArgs>, FSharpFunc<Stream, FSharpFunc<Stream, FSharpFunc<Core.PeriodData, FSharpFunc<ExcelWorksheet, Unit>>>>>>>>> dfn(Dispatcher d, DelayCalculation.PartitionedDataset p, DelayCalculation.ScheduleInputsOutputsCache c, DpiScale s, Core.ReportData r, CancellationToken ct) => throw new NotImplementedException();
        static FSharpValueOption<Core.ExportError> dfy(Dispatcher d, DelayCalculation.PartitionedDataset p, Core.ReportData r, int m, bool e, ExportMode mode, CancellationToken ct, FSharpFunc<int, Unit> pr, Core.WorkbookPaths wp) => throw new NotImplementedException();
        static FSharpValueOption<Core.ExportError> dfz(Dispatcher dispatcher, DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, DpiScale dpiScale, Core.ReportData reportData, bool enableMacros, ExportMode mode, double barScalar,
            FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<Core.PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<ValueTuple<bool, ExcelShape>>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> toc,
            Revisions.PrecomputedMetadata metadata, byte[] plusIcon, byte[] minusIcon, byte[] legend, CancellationToken ct, FSharpFunc<int, Unit> pr, Core.WorkbookPaths wp, Core.PeriodData period) => throw new NotImplementedException();
    }
}
