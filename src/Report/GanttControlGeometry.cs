namespace Da.Report
{
    /// <summary>Where the bars of a timeline go in a chart cell.</summary>
    public static class GanttControlGeometry
    {
        /// <summary>
        /// A chart window [chartStart, chartFinish) drawn widthPx pixels wide; reused from a stack
        /// between rows.
        /// </summary>
        public sealed class ComputeTileGeometryArgs
        {
            public int chartStart;
            public int chartFinish;
            public double widthPx;
        }

        /// <summary>The left edge and width in pixels of [start, finish) in the window, at least one pixel wide.</summary>
        public static (int left, int width) computeTileGeometry(ComputeTileGeometryArgs args, int start, int finish)
        {
            var scale = args.widthPx / System.Math.Max(1, args.chartFinish - args.chartStart);
            var left = (int)System.Math.Round((start - args.chartStart) * scale);
            var right = (int)System.Math.Round((finish - args.chartStart) * scale);
            return (left, System.Math.Max(1, right - left));
        }
    }
}
