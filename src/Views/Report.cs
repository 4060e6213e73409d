using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Da.Report;
using Da.Shared;
using Microsoft.FSharp.Core;
using Msg = Da.Program.Msg;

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

    /// <summary>
    /// The report screen's sections: a list of the project overview and the periods that goes to
    /// the chosen section, and that section as text, a period with gauges of its impacts.
    /// </summary>
    public static class ReportView
    {
        internal static UIElement sections(Program.Model model, Action<Msg> dispatch)
        {
            var analysis = model.analysis.Value;
            var codes = analysis.partitioned.analyzed.loaded.unifiedSchedule.activities.codes.rawArrayUnsafe;
            var target = model.backwardPassTarget is Primavera.Scheduling.Engine.BackwardPassTarget.Activity activity
                ? FSharpValueOption<string>.NewValueSome(codes[activity.Item]) : FSharpValueOption<string>.ValueNone;
            var periods = Report.Export.Main.buildReportData(analysis.partitioned, analysis.cache, target, FSharpValueOption<string>.ValueNone, new ReportDataVM()).periods.rawArrayUnsafe;
            var list = new ListBox { MaxHeight = 200 };
            list.Items.Add(new ListBoxItem { Content = "Project overview", Tag = Core.LoadedReportSection.ProjectOverview });
            foreach (var period in periods)
            {
                var range = string.Concat(period.rangeFragments.Select(f => f.text));
                list.Items.Add(new ListBoxItem { Content = $"Period {period.periodNumber}: {range}", Tag = Core.LoadedReportSection.NewPeriod(period.reportSectionId) });
            }
            var chosen = periods.FirstOrDefault(p => p.reportSectionId == model.reportSection);
            list.SelectedIndex = chosen == null ? 0 : System.Array.IndexOf(periods, chosen) + 1;
            list.SelectionChanged += (_, __) =>
                dispatch(Msg.NewGoToReportSection(list.SelectedItem is ListBoxItem { Tag: Core.LoadedReportSection.Period section } ? section.Item : 0));
            var panel = new StackPanel { Children = { list, new TextBlock { Text = sectionText(model, codes, periods), Margin = new Thickness(0, 6, 0, 6) } } };
            if (chosen != null)
            {
                foreach (var (label, summary) in new[] { ("Progress", chosen.progressPushPullSummary), ("Revisions", chosen.revisionPushPullSummary), ("Net", chosen.netPushPullSummary) })
                {
                    var gauge = new PushPullSummaryGauge
                    {
                        PushPullSummary = summary, BarScalar = chosen.pushPullSummaryScalar, Width = 100, ScaleStroke = Color.FromRgb(227, 223, 205), Foreground = Brushes.Black,
                    };
                    panel.Children.Add(MainView.row(new TextBlock { Text = label, Width = 80 }, gauge));
                }
            }
            return panel;
        }

        /// <summary>
        /// The chosen section (model.reportSection; any other number is the overview) as text: the
        /// overview's line per period with its dates and impacts in calendar days, current or
        /// cumulative and labelled by period number or by date as the model's chart modes say; or
        /// the period's dates, target finishes, impacts, revision count, progress rows and driving paths.
        /// </summary>
        public static string sectionText(Program.Model model, string[] codes, Core.PeriodData[] periods)
        {
            string date(DateTime d) => Helpers.getP6DateOrDateTimeString(d);
            var text = new StringBuilder();
            var chosen = periods.FirstOrDefault(p => p.reportSectionId == model.reportSection);
            if (chosen == null)
            {
                var cumulative = model.curCumSeriesMode == CurCumChartSeriesMode.Cumulative;
                text.AppendLine(periods.Length == 0 ? "No periods" : $"Target: {Report.Export.Main.targetString(periods[0])}");
                text.AppendLine(cumulative ? "Impacts in calendar days, cumulative" : "Impacts in calendar days, per period");
                var (progress, revisions, net) = (0.0, 0.0, 0.0);
                foreach (var p in periods)
                {
                    (progress, revisions, net) = cumulative
                        ? (progress + p.progressImpactDays, revisions + p.revisionImpactDays, net + p.netImpactDays)
                        : (p.progressImpactDays, p.revisionImpactDays, p.netImpactDays);
                    var label = model.curCumXAxisMode == CurCumChartXAxisMode.Dates ? date(p.periodFinish) : $"Period {p.periodNumber}";
                    text.AppendLine($"{label}: {date(p.periodStart)} to {date(p.periodFinish)}; progress {progress:0.0}, revisions {revisions:0.0}, net {net:0.0}");
                }
                return text.ToString();
            }
            string path(DrivingPathInfo info) => info.activities.Length == 0 ? "none" : string.Join(", ", info.activities.Select(a => codes[a]));
            var paths = chosen.summaryDrivingPaths;
            text.AppendLine($"Period {chosen.periodNumber}: {date(chosen.periodStart)} to {date(chosen.periodFinish)}");
            text.AppendLine($"Target: {Report.Export.Main.targetString(chosen)}");
            text.AppendLine($"Target finish: {date(chosen.targetFinishAtStart)} at the start, {date(chosen.targetFinishAtHalfStep)} at the half-step, {date(chosen.targetFinishAtFinish)} at the finish");
            text.AppendLine($"Impacts in calendar days: progress {chosen.progressImpactDays:0.0}, revisions {chosen.revisionImpactDays:0.0}, net {chosen.netImpactDays:0.0}");
            text.AppendLine($"Schedule revisions: {chosen.numScheduleRevisions}");
            text.AppendLine("Progress impacts (delay in work days):");
            foreach (var row in chosen.progressTableEntries)
                text.AppendLine($"  {row.code}  {row.name}  {row.delay:0.0}");
            text.AppendLine($"Driving paths: at the start {path(paths.atStart)}; at the half-step {path(paths.atHalfStep)}; at the finish {path(paths.atFinish)}");
            return text.ToString();
        }
    }
}
