using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Da.Shared;

namespace Da.Shared
{
    // The view models live in Da.Shared: the report records that carry them import only Da.Shared.
    /// <summary>The view state that the report's records carry to the views that show them.</summary>
    public sealed class ReportDataVM
    {
    }

    /// <summary>The export dialog's state: the folder the workbooks are written to.</summary>
    public sealed class ExportVM
    {
        public string ExportPath { get; set; }
    }
}

namespace Da.Views
{
    /// <summary>
    /// A bar gauge of a push/pull summary: a scale line through the middle, the push drawn to the
    /// right in red and the pull to the left in green (BarScalar pixels a day), the label below.
    /// </summary>
    public sealed class PushPullSummaryGauge : FrameworkElement
    {
        const double barHeight = 10.0;
        const double labelSize = 11.0;

        public PushPullSummary? PushPullSummary { get; set; }
        public double BarScalar { get; set; }
        public Color ScaleStroke { get; set; }
        public Brush Foreground { get; set; }

        FormattedText label() =>
            new FormattedText(PushPullSummary?.label ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), labelSize, Foreground ?? Brushes.Black, 1.0);

        protected override Size MeasureOverride(Size availableSize) =>
            new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, barHeight + 4 + label().Height);

        protected override void OnRender(DrawingContext dc)
        {
            var mid = ActualWidth / 2;
            dc.DrawLine(new Pen(new SolidColorBrush(ScaleStroke), 1.0), new Point(0, barHeight / 2), new Point(ActualWidth, barHeight / 2));
            if (PushPullSummary is PushPullSummary summary)
            {
                dc.DrawRectangle(Brushes.IndianRed, null, new Rect(mid, 0, Math.Min(mid, summary.push * BarScalar), barHeight));
                var pull = Math.Min(mid, summary.pull * BarScalar);
                dc.DrawRectangle(Brushes.SeaGreen, null, new Rect(mid - pull, 0, pull, barHeight));
            }
            var text = label();
            dc.DrawText(text, new Point(mid - text.Width / 2, barHeight + 4));
        }
    }
}
