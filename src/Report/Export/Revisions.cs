/*
 * Writes the per-period revision worksheets of an Excel report with EPPlus and computes the
 * at-complete-duration history behind their impact columns. precomputeTableMetadata takes
 * per-period event lists, each ordered by activity id, merges them into one event sequence per
 * activity, and wraps the result in PrecomputedMetadata. writeAtCompleteDurationCells then queries
 * that metadata through getAdjacentEvents and getLastEventAfter to place previous, current, next
 * and last values, each linked to the sheet where the event is listed. Header, title, legend and
 * sidebar helpers lay out each table: headers sit in rows 3 and 4, data starts at row 5, and the
 * legend and back-to-top link sit below the table. The row writers share FSharpRef counters for
 * the current row, the current column and the widest measured text, so they must be called in row
 * order with the same references; the sidebar helpers share one shape list whose count names each
 * new shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da.Report.Export {

[AutoOpen]
[CompilationMapping(SourceConstructFlags.Module)]
public static partial class Revisions {
    /// <summary>
    /// Returns an activity's at-complete duration in minutes: the working minutes already spent,
    /// counted on the activity's own calendar, plus its remaining duration. For a started activity
    /// the spent time runs from actualStart to the earlier of actualFinish and dataDate, so an
    /// unfinished activity is counted only up to the data date. An unstarted activity contributes
    /// only its remaining duration.
    /// </summary>
    public static int computeAtCompleteDuration(int dataDate, ActivityInputs activity, TypedIndexArray<ProcessedCalendar> calendars) {
        var actualDuration = 
            activity.isStarted ?
                calendars.rawArrayUnsafe[activity.calendarId].GetWorkingMinutesBetween(
                    activity.actualStart, Math.Min(activity.actualFinish, dataDate)
                ) :
                0;
        // Example: an open activity started 960 working minutes before dataDate, with 480 minutes
        // remaining, gives 960 + 480 = 1440 minutes. activity.calendarId must be a valid index
        // into the calendars array.
        return actualDuration + activity.remainingDuration;
    }
    
    /// <summary>
    /// Finds where the merge should start in one period's event list, passing IndexOfFirstTrue a
    /// predicate that accepts events whose Act is at least firstAct. The list is read through a
    /// span over its backing storage, so it must not be resized while the span is in use.
    /// </summary>
    internal static int indexOfFirstEventFrom(int firstAct, List<ActivityAtCompleteDurationEvents> periodEvents) {
        return Da.Cs.DataProcessing.IndexOfFirstTrue(
            CollectionsMarshal.AsSpan(periodEvents),
            new Predicate<ActivityAtCompleteDurationEvents>(new FirstActPredicate(firstAct).Invoke)
        );
    }
    
    /// <summary>
    /// Merges the per-period event lists, each ordered by activity id, into one
    /// AtCompleteDurationEventsSequence per activity in firstAct..lastAct, with each activity's
    /// events in period order. It keeps one read pointer per period. On each pass it takes the
    /// smallest activity id pointed at, collects the matching event from every period that has one,
    /// and advances only those pointers. The pointers are read and advanced without bounds checks,
    /// so each list must hold an event with Act greater than lastAct after its last real event;
    /// that event is what stops the loop.
    /// </summary>
    public static List<AtCompleteDurationEventsSequence> computePeriodAtCompleteDurationEventsForActivityRange(
        TypedIndexArray<List<ActivityAtCompleteDurationEvents>> activityEventsByPeriod, int firstAct, int lastAct
    ) {
        var output = new List<AtCompleteDurationEventsSequence>();
        var sequence = new List<PeriodAtCompleteDurationEvents>();
        // Index of the last period. An empty outer array makes it -1: both period loops then do
        // nothing, nextPeriodAct stays int.MaxValue, and an empty list is returned.
        var lastPeriod = activityEventsByPeriod.rawArrayUnsafe.Length - 1;
        var nextPeriodAct = int.MaxValue;
        // Starting pointer for each period, from indexOfFirstEventFrom, so events for activities
        // below firstAct are skipped.
        var idx = new TypedIndexArray<int>(activityEventsByPeriod.rawArrayUnsafe.Select(periodEvents => indexOfFirstEventFrom(firstAct, periodEvents)).ToArray());
        // Seeds nextPeriodAct with the smallest activity id any period points at; this is the
        // first activity the while loop emits.
        for (var period = 0; period <= lastPeriod; period++) {
            var _eventAct = activityEventsByPeriod.rawArrayUnsafe[period][idx.rawArrayUnsafe[period]].Act;
            nextPeriodAct = Math.Min(nextPeriodAct, _eventAct);
        }

        // Each pass emits one activity, in ascending id order. The loop ends once every pointer
        // rests on an event above lastAct.
        while (nextPeriodAct <= lastAct) {
            // Move on to the next activity.
            var curPeriodAct = nextPeriodAct;
            // Reset before the period loop so the minimum is rebuilt from the pointers as they
            // stand after this pass.
            nextPeriodAct = int.MaxValue;

            // Advance each period pointer and update the next activity where
            // applicable.
            for (var period1 = 0; period1 <= lastPeriod; period1++) {
                var periodEvents = activityEventsByPeriod.rawArrayUnsafe[period1];
                // Pointers only move forward, so each event is read once. The work is proportional
                // to the event count plus the number of periods times the number of emitted
                // activities.
                var eventIdx = idx.rawArrayUnsafe[period1];
                // Grab the event.
                var _event = periodEvents[eventIdx];
                // Only one event per period is taken on each pass, so a sequence holds at most one
                // entry per period, added in ascending period order because period1 counts up.
                // Example: if period 0 points at act 2 and period 1 at act 5, the pass for act 2
                // takes only period 0's event and leaves nextPeriodAct at 5.
                var _eventAct = _event.Act;
                // Next event is for the current activity.
                if (_eventAct == curPeriodAct) {
                    // Add it to the sequence for this activity.
                    sequence.Add(new PeriodAtCompleteDurationEvents(
                        period1, _event.EventType,
                        _event.HalfStepAtCompleteDuration, _event.PeriodFinishAtCompleteDuration
                    ));

                    // Advance the pointer.
                    idx.rawArrayUnsafe[period1] = eventIdx + 1;

                    // Update the next activity using the event after the
                    // event we just grabbed.
                    nextPeriodAct = Math.Min(nextPeriodAct, periodEvents[eventIdx + 1].Act);
                } else {
                    // Update the next activity using the value for the current one.
                    nextPeriodAct = Math.Min(nextPeriodAct, _eventAct);
                }
            }

            // Save the sequence.
            output.Add(new AtCompleteDurationEventsSequence(curPeriodAct, sequence.ToArray()));
            // ToArray copied the entries into a new array, so clearing the reused list does not
            // change the sequence just saved.
            sequence.Clear();
        }

        // Example: period 0 lists acts 2 and 5, period 1 lists acts 5 and 7, and each list ends
        // with a terminating event. The passes emit act 2 with [P0], act 5 with [P0, P1] and act 7
        // with [P1]. Activities with no events get no entry.
        return output;
    }
    
    /// <summary>
    /// Builds the name of the worksheet an impact cell links to, from the event's zero-based period
    /// and its single event type. Example: period 2 with ActTypeRevision gives "P3 - Activity
    /// Types".
    /// </summary>
    public static string getAtCompleteDurationLinkSheet(AtCompleteDurationEvent @event) {
        string type;
        // Matches exact values only. None, InfoOnly or a combination of several flags falls to the
        // default, which yields a name such as "P3 - " with nothing after the dash.
        switch (@event._eventType) {
            case AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery:
                type = "Progress Impacts";
                break;
            case AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery:
                type = "Progress Activities";
                break;
            case AtCompleteDurationEventType.ActCalendarRevision:
                type = "Activity Calendars";
                break;
            case AtCompleteDurationEventType.ActTypeRevision:
                type = "Activity Types";
                break;
            case AtCompleteDurationEventType.ActStartRevision:
                type = "Irreg. Actual Starts";
                break;
            case AtCompleteDurationEventType.ActFinishRevision:
                type = "Irreg. Actual Finishes";
                break;
            case AtCompleteDurationEventType.RemDurRevision:
                type = "Remaining Durations";
                break;
            default:
                type = "";
                break;
        }
        // Sheet names use one-based period numbers, while _period is a zero-based index.
        return $"P{@event._period + 1} - {type}";
    }

    /// <summary>
    /// Builds the per-activity event sequences that every impact column reads. It gathers the
    /// events of each period from period 0 to the period of the last diff, stores each period's
    /// list at its period index, and then merges those lists across all activity ids.
    /// getAdjacentEvents and getLastEventAfter read the resulting metadata, so this must run before
    /// any at-complete-duration cells are written.
    /// </summary>
    public static PrecomputedMetadata precomputeTableMetadata(DelayCalculation.PartitionedDataset dataset, Core.ReportData report, DelayCalculation.ScheduleInputsOutputsCache inputsOutputsCache) {
        // Hold the events for each period and activity.
        var eventsByPeriodRanges = new[] {
            computeActivityAtCompleteDurationEventsForPeriodRange(
                dataset, report, inputsOutputsCache, 0, dataset.diffs.rawArrayUnsafe[dataset.diffs.rawArrayUnsafe.Length - 1].periodIdx
            )
        };
        // One slot per diff, filled at the period keys returned above. The merge reads every slot,
        // so each one must have been filled by those keys.
        var activityEventsByPeriod = new TypedIndexArray<List<ActivityAtCompleteDurationEvents>>(
            ArrayModule.ZeroCreate<List<ActivityAtCompleteDurationEvents>>(dataset.diffs.rawArrayUnsafe.Length)
        );
        // The outer array holds a single range covering all periods, so this loop copies one set
        // of key and value pairs.
        foreach (var eventsByPeriod in eventsByPeriodRanges) {
            foreach (var kv in eventsByPeriod) {
                activityEventsByPeriod.rawArrayUnsafe[kv.Key] = kv.Value;
            }
        }

        // One slot per activity in the unified schedule. Activities the merge never emits keep a
        // null slot; getAdjacentEvents treats it as having no events and getLastEventAfter as
        // having no last event.
        var result = new TypedIndexArray<PeriodAtCompleteDurationEvents[]>(
            ArrayModule.ZeroCreate<PeriodAtCompleteDurationEvents[]>(dataset.analyzed.loaded.unifiedSchedule.activities.count)
        );
        // The merge spans every activity id, from 0 to the activity count - 1.
        var sequencesByActivityRange = new[] {
            computePeriodAtCompleteDurationEventsForActivityRange(
                activityEventsByPeriod, 0, dataset.analyzed.loaded.unifiedSchedule.activities.count - 1
            )
        };
        foreach (var sequences in sequencesByActivityRange) {
            foreach (var sequence in sequences) {
                // Each sequence is stored at its activity id; the merge emits those ids in
                // ascending order.
                result.rawArrayUnsafe[sequence._act] = sequence._sequence;
            }
        }

        return new PrecomputedMetadata(result);
    }

    /// <summary>
    /// Writes a table's two header rows starting at column col and leaves col one past the last
    /// header written. Row 3 gets one merged, shaded label per group that has a label, spanning
    /// that group's columns. Row 4 gets one name per header. Each header may also set the column's
    /// width, horizontal alignment, hidden state and indent, and the number format of rows 5
    /// through lastRow. Row 4 is styled once at the end, over every column written.
    /// </summary>
    public static void createTableHeaders(ExcelWorksheet ws, ref int col, int lastRow, Tuple<FSharpValueOption<string>, TableHeader[]>[] headerGroups) {
        var counts = new Dictionary<string, int>();
        var headerColor = System.Drawing.Color.FromArgb(224, 224, 224);
        var modColor = System.Drawing.Color.FromArgb(238, 238, 238);
        // Kept so the final styling can cover row 4 from the first header column to the last.
        var originalCol = col;
        foreach (var tuple in headerGroups) {
            var headers = tuple.Item2;
            var labelOption = tuple.Item1;
            // A group without a label leaves row 3 blank above its columns, but its headers are
            // still written.
            if (labelOption is { Tag: FSharpValueOption<string>.Tags.ValueNone }) {}
            else {
                var label = labelOption.Value;
                ws.Cells[3, col].Value = label;
                // Spans headers.Length columns from the group's first column. Merging makes the
                // value set in the left cell show across the whole span.
                var range = ws.Cells[3, col, 3, col + headers.Length - 1];
                range.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                range.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                range.Style.Fill.PatternType = ExcelFillStyle.Solid;
                range.Style.Fill.BackgroundColor.SetColor(headerColor);
                range.Style.Border.Left.Style = ExcelBorderStyle.Medium;
                range.Style.Border.Left.Color.SetColor(System.Drawing.Color.White);
                range.Style.Border.Top.Style = ExcelBorderStyle.Medium;
                range.Style.Border.Top.Color.SetColor(System.Drawing.Color.White);
                range.Style.Border.Right.Style = ExcelBorderStyle.Medium;
                range.Style.Border.Right.Color.SetColor(System.Drawing.Color.White);
                range.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
                range.Style.Border.Bottom.Color.SetColor(System.Drawing.Color.White);
                range.Merge = true;
            }
            for (var i = 0; i < headers.Length; ++i) {
                var header = headers[i];
                string name;
                // Repeated header names get trailing spaces so every name in row 4 differs. The
                // first copy of a name is kept as is, the second gets one space and the third two.
                // Example: three headers named "Impact" become "Impact", "Impact " and "Impact  ".
                if (!counts.TryGetValue(header.name, out var count)) {
                    counts.Add(header.name, 1);
                    name = header.name;
                } else {
                    counts[header.name] = count + 1;
                    name = header.name + new string(' ', count);
                }
                // Takes the current column and advances the shared counter, so the next header,
                // and the caller's later writes, move one column right.
                var col1 = col++;
                ws.SetValue(4, col1, name);
                var excelColumn = ws.Column(col1);
                excelColumn.Width = header.width;
                var horizontalAlignment = header.horizontalAlignment;
                if (horizontalAlignment is { Tag: FSharpValueOption<ExcelHorizontalAlignment>.Tags.ValueNone }) {}
                else {
                    var alignment = horizontalAlignment.Value;
                    excelColumn.Style.HorizontalAlignment = alignment;
                }

                var hidden = header.hidden;
                if (hidden.Tag != FSharpValueOption<bool>.Tags.ValueNone) {
                    excelColumn.Hidden = true;
                }

                var numberFormat = header.numberFormat;
                if (numberFormat is { Tag: FSharpValueOption<string>.Tags.ValueNone }) {}
                else {
                    var format = numberFormat.Value;
                    // The format goes on the data cells from row 5 down to lastRow, not on the
                    // whole column, so cells below lastRow are not formatted.
                    ws.Cells[5, col1, lastRow, col1].Style.Numberformat.Format = format;
                }

                var indent = header.indent;
                if (indent is { Tag: FSharpValueOption<int>.Tags.ValueNone }) {}
                else {
                    var indent1 = indent.Value;
                    excelColumn.Style.Indent = indent1;
                }
            }
        }

        // Covers the row 4 headers of all groups. The lighter fill and white medium borders match
        // the style of the row 3 group labels.
        var range1 = ws.Cells[4, originalCol, 4, col - 1];
        range1.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
        range1.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        range1.Style.Fill.PatternType = ExcelFillStyle.Solid;
        range1.Style.Fill.BackgroundColor.SetColor(modColor);
        range1.Style.Font.Color.SetColor(System.Drawing.Color.Black);
        range1.Style.Border.Left.Style = ExcelBorderStyle.Medium;
        range1.Style.Border.Left.Color.SetColor(System.Drawing.Color.White);
        range1.Style.Border.Top.Style = ExcelBorderStyle.Medium;
        range1.Style.Border.Top.Color.SetColor(System.Drawing.Color.White);
        range1.Style.Border.Right.Style = ExcelBorderStyle.Medium;
        range1.Style.Border.Right.Color.SetColor(System.Drawing.Color.White);
        range1.Style.Border.Bottom.Style = ExcelBorderStyle.Medium;
        range1.Style.Border.Bottom.Color.SetColor(System.Drawing.Color.White);
    }

    /// <summary>
    /// Returns an activity's total float for a cell: the smaller of its start and finish float in
    /// minutes, converted to work days by Helpers.minutesToWorkDays. Math.Min gives int.MaxValue
    /// only when both floats equal it, and that case returns an empty string so the cell stays
    /// blank.
    /// </summary>
    public static object getTotalFloatWorkDays(TimeConversionFactors conv, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, int actId) {
        var startFloat = startFloats.rawArrayUnsafe[actId];
        var finishFloat = finishFloats.rawArrayUnsafe[actId];
        var totalFloat = Math.Min(startFloat, finishFloat);
        return totalFloat == int.MaxValue ? (object)"" : Helpers.minutesToWorkDays(conv, totalFloat);
    }

    /// <summary>
    /// Adds a transparent box that links to cell A1 of sheet "P{period number} - {text}". Shape
    /// names come from the list count, so each box must be added to the list before the next one is created.
    /// The link for the current sheet is not underlined.
    /// </summary>
    internal static void addSidebarLink<TFirstCol, TLastCol>(Core.PeriodData period, Core.TextMeasurer textMeasurer, ExcelWorksheet ws, string text, int numRevs, TFirstCol firstCol, TLastCol lastCol, bool isCurrentSheet, List<(bool, ExcelShape)> sidebarTextBoxes) {
        // EditAs Absolute keeps the shape from moving or resizing with the cells beneath it. With
        // no border and a fully transparent fill, only the text shows over the grid.
        var shape = ws.Drawings.AddShape($"sidebarLink{sidebarTextBoxes.Count}", eShapeStyle.Rect);
        shape.EditAs = eEditAs.Absolute;
        shape.Border.Fill.Style = eFillStyle.NoFill;
        shape.Fill.Style = eFillStyle.SolidFill;
        shape.Fill.Color = System.Drawing.Color.White;
        shape.Fill.Transparancy = 100;
        shape.Font.Color = System.Drawing.Color.FromArgb(0, 0, 0);
        var textParagraph = shape.RichText.Add(text);
        // The count is added as a second run formatted with "#,###", so 1234 reads as "(1,234)"
        // under a culture that groups digits with commas.
        shape.RichText.Add($" ({numRevs.ToString("#,###")})");
        // The sheet name is wrapped in single quotes because it contains spaces and a dash. The
        // link goes to cell A1 of that sheet in the same workbook.
        setShapeHyperlink(ws, shape, new ExcelHyperLink($"'P{period.periodNumber} - {text}'!A1", ""));
        if (!isCurrentSheet) {
            textParagraph.UnderLine = eUnderLineType.Single;
        }
        // The width is the text measured in the report font plus 30 pixels of padding; the height
        // is fixed at 16. The measured string uses the plain count, without group separators.
        var textSize = System.Windows.Forms.TextRenderer.MeasureText($"{text} ({numRevs})", textMeasurer.font);
        shape.SetSize(textSize.Width + 30, 16);
        // Adding the shape to the list last keeps the count-based names unique, because the next
        // call sees a count one higher.
        sidebarTextBoxes.Add((isCurrentSheet, shape));
    }
    
    /// <summary>
    /// Adds a sidebar entry for a table that has no worksheet. It uses the same transparent shape
    /// and sizing as addSidebarLink, but with grey text, no count and no hyperlink. The entry is
    /// stored in the shared list as not the current sheet, and its name also comes from the list
    /// count.
    /// </summary>
    internal static void addUnavailableSidebarLink(Core.TextMeasurer textMeasurer, ExcelWorksheet ws, string text, List<(bool, ExcelShape)> sidebarTextBoxes) {
        var shape = ws.Drawings.AddShape($"sidebarLink{sidebarTextBoxes.Count}", eShapeStyle.Rect);
        shape.EditAs = eEditAs.Absolute;
        shape.Border.Fill.Style = eFillStyle.NoFill;
        shape.Fill.Style = eFillStyle.SolidFill;
        shape.Fill.Color = System.Drawing.Color.White;
        shape.Fill.Transparancy = 100;
        shape.Font.Color = System.Drawing.Color.FromArgb(153, 153, 153);
        shape.Text = text;
        var textSize = System.Windows.Forms.TextRenderer.MeasureText(text, textMeasurer.font);
        shape.SetSize(textSize.Width + 30, 16);
        sidebarTextBoxes.Add((false, shape));
    }

    /// <summary>
    /// Places a shaded description box below a table, with a "[back to top]" link below the box.
    /// The box text starts with a bold title and then has one entry per column description. The
    /// entry runs are collected first and coloured after all of them exist.
    /// </summary>
    internal static void addTableLegend<TTableName>(ExcelWorksheet ws, int width, int height, TTableName tableName, int rowAfterTable, int firstCol, int lastCol, (string, string, string)[] columnNamesWithDescription) {
        var legend = ws.Drawings.AddShape($"{tableName}-legend", eShapeStyle.Rect);
        legend.Border.Fill.Style = eFillStyle.NoFill;
        legend.Fill.Style = eFillStyle.SolidFill;
        legend.Fill.Color = System.Drawing.Color.FromArgb(241, 241, 231);
        setShapeBodyProperty(ws, legend, "wrap", "square");
        // Insets are given in EMUs, 12,700 per point, so the left inset is 15 points (190,500) and
        // the right 20 points (254,000). The square wrap setting makes the text wrap inside the
        // box.
        setShapeBodyProperty(ws, legend, "lIns", $"{(int)(15d * 12700)}");
        setShapeBodyProperty(ws, legend, "rIns", $"{(int)(20d * 12700)}");
        var title = legend.RichText.Add("Table Description\n\n");
        var groupParagraphs = new List<ExcelParagraph>();
        var nameParagraphs = new List<ExcelParagraph>();
        var descriptionParagraphs = new List<ExcelParagraph>();
        // A blank line separates the entries, but none follows the last one, so the box does not
        // end with empty lines.
        for (var i = 0; i < columnNamesWithDescription.Length; i++) {
            var (group, columnName, description) = columnNamesWithDescription[i];
            var isLast = i == columnNamesWithDescription.Length - 1;
            // An empty group or column name leaves that part out. When both are empty, only the
            // bare description is added, without the " - " separator.
            if (!string.Equals(group, "")) {
                groupParagraphs.Add(legend.RichText.Add($"{group}: "));
            }
            if (!string.Equals(columnName, "")) {
                nameParagraphs.Add(legend.RichText.Add(columnName));
            }
            if (string.Equals(group, "") && string.Equals(columnName, "")) {
                descriptionParagraphs.Add(legend.RichText.Add(isLast ? description : $"{description}\n\n"));
            } else {
                descriptionParagraphs.Add(legend.RichText.Add(isLast ? $" - {description}" : $" - {description}\n\n"));
            }
        }
        // Group and column-name runs share the title's green; descriptions are black.
        title.Bold = true;
        title.Color = System.Drawing.Color.FromArgb(84, 130, 53);
        foreach (var paragraph in groupParagraphs) {
            paragraph.Color = System.Drawing.Color.FromArgb(84, 130, 53);
        }
        foreach (var paragraph in nameParagraphs) {
            paragraph.Bold = true;
            paragraph.Color = System.Drawing.Color.FromArgb(84, 130, 53);
        }
        foreach (var paragraph in descriptionParagraphs) {
            paragraph.Color = System.Drawing.Color.FromArgb(0, 0, 0);
        }
        legend.SetSize(width, height);
        // SetPosition takes zero-based row and column indexes. In one-based terms the box's
        // top-left corner is at row rowAfterTable + 3 and column firstCol, which leaves two blank
        // rows under the table.
        legend.SetPosition(rowAfterTable + 2, 0, firstCol - 1, 0);
        // Puts the link one row below the box, assuming 20 pixels per row. Example: rowAfterTable
        // 40 and height 130 give ceil(6.5) = 7, so the link goes on row 40 + 2 + 7 + 1 = 50.
        var backToTopRow = rowAfterTable + 2 + (int)Math.Ceiling(height / 20d) + 1;
        var backToTop = ws.Cells[backToTopRow, firstCol, backToTopRow, lastCol];
        backToTop.Style.Font.Size = 10f;
        backToTop.Style.Font.UnderLine = true;
        backToTop.Style.Font.Color.SetColor(System.Drawing.Color.FromArgb(68, 68, 68));
        // A link target with no sheet name points into this sheet: row 5 across the table's
        // columns, which is the first data row under the headers.
        backToTop.Hyperlink = new ExcelHyperLink($"{Core.colNumberToLabel(firstCol)}5:{Core.colNumberToLabel(lastCol)}5", "[back to top]");
        backToTop.Merge = true;
    }

    /// <summary>
    /// Writes the merged table title in row 2 across firstCol..lastCol. The title is a link that
    /// jumps to the legend area below the table, followed by the revision count and a grey,
    /// underlined "[Description]" marker.
    /// </summary>
    internal static void addTableTitle(Core.PeriodData period, ExcelWorksheet ws, string title, int numRevs, int firstCol, int lastCol, int rowAfterTable, int legendHeight) {
        var headerText = $"Period {period.periodNumber} | {title}";
        var titleCell = ws.Cells[2, firstCol, 2, lastCol];
        titleCell.Style.Font.Size = 14f;
        var legendLabel = Core.colNumberToLabel(firstCol - 1);
        // The legend range ends no earlier than rowAfterTable + 5 and otherwise follows the legend
        // height at 20 pixels per row. Example: legendHeight 130 gives max(r + 5, r + 4 + 7) = r +
        // 11; a height of 0 gives r + 5.
        var legendLastRow = Math.Max(rowAfterTable + 5, rowAfterTable + 4 + (int)Math.Ceiling(legendHeight / 20d));
        // The link target starts at row rowAfterTable + 3, in the column that
        // Core.colNumberToLabel gives for firstCol - 1. The header text is the link's display
        // text, and the runs that follow are appended after it.
        titleCell.Hyperlink = new ExcelHyperLink($"{legendLabel}{rowAfterTable + 3}:{legendLabel}{legendLastRow}", headerText);
        titleCell.RichText.Add($" ({numRevs.ToString("#,###")}) ");
        var openBracket = titleCell.RichText.Add("[");
        var description = titleCell.RichText.Add("Description");
        var closeBracket = titleCell.RichText.Add("]");
        openBracket.Color = System.Drawing.Color.FromArgb(85, 85, 85);
        description.Color = System.Drawing.Color.FromArgb(85, 85, 85);
        description.UnderLine = true;
        closeBracket.Color = System.Drawing.Color.FromArgb(85, 85, 85);
        titleCell.Merge = true;
    }

    /// <summary>
    /// Writes the seven at-complete-duration columns for one activity row and returns the column
    /// after them. The columns are: previous impact and its sheet, the current value, next impact
    /// and its sheet, and the impact up to the last event and its sheet. Values are in days: minute
    /// differences divided by afterConv's HoursPerDay times 60. Each pair of columns is used up
    /// even when empty, so the returned column is the same whatever events exist.
    /// </summary>
    internal static int writeAtCompleteDurationCells(bool isUsingMacros, Core.WorkbookPaths workbookPaths, Core.ReportData reportData, PrecomputedMetadata metadata, Core.PeriodData period, DelayCalculation.CachedScheduleInputsAndOutputs inputsOutputsPeriodStart, ExcelWorksheet ws, int row, int col, TimeConversionFactors afterConv, AtCompleteDurationEventType eventType, int actId) {
        var col1 = col;
        var maybeEvents = ActivityAtCompleteDurationEventSequence.getAdjacentEvents(period.diffId, eventType, actId, inputsOutputsPeriodStart, metadata);
        // No event of this type for the activity in this period, so all seven columns are skipped
        // and left blank.
        if (maybeEvents is { Tag: FSharpValueOption<AdjacentEvents>.Tags.ValueNone }) {
            return col1 + 7;
        }

        var events = maybeEvents.Value;
        var currAtCompleteDuration = events._currAtCompleteDuration;
        var prev = events._prev;
        // An event type of None marks a missing neighbour, as in the marker built like
        // AtCompleteDurationEvent.Empty.
        if (prev._eventType != AtCompleteDurationEventType.None) {
            var prevCol = col1++;
            var cell = ws.Cells[row, prevCol];
            // The impact is current minus previous, in days. Example: HoursPerDay 8, a current
            // value of 4800 minutes and a previous one of 3840 give (4800 - 3840) / 480 = 2 days.
            var impact = (currAtCompleteDuration - prev._atCompleteDuration) / (afterConv.HoursPerDay * 60d);
            var prevEventLinkSheet = getAtCompleteDurationLinkSheet(prev);
            // An InfoOnly previous event, made when this is the activity's first event, has no
            // sheet to link to. Only the value is written, and the sheet column is left empty.
            if (prev._eventType == AtCompleteDurationEventType.InfoOnly) {
                cell.Value = impact;
                col1++;
            } else if (isUsingMacros) {
                // In macro mode the cell links to itself, and the target sheet name is written in
                // the next column in place of an external link.
                cell.Hyperlink = new ExcelHyperLink($"{Core.colNumberToLabel(prevCol)}{row}", "");
                cell.Value = impact;
                ws.SetValue(row, col1++, prevEventLinkSheet);
                cell.Style.Font.UnderLine = true;
            } else {
                // Without macros the link is a HYPERLINK formula into the workbook file of the
                // event's period, opening the event's sheet at A1; the sheet column is skipped.
                var periodPath = workbookPaths.GetPeriodPath(reportData.periods.rawArrayUnsafe[prev._period]);
                // The impact is formatted with the invariant culture so the formula always uses a
                // period as its decimal separator, whatever the machine's locale.
                cell.Formula = $"HYPERLINK(\"[{periodPath}]'{prevEventLinkSheet}'!A1\",{impact.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                cell.Style.Font.UnderLine = true;
                col1++;
            }
        } else {
            col1 += 2;
        }

        // The current value itself, not a difference, converted to days.
        ws.SetValue(row, col1++, currAtCompleteDuration / (afterConv.HoursPerDay * 60d));

        var next = events._next;
        // The next event is either a later type within the same period or the first type of the
        // activity's next listed period.
        if (next._eventType != AtCompleteDurationEventType.None) {
            var nextCol = col1++;
            var cell = ws.Cells[row, nextCol];
            // The next impact is next minus current, so a later rise in at-complete duration shows
            // as a positive number.
            var impact = (next._atCompleteDuration - currAtCompleteDuration) / (afterConv.HoursPerDay * 60d);
            var nextEventLinkSheet = getAtCompleteDurationLinkSheet(next);
            if (isUsingMacros) {
                cell.Hyperlink = new ExcelHyperLink($"{Core.colNumberToLabel(nextCol)}{row}", "");
                cell.Value = impact;
                ws.SetValue(row, col1++, nextEventLinkSheet);
            } else {
                var periodPath = workbookPaths.GetPeriodPath(reportData.periods.rawArrayUnsafe[next._period]);
                cell.Formula = $"HYPERLINK(\"[{periodPath}]'{nextEventLinkSheet}'!A1\",{impact.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                col1++;
            }
            cell.Style.Font.UnderLine = true;
        } else {
            col1 += 2;
        }

        // The last event is the final one in the activity's whole sequence. It is None when the
        // current event is itself that last event or when the activity has no sequence.
        var lastEvent = ActivityAtCompleteDurationEventSequence.getLastEventAfter(period.diffId, eventType, actId, metadata);
        if (lastEvent._eventType != AtCompleteDurationEventType.None) {
            var lastCol = col1++;
            var cell = ws.Cells[row, lastCol];
            // Measured from the current value, so this column shows the net change from this event
            // to the end of the sequence.
            var impact = (lastEvent._atCompleteDuration - currAtCompleteDuration) / (afterConv.HoursPerDay * 60d);
            var eventLinkSheet = getAtCompleteDurationLinkSheet(lastEvent);
            if (isUsingMacros) {
                cell.Hyperlink = new ExcelHyperLink($"{Core.colNumberToLabel(lastCol)}{row}", "");
                cell.Value = impact;
                ws.SetValue(row, col1++, eventLinkSheet);
            } else {
                var periodPath = workbookPaths.GetPeriodPath(reportData.periods.rawArrayUnsafe[lastEvent._period]);
                cell.Formula = $"HYPERLINK(\"[{periodPath}]'{eventLinkSheet}'!A1\",{impact.ToString(System.Globalization.CultureInfo.InvariantCulture)})";
                col1++;
            }
            cell.Style.Font.UnderLine = true;
        } else {
            col1 += 2;
        }
        // Always col + 7 on return, the same as the early exit above.
        return col1;
    }

    /// <summary>
    /// Writes one activity row using the after state and advances the shared row counter. From
    /// column 3 the layout is: "Act", batch number, activity code, name, total float in days, four
    /// skipped columns, and a check mark when either end of the activity is weakly critical.
    /// maxIdLength and maxNameLength track the widest code and name in pixels, for later column
    /// sizing.
    /// </summary>
    internal static void writeActivityRowAfter<TBatchNum>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsAfter, TypedIndexArray<int> actCalAfter, Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, TBatchNum batchNum, int actId) {
        col.contents = 3;
        ws.SetValue(row.contents, col.contents++, "Act");
        ws.SetValue(row.contents, col.contents++, batchNum);
        var actCode = actCodes.rawArrayUnsafe[actId];
        // Measured in the report font, so the maximum is in pixels, the unit TextRenderer returns.
        maxIdLength.contents = Math.Max(maxIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, actCode);
        // Names are looked up indirectly: actNamesAfter maps the activity id to its entry in
        // actNames.
        var actName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[actId]];
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(actName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, actName);
        // An actualFinish below int.MaxValue means the activity has finished, so its float cell is
        // skipped and stays blank.
        if (activities.rawArrayUnsafe[actId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[actId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[actId], finishFloats.rawArrayUnsafe[actId]);
            // Float is the smaller of start and finish float in minutes, divided by the minutes in
            // a work day of the activity's after calendar; int.MaxValue leaves an empty string.
            // Example: 960 minutes at 8 hours per day gives 2 days.
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        col.contents = col.contents + 4;
        // A weakly critical start or a weakly critical finish is enough for the check mark.
        if (startIsWeaklyCritical.rawArrayUnsafe[actId] || finishIsWeaklyCritical.rawArrayUnsafe[actId]) {
            ws.SetValue(row.contents, col.contents++, "✓");
        } else {
            col.contents = col.contents + 1;
        }
        // Each row gets a fixed height of 18 points with vertically centred text. The row counter
        // then moves on so the next writer starts on a fresh row.
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Decides how a driving relationship is styled from the after state. It is weakly critical
    /// only when the predecessor end the link uses and the successor are both weakly critical. The
    /// predecessor's activity type can change which of its ends the link uses, and the successor
    /// counts as weakly critical at either end.
    /// </summary>
    internal static LinkStyle getRelLinkStyleAfter(TypedIndexArray<ActivityInputs> activities, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, RelationshipType relType, int predActId, int succActId) {
        var succIsWeaklyCritical = startIsWeaklyCritical.rawArrayUnsafe[succActId] || finishIsWeaklyCritical.rawArrayUnsafe[succActId];
        RelationshipType typeAdjustedRelType;
        // The low three bits of predsOffset_activityType hold the activity type; the other bits
        // are not read here.
        switch ((ActivityType)(activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7)) {
            // A start milestone has only a start, so finish-based links from it are read as
            // start-based: FS becomes SS and FF becomes SF. A finish milestone maps the other way:
            // SS becomes FS and SF becomes FF.
            case ActivityType.StartMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.FinishToStart ? RelationshipType.StartToStart :
                    relType == RelationshipType.FinishToFinish ? RelationshipType.StartToFinish :
                    relType;
                break;
            case ActivityType.FinishMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.StartToStart ? RelationshipType.FinishToStart :
                    relType == RelationshipType.StartToFinish ? RelationshipType.FinishToFinish :
                    relType;
                break;
            default:
                typeAdjustedRelType = relType;
                break;
        }
        var startIsWeaklyCritical_pred = startIsWeaklyCritical.rawArrayUnsafe[predActId];
        var finishIsWeaklyCritical_pred = finishIsWeaklyCritical.rawArrayUnsafe[predActId];
        bool isWeaklyCritical;
        // Finish-based links use the predecessor's finish flag, and start-based links its start
        // flag. Example: an FS link from a start milestone is read as SS, so the milestone's start
        // flag and the successor's flags decide.
        switch (typeAdjustedRelType) {
            case RelationshipType.FinishToStart:
            case RelationshipType.FinishToFinish:
                isWeaklyCritical = finishIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            case RelationshipType.StartToStart:
            case RelationshipType.StartToFinish:
                isWeaklyCritical = startIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            default:
                isWeaklyCritical = false;
                break;
        }
        // writeRelRowAfter calls this only for driving relations, so the result is either the
        // plain or the weakly critical driven style.
        return isWeaklyCritical ? LinkStyle.DrivenAndWeaklyCriticalRelations : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Writes one relationship row from the after state. The columns are: "Rel", batch number,
    /// predecessor code, name and float, the relationship type abbreviation, successor code, name
    /// and float, and a check mark for driving, weakly critical links. Predecessor and successor
    /// widths go to separate maxima so their columns can be sized apart.
    /// </summary>
    internal static void writeRelRowAfter<TBatchNum>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsAfter, TypedIndexArray<int> actCalAfter, Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> relDrivingDateIsActive, TypedIndexArray<bool> relIsDriving, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, TypedIndexArray<Types.UnifiedRel> rels, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, FSharpRef<int> maxSuccIdLength, FSharpRef<int> maxSuccNameLength, TBatchNum batchNum, int relId) {
        var rel = rels.rawArrayUnsafe[relId];
        col.contents = 3;
        ws.SetValue(row.contents, col.contents++, "Rel");
        ws.SetValue(row.contents, col.contents++, batchNum);
        var predId = rel.predecessor;
        var predCode = actCodes.rawArrayUnsafe[predId];
        maxIdLength.contents = Math.Max(maxIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(predCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, predCode);
        var predName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[predId]];
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(predName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, predName);
        // The same finished test and float calculation as in the activity row, applied first to
        // the predecessor and then to the successor.
        if (activities.rawArrayUnsafe[predId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[predId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[predId], finishFloats.rawArrayUnsafe[predId]);
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        ws.SetValue(row.contents, col.contents++, Helpers.printRelTypeAbbrev(rel.type));
        var succId = rel.successor;
        var succCode = actCodes.rawArrayUnsafe[succId];
        maxSuccIdLength.contents = Math.Max(maxSuccIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(succCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, succCode);
        var succName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[succId]];
        maxSuccNameLength.contents = Math.Max(maxSuccNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(succName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, succName);
        if (activities.rawArrayUnsafe[succId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            var conv = calVersionsAfter.rawArrayUnsafe[actCalAfter.rawArrayUnsafe[succId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[succId], finishFloats.rawArrayUnsafe[succId]);
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        var relType = rel.type;
        LinkStyle linkStyle;
        // A relation whose driving date is inactive gets no style. One that is active but not
        // driving is DrivingDateOnly, and only a driving one is checked for weak criticality. Only
        // the weakly critical style writes the check mark.
        if (relDrivingDateIsActive.rawArrayUnsafe[relId]) {
            linkStyle = relIsDriving.rawArrayUnsafe[relId]
                ? getRelLinkStyleAfter(activities, startIsWeaklyCritical, finishIsWeaklyCritical, relType, predId, succId)
                : LinkStyle.DrivingDateOnly;
        } else {
            linkStyle = LinkStyle.None;
        }
        if (linkStyle == LinkStyle.DrivenAndWeaklyCriticalRelations) {
            ws.SetValue(row.contents, col.contents++, "✓");
        } else {
            col.contents = col.contents + 1;
        }
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Writes an activity row with the same columns as writeActivityRowAfter, but converts float
    /// with the before calendar versions and the before calendar assignment.
    /// </summary>
    internal static void writeActivityRowBefore<TBatchNum>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsBefore, TypedIndexArray<int> actCalBefore, Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, TBatchNum batchNum, int actId) {
        col.contents = 3;
        ws.SetValue(row.contents, col.contents++, "Act");
        ws.SetValue(row.contents, col.contents++, batchNum);
        var actCode = actCodes.rawArrayUnsafe[actId];
        maxIdLength.contents = Math.Max(maxIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(actCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, actCode);
        var actName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[actId]];
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(actName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, actName);
        if (activities.rawArrayUnsafe[actId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            // Float days use the hours per day of the activity's before calendar.
            var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[actId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[actId], finishFloats.rawArrayUnsafe[actId]);
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        col.contents = col.contents + 4;
        if (startIsWeaklyCritical.rawArrayUnsafe[actId] || finishIsWeaklyCritical.rawArrayUnsafe[actId]) {
            ws.SetValue(row.contents, col.contents++, "✓");
        } else {
            col.contents = col.contents + 1;
        }
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Applies the same milestone remapping and weak-criticality test as getRelLinkStyleAfter to
    /// the arrays it is given; writeRelRowBefore passes the before state.
    /// </summary>
    internal static LinkStyle getRelLinkStyleBefore(TypedIndexArray<ActivityInputs> activities, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, RelationshipType relType, int predActId, int succActId) {
        var succIsWeaklyCritical = startIsWeaklyCritical.rawArrayUnsafe[succActId] || finishIsWeaklyCritical.rawArrayUnsafe[succActId];
        RelationshipType typeAdjustedRelType;
        switch ((ActivityType)(activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7)) {
            case ActivityType.StartMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.FinishToStart ? RelationshipType.StartToStart :
                    relType == RelationshipType.FinishToFinish ? RelationshipType.StartToFinish :
                    relType;
                break;
            case ActivityType.FinishMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.StartToStart ? RelationshipType.FinishToStart :
                    relType == RelationshipType.StartToFinish ? RelationshipType.FinishToFinish :
                    relType;
                break;
            default:
                typeAdjustedRelType = relType;
                break;
        }
        var startIsWeaklyCritical_pred = startIsWeaklyCritical.rawArrayUnsafe[predActId];
        var finishIsWeaklyCritical_pred = finishIsWeaklyCritical.rawArrayUnsafe[predActId];
        bool isWeaklyCritical;
        switch (typeAdjustedRelType) {
            case RelationshipType.FinishToStart:
            case RelationshipType.FinishToFinish:
                isWeaklyCritical = finishIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            case RelationshipType.StartToStart:
            case RelationshipType.StartToFinish:
                isWeaklyCritical = startIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            default:
                isWeaklyCritical = false;
                break;
        }
        return isWeaklyCritical ? LinkStyle.DrivenAndWeaklyCriticalRelations : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Writes a relationship row with the same columns and link-style rules as writeRelRowAfter,
    /// converting both floats with the before calendars.
    /// </summary>
    internal static void writeRelRowBefore<TBatchNum>(TypedIndexArray<string> actCodes, TypedIndexArray<string> actNames, TypedIndexArray<int> actNamesAfter, TypedIndexArray<Types.UnifiedCalendarVersion> calVersionsBefore, TypedIndexArray<int> actCalBefore, Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<ActivityInputs> activities, TypedIndexArray<int> startFloats, TypedIndexArray<int> finishFloats, TypedIndexArray<bool> relDrivingDateIsActive, TypedIndexArray<bool> relIsDriving, TypedIndexArray<bool> startIsWeaklyCritical, TypedIndexArray<bool> finishIsWeaklyCritical, TypedIndexArray<Types.UnifiedRel> rels, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxIdLength, FSharpRef<int> maxNameLength, FSharpRef<int> maxSuccIdLength, FSharpRef<int> maxSuccNameLength, TBatchNum batchNum, int relId) {
        var rel = rels.rawArrayUnsafe[relId];
        col.contents = 3;
        ws.SetValue(row.contents, col.contents++, "Rel");
        ws.SetValue(row.contents, col.contents++, batchNum);
        var predId = rel.predecessor;
        var predCode = actCodes.rawArrayUnsafe[predId];
        maxIdLength.contents = Math.Max(maxIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(predCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, predCode);
        var predName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[predId]];
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(predName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, predName);
        if (activities.rawArrayUnsafe[predId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[predId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[predId], finishFloats.rawArrayUnsafe[predId]);
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        ws.SetValue(row.contents, col.contents++, Helpers.printRelTypeAbbrev(rel.type));
        var succId = rel.successor;
        var succCode = actCodes.rawArrayUnsafe[succId];
        maxSuccIdLength.contents = Math.Max(maxSuccIdLength.contents, System.Windows.Forms.TextRenderer.MeasureText(succCode, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, succCode);
        var succName = actNames.rawArrayUnsafe[actNamesAfter.rawArrayUnsafe[succId]];
        maxSuccNameLength.contents = Math.Max(maxSuccNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(succName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, succName);
        if (activities.rawArrayUnsafe[succId].actualFinish < int.MaxValue) {
            col.contents = col.contents + 1;
        } else {
            var conv = calVersionsBefore.rawArrayUnsafe[actCalBefore.rawArrayUnsafe[succId]].conversionFactors;
            var floatCol = col.contents++;
            var totalFloat = Math.Min(startFloats.rawArrayUnsafe[succId], finishFloats.rawArrayUnsafe[succId]);
            ws.SetValue(row.contents, floatCol, totalFloat == int.MaxValue ? (object)"" : totalFloat / (conv.HoursPerDay * 60d));
        }
        var relType = rel.type;
        LinkStyle linkStyle;
        if (relDrivingDateIsActive.rawArrayUnsafe[relId]) {
            linkStyle = relIsDriving.rawArrayUnsafe[relId]
                ? getRelLinkStyleBefore(activities, startIsWeaklyCritical, finishIsWeaklyCritical, relType, predId, succId)
                : LinkStyle.DrivingDateOnly;
        } else {
            linkStyle = LinkStyle.None;
        }
        if (linkStyle == LinkStyle.DrivenAndWeaklyCriticalRelations) {
            ws.SetValue(row.contents, col.contents++, "✓");
        } else {
            col.contents = col.contents + 1;
        }
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Writes one row for a changed workweek day of a calendar. The columns are: calendar name, the
    /// label "Workweek Hours Changed", the weekday name, then total hours and shift list before,
    /// and total hours and shift list after. The calendar name comes from the after calendar
    /// versions by the event's calendarId, and the three width maxima are updated for later column
    /// sizing.
    /// </summary>
    internal static void writeWorkweekRevisionRow(Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, System.Text.StringBuilder shiftsBuf, TimeOnly zeroTime, ListedEvent<CalendarEditedEvent, int> props, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, FSharpRef<int> maxShiftsBeforeLength, FSharpRef<int> maxShiftsAfterLength, DayOfWeek dayOfWeek, WorkShift[] beforeShifts, WorkShift[] afterShifts) {
        col.contents = 3;
        var calendarName = calendarVersionsAfter.rawArrayUnsafe[props.@event.calendarId].name;
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(calendarName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, calendarName);
        ws.SetValue(row.contents, col.contents++, "Workweek Hours Changed");
        ws.SetValue(row.contents, col.contents++, dayOfWeek.ToString());

        var beforeHoursCol = col.contents++;
        double totalHoursBefore = 0;
        foreach (var w in beforeShifts) {
            // Hours are summed from each shift's span in minutes. Example: shifts 480-720 and
            // 780-1020 give 4 + 4 = 8 hours.
            totalHoursBefore = totalHoursBefore + (w.FinishMinute - w.StartMinute) / 60d;
        }
        // A day with no working hours leaves the cell empty rather than showing 0.0 h.
        if (totalHoursBefore > 0) ws.SetValue(row.contents, beforeHoursCol, totalHoursBefore);
        // The format shows one decimal and a literal h, with the backslash escaping the h, so 7.5
        // displays as "7.5 h".
        ws.Cells[row.contents, beforeHoursCol, row.contents, beforeHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";
        string beforeShiftsString;
        if (beforeShifts.Length == 0) beforeShiftsString = "";
        else {
            // The caller's StringBuilder is reused for both lists and cleared first, so no earlier
            // contents end up in this row.
            shiftsBuf.Clear();
            for (var i = 0; i < beforeShifts.Length; i++) {
                var w = beforeShifts[i];
                // Shift minutes are added to zeroTime and shown as 24-hour times.
                // TimeOnly.AddMinutes wraps past midnight, so with zeroTime at midnight a finish
                // of 1440 shows as 00:00. Example: 480 and 720 give "08:00 - 12:00".
                shiftsBuf.Append(zeroTime.AddMinutes(w.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(w.FinishMinute).ToString("HH:mm"));
                if (i < beforeShifts.Length - 1) shiftsBuf.Append(", ");
            }
            beforeShiftsString = shiftsBuf.ToString();
        }
        // An empty list measures as the empty string, so it adds nothing to the maximum width.
        maxShiftsBeforeLength.contents = Math.Max(maxShiftsBeforeLength.contents, System.Windows.Forms.TextRenderer.MeasureText(beforeShiftsString, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, beforeShiftsString);

        var afterHoursCol = col.contents++;
        double totalHoursAfter = 0;
        foreach (var w in afterShifts) {
            totalHoursAfter = totalHoursAfter + (w.FinishMinute - w.StartMinute) / 60d;
        }
        if (totalHoursAfter > 0) ws.SetValue(row.contents, afterHoursCol, totalHoursAfter);
        ws.Cells[row.contents, afterHoursCol, row.contents, afterHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";
        string afterShiftsString;
        if (afterShifts.Length == 0) afterShiftsString = "";
        else {
            shiftsBuf.Clear();
            for (var i = 0; i < afterShifts.Length; i++) {
                var w = afterShifts[i];
                shiftsBuf.Append(zeroTime.AddMinutes(w.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(w.FinishMinute).ToString("HH:mm"));
                if (i < afterShifts.Length - 1) shiftsBuf.Append(", ");
            }
            afterShiftsString = shiftsBuf.ToString();
        }
        maxShiftsAfterLength.contents = Math.Max(maxShiftsAfterLength.contents, System.Windows.Forms.TextRenderer.MeasureText(afterShiftsString, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, afterShiftsString);
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Writes one row for a calendar exception on a single date, with the same hour and shift
    /// columns as writeWorkweekRevisionRow. The date takes the place of the weekday column.
    /// </summary>
    internal static void writeExceptionRevisionRow(Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, System.Text.StringBuilder shiftsBuf, TimeOnly zeroTime, ListedEvent<CalendarEditedEvent, int> props, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, FSharpRef<int> maxShiftsBeforeLength, FSharpRef<int> maxShiftsAfterLength, DateTime date, WorkShift[] beforeShifts, WorkShift[] afterShifts, int revType) {
        col.contents = 3;
        var calendarName = calendarVersionsAfter.rawArrayUnsafe[props.@event.calendarId].name;
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(calendarName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, calendarName);
        string revision;
        // revType -1 means removed, 0 modified and 1 added; any other value throws.
        switch (revType) {
            case -1:
                revision = "Exception Removed";
                break;
            case 0:
                revision = "Exception Modified";
                break;
            case 1:
                revision = "Exception Added";
                break;

            default:
                throw new Exception("impossible");
        }
        ws.SetValue(row.contents, col.contents++, revision);
        // The date is written as text, with a two-digit day, the culture's abbreviated month name
        // and a four-digit year, not as an Excel date value.
        ws.SetValue(row.contents, col.contents++, date.ToString("dd-MMM-yyyy"));

        var beforeHoursCol = col.contents++;
        double totalHoursBefore = 0;
        foreach (var w in beforeShifts) {
            totalHoursBefore = totalHoursBefore + (w.FinishMinute - w.StartMinute) / 60d;
        }
        if (totalHoursBefore > 0) ws.SetValue(row.contents, beforeHoursCol, totalHoursBefore);
        ws.Cells[row.contents, beforeHoursCol, row.contents, beforeHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";
        string beforeShiftsString;
        if (beforeShifts.Length == 0) beforeShiftsString = "";
        else {
            shiftsBuf.Clear();
            for (var i = 0; i < beforeShifts.Length; i++) {
                var w = beforeShifts[i];
                shiftsBuf.Append(zeroTime.AddMinutes(w.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(w.FinishMinute).ToString("HH:mm"));
                if (i < beforeShifts.Length - 1) shiftsBuf.Append(", ");
            }
            beforeShiftsString = shiftsBuf.ToString();
        }
        maxShiftsBeforeLength.contents = Math.Max(maxShiftsBeforeLength.contents, System.Windows.Forms.TextRenderer.MeasureText(beforeShiftsString, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, beforeShiftsString);

        var afterHoursCol = col.contents++;
        double totalHoursAfter = 0;
        foreach (var w in afterShifts) {
            totalHoursAfter = totalHoursAfter + (w.FinishMinute - w.StartMinute) / 60d;
        }
        if (totalHoursAfter > 0) ws.SetValue(row.contents, afterHoursCol, totalHoursAfter);
        ws.Cells[row.contents, afterHoursCol, row.contents, afterHoursCol].Style.Numberformat.Format = "#,##0.0 \\h";
        string afterShiftsString;
        if (afterShifts.Length == 0) afterShiftsString = "";
        else {
            shiftsBuf.Clear();
            for (var i = 0; i < afterShifts.Length; i++) {
                var w = afterShifts[i];
                shiftsBuf.Append(zeroTime.AddMinutes(w.StartMinute).ToString("HH:mm")).Append(" - ").Append(zeroTime.AddMinutes(w.FinishMinute).ToString("HH:mm"));
                if (i < afterShifts.Length - 1) shiftsBuf.Append(", ");
            }
            afterShiftsString = shiftsBuf.ToString();
        }
        maxShiftsAfterLength.contents = Math.Max(maxShiftsAfterLength.contents, System.Windows.Forms.TextRenderer.MeasureText(afterShiftsString, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, afterShiftsString);
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Writes one row for a calendar's changed time-period conversion factor. The columns are:
    /// name, "Time Period Redefined", the factor's name, the before value and the after value, both
    /// formatted as hours.
    /// </summary>
    internal static void writeTimePeriodRevisionRow<TBeforeFactor, TAfterFactor>(Core.TextMeasurer textMeasurer, ExcelWorksheet ws, TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersionsAfter, ListedEvent<CalendarEditedEvent, int> props, FSharpRef<int> row, FSharpRef<int> col, FSharpRef<int> maxNameLength, int convFactorIdx, TBeforeFactor beforeFactor, TAfterFactor afterFactor) {
        col.contents = 3;
        var calendarName = calendarVersionsAfter.rawArrayUnsafe[props.@event.calendarId].name;
        maxNameLength.contents = Math.Max(maxNameLength.contents, System.Windows.Forms.TextRenderer.MeasureText(calendarName, textMeasurer.font).Width);
        ws.SetValue(row.contents, col.contents++, calendarName);
        ws.SetValue(row.contents, col.contents++, "Time Period Redefined");
        string factorName;
        // convFactorIdx 0 to 3 selects hours per day, week, month or year; any other value throws.
        switch (convFactorIdx) {
            case 0:
                factorName = "Hours/Day";
                break;
            case 1:
                factorName = "Hours/Week";
                break;
            case 2:
                factorName = "Hours/Month";
                break;
            case 3:
                factorName = "Hours/Year";
                break;

            default:
                throw new Exception("impossible");
        }
        ws.SetValue(row.contents, col.contents++, factorName);
        var beforeCol = col.contents++;
        ws.SetValue(row.contents, beforeCol, beforeFactor);
        ws.Cells[row.contents, beforeCol, row.contents, beforeCol].Style.Numberformat.Format = "#,##0.0 \\h";
        // The column after each value is skipped so the before and after values line up with the
        // hours columns of the workweek and exception rows, whose shift lists fill those skipped
        // positions.
        col.contents = col.contents + 1;
        var afterCol = col.contents++;
        ws.SetValue(row.contents, afterCol, afterFactor);
        ws.Cells[row.contents, afterCol, row.contents, afterCol].Style.Numberformat.Format = "#,##0.0 \\h";
        col.contents = col.contents + 1;
        ws.Row(row.contents).Height = 18d;
        ws.Row(row.contents).Style.VerticalAlignment = ExcelVerticalAlignment.Center;
        row.contents = row.contents + 1;
    }

    /// <summary>
    /// Computes a driving relationship's link style from the before arrays, with the same milestone
    /// remapping and both-ends rule as getRelLinkStyleAfter.
    /// </summary>
    internal static LinkStyle getLinkStyleBefore(TypedIndexArray<ActivityInputs> activitiesBefore, TypedIndexArray<bool> startIsWeaklyCriticalBefore, TypedIndexArray<bool> finishIsWeaklyCriticalBefore, RelationshipType relType, int predActId, int succActId) {
        var succIsWeaklyCritical = startIsWeaklyCriticalBefore.rawArrayUnsafe[succActId] || finishIsWeaklyCriticalBefore.rawArrayUnsafe[succActId];
        RelationshipType typeAdjustedRelType;
        switch ((ActivityType)(activitiesBefore.rawArrayUnsafe[predActId].predsOffset_activityType & 7)) {
            case ActivityType.StartMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.FinishToStart ? RelationshipType.StartToStart :
                    relType == RelationshipType.FinishToFinish ? RelationshipType.StartToFinish :
                    relType;
                break;
            case ActivityType.FinishMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.StartToStart ? RelationshipType.FinishToStart :
                    relType == RelationshipType.StartToFinish ? RelationshipType.FinishToFinish :
                    relType;
                break;
            default:
                typeAdjustedRelType = relType;
                break;
        }
        var startIsWeaklyCritical_pred = startIsWeaklyCriticalBefore.rawArrayUnsafe[predActId];
        var finishIsWeaklyCritical_pred = finishIsWeaklyCriticalBefore.rawArrayUnsafe[predActId];
        bool isWeaklyCritical;
        switch (typeAdjustedRelType) {
            case RelationshipType.FinishToStart:
            case RelationshipType.FinishToFinish:
                isWeaklyCritical = finishIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            case RelationshipType.StartToStart:
            case RelationshipType.StartToFinish:
                isWeaklyCritical = startIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            default:
                isWeaklyCritical = false;
                break;
        }
        return isWeaklyCritical ? LinkStyle.DrivenAndWeaklyCriticalRelations : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Counterpart of getLinkStyleBefore, reading the after arrays.
    /// </summary>
    internal static LinkStyle getLinkStyleAfter(TypedIndexArray<ActivityInputs> activitiesAfter, TypedIndexArray<bool> startIsWeaklyCriticalAfter, TypedIndexArray<bool> finishIsWeaklyCriticalAfter, RelationshipType relType, int predActId, int succActId) {
        var succIsWeaklyCritical = startIsWeaklyCriticalAfter.rawArrayUnsafe[succActId] || finishIsWeaklyCriticalAfter.rawArrayUnsafe[succActId];
        RelationshipType typeAdjustedRelType;
        switch ((ActivityType)(activitiesAfter.rawArrayUnsafe[predActId].predsOffset_activityType & 7)) {
            case ActivityType.StartMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.FinishToStart ? RelationshipType.StartToStart :
                    relType == RelationshipType.FinishToFinish ? RelationshipType.StartToFinish :
                    relType;
                break;
            case ActivityType.FinishMilestone:
                typeAdjustedRelType =
                    relType == RelationshipType.StartToStart ? RelationshipType.FinishToStart :
                    relType == RelationshipType.StartToFinish ? RelationshipType.FinishToFinish :
                    relType;
                break;
            default:
                typeAdjustedRelType = relType;
                break;
        }
        var startIsWeaklyCritical_pred = startIsWeaklyCriticalAfter.rawArrayUnsafe[predActId];
        var finishIsWeaklyCritical_pred = finishIsWeaklyCriticalAfter.rawArrayUnsafe[predActId];
        bool isWeaklyCritical;
        switch (typeAdjustedRelType) {
            case RelationshipType.FinishToStart:
            case RelationshipType.FinishToFinish:
                isWeaklyCritical = finishIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            case RelationshipType.StartToStart:
            case RelationshipType.StartToFinish:
                isWeaklyCritical = startIsWeaklyCritical_pred && succIsWeaklyCritical;
                break;
            default:
                isWeaklyCritical = false;
                break;
        }
        return isWeaklyCritical ? LinkStyle.DrivenAndWeaklyCriticalRelations : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Builds the summary text for a period's revisions. With no net impact it is one sentence,
    /// worded for singular or plural. Otherwise it states impactString days of net impact and adds
    /// a second paragraph on how the target moved from the period half-step to the period end, with
    /// both dates formatted by Helpers.getP6DateOrDateTimeString.
    /// </summary>
    internal static string describeRevisionImpact(Core.PeriodData period, int numRevisions, int revisionImpact, string targetString, string impactString, string disclaimer) {
        // Zero impact is checked before the count, so a single revision with no impact still gets
        // the no-net-impact sentence, for example "there was 1 schedule revision..., but it had no
        // net impact".
        if (revisionImpact == 0) {
            var wasOrWere = numRevisions == 1 ? "was" : "were";
            var revisionOrRevisions = numRevisions == 1 ? "revision" : "revisions";
            var itOrThey = numRevisions == 1 ? "it" : "they";
            return $"In period {period.periodNumber}, there {wasOrWere} {numRevisions.ToString("#,##0")} schedule {revisionOrRevisions}{disclaimer}, but {itOrThey} had no net impact on the {targetString}.";
        }
        else if (numRevisions == 1)  {
            // The text says "advanced" only when targetFinishAtHalfStep is strictly earlier than
            // targetFinishAtFinish; equal or later reads "retreated".
            return $"In period {period.periodNumber}, there was one schedule revision, which caused {impactString} days of net revision impact to the {targetString}."
            + "\n\n"
            + $"As a result, the {targetString} {(DateTime.Compare(period.targetFinishAtHalfStep, period.targetFinishAtFinish) < 0 ? "advanced" : "retreated")} from {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtHalfStep)} at the period half-step to {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtFinish)} at the end of the period.";
        } else {
            // Example: 12 revisions read "there were 12 schedule revisions", followed by the
            // disclaimer text passed in.
            return $"In period {period.periodNumber}, there were {numRevisions.ToString("#,###")} schedule revisions{disclaimer}, some or all of which contributed to {impactString} days of net revision impact to the {targetString}."
            + "\n\n"
            + $"As a result, the {targetString} {(DateTime.Compare(period.targetFinishAtHalfStep, period.targetFinishAtFinish) < 0 ? "advanced" : "retreated")} from {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtHalfStep)} at the period half-step to {Da.Shared.Helpers.getP6DateOrDateTimeString(period.targetFinishAtFinish)} at the end of the period.";
        }
    }

    /// <summary>
    /// Adds the sidebar entry for one revision table. worksheetInfo maps each table that has a
    /// worksheet to its sheet, last row, first column and last column. A table with no entry there
    /// gets a greyed, unlinked entry. The entry is marked current when the table equals hostTable,
    /// the table whose sheet holds the sidebar.
    /// </summary>
    internal static void addSidebarTableLink(Core.PeriodData period, Core.TextMeasurer textMeasurer, Dictionary<RevisionTable, Tuple<ExcelWorksheet, int, int, int>> worksheetInfo, FSharpRef<FSharpValueOption<string>> firstPresentTableLabel, ExcelWorksheet ws, RevisionTable hostTable, List<(bool, ExcelShape)> sidebarTextBoxes, RevisionTable table, string label) {
        if (!worksheetInfo.TryGetValue(table, out var info)) addUnavailableSidebarLink(textMeasurer, ws, label, sidebarTextBoxes);
        else {
            var firstCol = info.Item3;
            var lastRow = info.Item2;
            var lastCol = info.Item4;
            // Records the label of the first table found with a worksheet; later calls leave it
            // unchanged.
            if (firstPresentTableLabel.contents is {Tag: FSharpValueOption<string>.Tags.ValueNone})
                firstPresentTableLabel.contents =
                    FSharpValueOption<string>.NewValueSome(label);
            // The revision count shown is lastRow - 5, the same value RevisionCountSelector
            // computes.
            addSidebarLink<int, int>(period, textMeasurer, ws, label, lastRow - 5, firstCol, lastCol - 1,
                hostTable.Equals(table, LanguagePrimitives.GenericEqualityComparer),
                sidebarTextBoxes);
        }
    }

    /// <summary>
    /// Identifies a revision table: one of the two fixed tables for activity and relationship
    /// additions and removals, or one table per SyntheticEventKind. It is the key of the
    /// worksheetInfo dictionary, so Equals and GetHashCode must agree. The tags are 0, 1 and 2, in
    /// that order.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class RevisionTable : IEquatable<RevisionTable>, IStructuralEquatable, IComparable<RevisionTable>, IComparable, IStructuralComparable {
        /// <summary>
        /// The two cases that carry no data are single shared instances, returned by
        /// ActRelAdditions and ActRelRemovals.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly RevisionTable _unique_ActRelAdditions = new RevisionTable._ActRelAdditions();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly RevisionTable _unique_ActRelRemovals = new RevisionTable._ActRelRemovals();

        [DebuggerNonUserCode]
        internal RevisionTable() {
        }
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RevisionTable ActRelAdditions {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get {
                return _unique_ActRelAdditions;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsActRelAdditions {
            [DebuggerNonUserCode]
            get { return this is RevisionTable._ActRelAdditions; }
        }
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static RevisionTable ActRelRemovals {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get {
                return _unique_ActRelRemovals;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsActRelRemovals {
            [DebuggerNonUserCode]
            get { return this is RevisionTable._ActRelRemovals; }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        public static RevisionTable NewEventKindTable(SyntheticEventKind item) {
            return (RevisionTable)new RevisionTable.EventKindTable(item);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [DebuggerNonUserCode]
        public bool IsEventKindTable {
            [DebuggerNonUserCode]
            get { return this is RevisionTable.EventKindTable; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag {
            [DebuggerNonUserCode]
            get {
                // The tag is found by type tests: EventKindTable is 2, _ActRelRemovals is 1, and
                // otherwise 0, the additions case.
                if (this is RevisionTable.EventKindTable) return 2;
                else return this is RevisionTable._ActRelRemovals ? 1 : 0;
            }
        }
        [DebuggerNonUserCode]
        internal object __DebugDisplay() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RevisionTable, string>>(new PrintfFormat<FSharpFunc<RevisionTable, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
        }

        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<RevisionTable, string>>(new PrintfFormat<FSharpFunc<RevisionTable, string>, Unit, string, string, RevisionTable>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by tag first, so both fixed tables come before every event-kind table, then by
        /// event kind under F# generic comparison. A null argument sorts before this instance.
        /// </summary>
        public int CompareTo(RevisionTable obj) {
            if (obj is null) return 1;
            var thisTag = Tag;
            var objTag = obj.Tag;
            if (thisTag != objTag) return thisTag - objTag;
            if (this is RevisionTable.EventKindTable thisEventKind) {
                var objEventKind = (RevisionTable.EventKindTable)obj;
                return thisEventKind.item.CompareTo((object)objEventKind.item, LanguagePrimitives.GenericComparer);
            }
            return 0;
        }

        public int CompareTo(object obj) {
            return CompareTo((RevisionTable)obj);
        }

        /// <summary>
        /// The same ordering, with the caller's comparer used for the event kind.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) {
            var other = (RevisionTable)obj;
            if (other is null) return 1;
            var thisTag = Tag;
            var otherTag = other.Tag;
            if (thisTag != otherTag) return thisTag - otherTag;
            if (this is RevisionTable.EventKindTable thisEventKind) {
                var otherEventKind = (RevisionTable.EventKindTable)other;
                return thisEventKind.item.CompareTo((object)otherEventKind.item, comp);
            }
            return 0;
        }

        /// <summary>
        /// Event-kind tables mix the tag value 2 with the item's hash; the fixed tables hash to
        /// their tag, 0 or 1.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            if (this is RevisionTable.EventKindTable eventKind) {
                var hash = 2;
                hash = -1640531527 + (eventKind.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            return Tag;
        }

        public sealed override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Equal when the tags match and, for event-kind tables, the items are equal under the
        /// given comparer. An argument that is not a RevisionTable is never equal.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            if (!(obj is RevisionTable other)) return false;
            if (Tag != other.Tag) return false;
            if (this is RevisionTable.EventKindTable thisEventKind) {
                var otherEventKind = (RevisionTable.EventKindTable)other;
                return thisEventKind.item.Equals((object)otherEventKind.item, comp);
            }
            return true;
        }

        public bool Equals(RevisionTable obj) {
            if (obj is null) return false;
            if (Tag != obj.Tag) return false;
            if (this is RevisionTable.EventKindTable thisEventKind) {
                var objEventKind = (RevisionTable.EventKindTable)obj;
                return thisEventKind.item.Equals(objEventKind.item);
            }
            return true;
        }

        public sealed override bool Equals(object obj) {
            return obj is RevisionTable other && Equals(other);
        }

        /// <summary>
        /// Case class for ActRelAdditions; only the shared instance is created.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RevisionTable.ActRelAdditionsDebugView))]
        internal class _ActRelAdditions : RevisionTable {
            [DebuggerNonUserCode]
            internal _ActRelAdditions() {
            }
        }

        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RevisionTable.ActRelRemovalsDebugView))]
        internal class _ActRelRemovals : RevisionTable {
            [DebuggerNonUserCode]
            internal _ActRelRemovals() {
            }
        }

        /// <summary>
        /// Case class that holds the event kind; instances are made through NewEventKindTable.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        [DebuggerTypeProxy(typeof(RevisionTable.EventKindTableDebugView))]
        public class EventKindTable : RevisionTable {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly SyntheticEventKind item;

            [DebuggerNonUserCode]
            internal EventKindTable(SyntheticEventKind item) {
                this.item = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public SyntheticEventKind Item {
                [DebuggerNonUserCode]
                get {
                    return item;
                }
            }
        }

        /// <summary>
        /// Debugger proxies: each shows the wrapped case, and the event-kind proxy also exposes its
        /// Item.
        /// </summary>
        internal class ActRelAdditionsDebugView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RevisionTable._ActRelAdditions _obj;
            [DebuggerNonUserCode]
            public ActRelAdditionsDebugView(RevisionTable._ActRelAdditions obj)
            {
                this._obj = obj;
            }
        }

        internal class ActRelRemovalsDebugView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RevisionTable._ActRelRemovals _obj;
            [DebuggerNonUserCode]
            public ActRelRemovalsDebugView(RevisionTable._ActRelRemovals obj)
            {
                this._obj = obj;
            }
        }

        internal class EventKindTableDebugView {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal RevisionTable.EventKindTable _obj;
            [DebuggerNonUserCode]
            public EventKindTableDebugView(RevisionTable.EventKindTable obj)
            {
                this._obj = obj;
            }
            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public SyntheticEventKind Item {
                [DebuggerNonUserCode]
                get {
                    return _obj.item;
                }
            }
        }
    }

    /// <summary>
    /// One entry of an activity's sequence: the period and the event-type flags packed into _word,
    /// plus the at-complete duration in minutes at the period half-step and at the period finish.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct PeriodAtCompleteDurationEvents : IEquatable<PeriodAtCompleteDurationEvents>, IStructuralEquatable, IComparable<PeriodAtCompleteDurationEvents>, IComparable, IStructuralComparable {
        /// <summary>
        /// The low 23 bits hold the period index; the bits above hold the
        /// AtCompleteDurationEventType flags.
        /// </summary>
        internal readonly int _word;
        internal readonly int _halfStepAtCompleteDuration;
        internal readonly int _periodFinishAtCompleteDuration;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int word {
            [DebuggerNonUserCode]
            get {
                return _word;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int halfStepAtCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _halfStepAtCompleteDuration;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int periodFinishAtCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _periodFinishAtCompleteDuration;
            }
        }
        /// <summary>
        /// Compares _word first, so the event-type bits, which sit higher, decide before the period
        /// does; then the two durations.
        /// </summary>
        public int CompareTo(PeriodAtCompleteDurationEvents obj) {
            var result = _word.CompareTo(obj._word);
            if (result != 0) return result;
            result = _halfStepAtCompleteDuration.CompareTo(obj._halfStepAtCompleteDuration);
            if (result != 0) return result;
            return _periodFinishAtCompleteDuration.CompareTo(obj._periodFinishAtCompleteDuration);
        }
        public int CompareTo(object obj) {
            return CompareTo((PeriodAtCompleteDurationEvents)obj);
        }
        public int CompareTo(object obj, IComparer comp) {
            return CompareTo((PeriodAtCompleteDurationEvents)obj);
        }
        /// <summary>
        /// Hashes all three fields in the reverse of the comparison order, folding each into the
        /// running hash with shifts.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (_periodFinishAtCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_halfStepAtCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_word + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            return obj is PeriodAtCompleteDurationEvents other && Equals(other);
        }
        /// <summary>
        /// Packs eventType above bit 23 and ORs in the period, which must fit in 23 bits (at most
        /// 8,388,607) or it would overwrite type bits. Example: ActCalendarRevision (4) in period 3
        /// gives 4 &lt;&lt; 23 | 3 = 33,554,435. Even with every flag set, the type bits stay below
        /// the sign bit, so the right shift in EventType recovers them unchanged.
        /// </summary>
        public PeriodAtCompleteDurationEvents(int period, AtCompleteDurationEventType eventType, int halfStepAtCompleteDuration, int periodFinishAtCompleteDuration) {
            _word = (int)eventType << 23 | period;
            _halfStepAtCompleteDuration = halfStepAtCompleteDuration;
            _periodFinishAtCompleteDuration = periodFinishAtCompleteDuration;
        }
        public int Period {
            get {
                // 8,388,607 is 2^23 - 1, the mask for the low 23 bits.
                return _word & 8388607;
            }
        }
        public AtCompleteDurationEventType EventType {
            get {
                return (AtCompleteDurationEventType)(_word >> 23);
            }
        }
        public int HalfStepAtCompleteDuration {
            get {
                return _halfStepAtCompleteDuration;
            }
        }
        public int PeriodFinishAtCompleteDuration {
            get {
                return _periodFinishAtCompleteDuration;
            }
        }
        public bool Equals(PeriodAtCompleteDurationEvents obj) {
            return _word == obj._word
                && _halfStepAtCompleteDuration == obj._halfStepAtCompleteDuration
                && _periodFinishAtCompleteDuration == obj._periodFinishAtCompleteDuration;
        }
        public override bool Equals(object obj) {
            return obj is PeriodAtCompleteDurationEvents other && Equals(other);
        }
    }

    /// <summary>
    /// Uses the same packed layout as PeriodAtCompleteDurationEvents, but the low 23 bits hold an
    /// activity id. These are the entries of each period's event list that the merge reads.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public readonly struct ActivityAtCompleteDurationEvents : IEquatable<ActivityAtCompleteDurationEvents>, IStructuralEquatable, IComparable<ActivityAtCompleteDurationEvents>, IComparable, IStructuralComparable {
        internal readonly int _word;
        internal readonly int _halfStepAtCompleteDuration;
        internal readonly int _periodFinishAtCompleteDuration;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int word {
            [DebuggerNonUserCode]
            get {
                return _word;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int halfStepAtCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _halfStepAtCompleteDuration;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int periodFinishAtCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _periodFinishAtCompleteDuration;
            }
        }
        public int CompareTo(ActivityAtCompleteDurationEvents obj) {
            var result = _word.CompareTo(obj._word);
            if (result != 0) return result;
            result = _halfStepAtCompleteDuration.CompareTo(obj._halfStepAtCompleteDuration);
            if (result != 0) return result;
            return _periodFinishAtCompleteDuration.CompareTo(obj._periodFinishAtCompleteDuration);
        }
        public int CompareTo(object obj) {
            return CompareTo((ActivityAtCompleteDurationEvents)obj);
        }
        public int CompareTo(object obj, IComparer comp) {
            return CompareTo((ActivityAtCompleteDurationEvents)obj);
        }
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (_periodFinishAtCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_halfStepAtCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_word + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            return obj is ActivityAtCompleteDurationEvents other && Equals(other);
        }
        public ActivityAtCompleteDurationEvents(int act, AtCompleteDurationEventType eventType, int halfStepAtCompleteDuration, int periodFinishAtCompleteDuration) {
            // The activity id must not exceed MaxAct, the largest value the 23-bit field can hold.
            _word = (int)eventType << 23 | act;
            _halfStepAtCompleteDuration = halfStepAtCompleteDuration;
            _periodFinishAtCompleteDuration = periodFinishAtCompleteDuration;
        }
        public int Act {
            get {
                return _word & 8388607;
            }
        }
        public AtCompleteDurationEventType EventType {
            get {
                return (AtCompleteDurationEventType)(_word >> 23);
            }
        }
        public int HalfStepAtCompleteDuration {
            get {
                return _halfStepAtCompleteDuration;
            }
        }
        public int PeriodFinishAtCompleteDuration {
            get {
                return _periodFinishAtCompleteDuration;
            }
        }
        /// <summary>
        /// Rebuilds the event with a period index in place of the activity id, keeping the type
        /// flags and both durations.
        /// </summary>
        public PeriodAtCompleteDurationEvents ToPeriodAtCompleteDurationEvents(int period) {
            return new PeriodAtCompleteDurationEvents(period, (AtCompleteDurationEventType)(_word >> 23), _halfStepAtCompleteDuration, _periodFinishAtCompleteDuration);
        }
        /// <summary>
        /// The largest activity id the packed layout can store.
        /// </summary>
        public static int MaxAct {
            get {
                return 8388607;
            }
        }
        public bool Equals(ActivityAtCompleteDurationEvents obj) {
            return _word == obj._word
                && _halfStepAtCompleteDuration == obj._halfStepAtCompleteDuration
                && _periodFinishAtCompleteDuration == obj._periodFinishAtCompleteDuration;
        }
        public override bool Equals(object obj) {
            return obj is ActivityAtCompleteDurationEvents other && Equals(other);
        }
    }

    /// <summary>
    /// An activity id with its events in period order, as the merge emits them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct AtCompleteDurationEventsSequence : IEquatable<AtCompleteDurationEventsSequence>, IStructuralEquatable, IComparable<AtCompleteDurationEventsSequence>, IComparable, IStructuralComparable {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _act;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly PeriodAtCompleteDurationEvents[] _sequence;
        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int act {
            [DebuggerNonUserCode]
            get {
                return _act;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public PeriodAtCompleteDurationEvents[] sequence {
            [DebuggerNonUserCode]
            get {
                return _sequence;
            }
        }
        public AtCompleteDurationEventsSequence(int act, PeriodAtCompleteDurationEvents[] sequence) {
            _act = act;
            _sequence = sequence;
        }
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AtCompleteDurationEventsSequence, string>>(new PrintfFormat<FSharpFunc<AtCompleteDurationEventsSequence, string>, Unit, string, string, AtCompleteDurationEventsSequence>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders by activity id, then compares the event arrays under F# generic comparison.
        /// </summary>
        public int CompareTo(AtCompleteDurationEventsSequence obj) {
            var result = _act.CompareTo(obj._act);
            if (result != 0) return result;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(LanguagePrimitives.GenericComparer, _sequence, obj._sequence);
        }
        public int CompareTo(object obj) {
            return CompareTo((AtCompleteDurationEventsSequence)obj);
        }
        public int CompareTo(object obj, IComparer comp) {
            var other = (AtCompleteDurationEventsSequence)obj;
            var result = _act.CompareTo(other._act);
            if (result != 0) return result;
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comp, _sequence, other._sequence);
        }
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _sequence) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_act + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            if (!(obj is AtCompleteDurationEventsSequence other)) return false;
            if (_act != other._act) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _sequence, other._sequence);
        }
        /// <summary>
        /// Compares the arrays element by element under F# structural equality, not by reference.
        /// </summary>
        public bool Equals(AtCompleteDurationEventsSequence obj) {
            if (_act != obj._act) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_sequence, obj._sequence);
        }
        public override bool Equals(object obj) {
            return obj is AtCompleteDurationEventsSequence other && Equals(other);
        }
    }

    /// <summary>
    /// Holds firstAct for the predicate passed to IndexOfFirstTrue; Invoke accepts any event whose
    /// activity id is firstAct or above.
    /// </summary>
    [Serializable]
    internal sealed class FirstActPredicate {
        public int firstAct;
        public FirstActPredicate(int firstAct) {
            this.firstAct = firstAct;
        }
        internal bool Invoke(ActivityAtCompleteDurationEvents events) {
            return events.Act >= firstAct;
        }
    }

    /// <summary>
    /// Wraps the per-activity event sequences from precomputeTableMetadata, indexed by activity id.
    /// A null slot means the activity has no events.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class PrecomputedMetadata : IEquatable<PrecomputedMetadata>, IStructuralEquatable {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal TypedIndexArray<PeriodAtCompleteDurationEvents[]> _activityAtCompleteDurationEvents;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public TypedIndexArray<PeriodAtCompleteDurationEvents[]> activityAtCompleteDurationEvents {
            [DebuggerNonUserCode]
            get {
                return _activityAtCompleteDurationEvents;
            }
        }
        public PrecomputedMetadata(TypedIndexArray<PeriodAtCompleteDurationEvents[]> activityAtCompleteDurationEvents) {
            _activityAtCompleteDurationEvents = activityAtCompleteDurationEvents;
        }
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PrecomputedMetadata, string>>(new PrintfFormat<FSharpFunc<PrecomputedMetadata, string>, Unit, string, string, PrecomputedMetadata>("%+A")).Invoke(this);
        }
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, _activityAtCompleteDurationEvents) + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public sealed override int GetHashCode() {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            if (!(obj is PrecomputedMetadata other)) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, _activityAtCompleteDurationEvents, other._activityAtCompleteDurationEvents);
        }
        public bool Equals(PrecomputedMetadata obj) {
            if (obj is null) return false;
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(_activityAtCompleteDurationEvents, obj._activityAtCompleteDurationEvents);
        }
        public sealed override bool Equals(object obj) {
            return obj is PrecomputedMetadata other && Equals(other);
        }
    }

    /// <summary>
    /// One neighbouring event as read for the impact columns: its period index, a single event
    /// type, and the at-complete duration in minutes chosen for that type.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct AtCompleteDurationEvent : IEquatable<AtCompleteDurationEvent>, IStructuralEquatable, IComparable<AtCompleteDurationEvent>, IComparable, IStructuralComparable {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _period;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly AtCompleteDurationEventType _eventType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _atCompleteDuration;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public int period {
            [DebuggerNonUserCode]
            get {
                return _period;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public AtCompleteDurationEventType eventType {
            [DebuggerNonUserCode]
            get {
                return _eventType;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public int atCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _atCompleteDuration;
            }
        }
        public AtCompleteDurationEvent(int period, AtCompleteDurationEventType eventType, int atCompleteDuration) {
            _period = period;
            _eventType = eventType;
            _atCompleteDuration = atCompleteDuration;
        }
        public override string ToString() {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AtCompleteDurationEvent, string>>(new PrintfFormat<FSharpFunc<AtCompleteDurationEvent, string>, Unit, string, string, AtCompleteDurationEvent>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Orders by period, then by event type value, then by duration.
        /// </summary>
        public int CompareTo(AtCompleteDurationEvent obj) {
            var result = _period.CompareTo(obj._period);
            if (result != 0) return result;
            result = ((int)_eventType).CompareTo((int)obj._eventType);
            if (result != 0) return result;
            return _atCompleteDuration.CompareTo(obj._atCompleteDuration);
        }
        public int CompareTo(object obj) {
            return CompareTo((AtCompleteDurationEvent)obj);
        }
        public int CompareTo(object obj, IComparer comp) {
            return CompareTo((AtCompleteDurationEvent)obj);
        }
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (_atCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + ((int)_eventType + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_period + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public override int GetHashCode() {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            return obj is AtCompleteDurationEvent other && Equals(other);
        }
        /// <summary>
        /// Marker for no event: period and duration are int.MinValue and the type is None. Callers
        /// detect it by testing the type against None.
        /// </summary>
        public static AtCompleteDurationEvent Empty {
            get {
                return new AtCompleteDurationEvent(period: Int32.MinValue, eventType: AtCompleteDurationEventType.None, atCompleteDuration: Int32.MinValue);
            }
        }
        public bool Equals(AtCompleteDurationEvent obj) {
            return _period == obj._period
                && _eventType == obj._eventType
                && _atCompleteDuration == obj._atCompleteDuration;
        }
        public override bool Equals(object obj) {
            return obj is AtCompleteDurationEvent other && Equals(other);
        }
    }

    /// <summary>
    /// The previous event, the current at-complete duration and the next event around one event of
    /// an activity, as getAdjacentEvents returns them.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public readonly struct AdjacentEvents : IEquatable<AdjacentEvents>, IStructuralEquatable, IComparable<AdjacentEvents>, IComparable, IStructuralComparable {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly AtCompleteDurationEvent _prev;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _currAtCompleteDuration;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly AtCompleteDurationEvent _next;

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public AtCompleteDurationEvent prev {
            [DebuggerNonUserCode]
            get {
                return _prev;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public int currAtCompleteDuration {
            [DebuggerNonUserCode]
            get {
                return _currAtCompleteDuration;
            }
        }
        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public AtCompleteDurationEvent next {
            [DebuggerNonUserCode]
            get {
                return _next;
            }
        }
        public AdjacentEvents(AtCompleteDurationEvent prev, int currAtCompleteDuration, AtCompleteDurationEvent next) {
            _prev = prev;
            _currAtCompleteDuration = currAtCompleteDuration;
            _next = next;
        }
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<AdjacentEvents, string>>(new PrintfFormat<FSharpFunc<AdjacentEvents, string>, Unit, string, string, AdjacentEvents>("%+A")).Invoke(this);
        }
        /// <summary>
        /// Goes through the comparer overload with F# generic comparison, comparing prev, then the
        /// current duration, then next.
        /// </summary>
        public int CompareTo(AdjacentEvents obj) {
            return CompareTo((object)obj, LanguagePrimitives.GenericComparer);
        }
        public int CompareTo(object obj)
        {
            return CompareTo((AdjacentEvents)obj);
        }
        public int CompareTo(object obj, IComparer comp) {
            var other = (AdjacentEvents)obj;
            var result = _prev.CompareTo((object)other._prev, comp);
            if (result != 0) return result;
            result = _currAtCompleteDuration.CompareTo(other._currAtCompleteDuration);
            if (result != 0) return result;
            return _next.CompareTo((object)other._next, comp);
        }
        public int GetHashCode(IEqualityComparer comp) {
            var hash = 0;
            hash = -1640531527 + (_next.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_currAtCompleteDuration + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (_prev.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            return hash;
        }
        public override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }
        public bool Equals(object obj, IEqualityComparer comp) {
            if (!(obj is AdjacentEvents other)) return false;
            return _prev.Equals((object)other._prev, comp)
                && _currAtCompleteDuration == other._currAtCompleteDuration
                && _next.Equals((object)other._next, comp);
        }
        public bool Equals(AdjacentEvents obj) {
            return _prev.Equals(obj._prev)
                && _currAtCompleteDuration == obj._currAtCompleteDuration
                && _next.Equals(obj._next);
        }
        public override bool Equals(object obj)
        {
            return obj is AdjacentEvents other && Equals(other);
        }
    }

    /// <summary>
    /// Describes one header column for createTableHeaders: its width, its name, and an optional
    /// number format, alignment, hidden state and indent.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class TableHeader {
        /// <summary>
        /// Column width in Excel's column-width units, written directly to the worksheet column.
        /// </summary>
        internal double width;
        internal string name;
        internal FSharpValueOption<string> numberFormat;
        internal FSharpValueOption<ExcelHorizontalAlignment> horizontalAlignment;
        internal FSharpValueOption<bool> hidden;
        internal FSharpValueOption<int> indent;
        public FSharpValueOption<string> NumberFormat {
            [DebuggerNonUserCode]
            get {
                return numberFormat;
            }
            [DebuggerNonUserCode]
            set {
                numberFormat = value;
            }
        }
        public FSharpValueOption<ExcelHorizontalAlignment> HorizontalAlignment {
            [DebuggerNonUserCode]
            get {
                return horizontalAlignment;
            }
            [DebuggerNonUserCode]
            set {
                horizontalAlignment = value;
            }
        }
        public FSharpValueOption<bool> Hidden {
            [DebuggerNonUserCode]
            get {
                return hidden;
            }
            [DebuggerNonUserCode]
            set {
                hidden = value;
            }
        }

        public FSharpValueOption<int> Indent {
            [DebuggerNonUserCode]
            get {
                return indent;
            }
            [DebuggerNonUserCode]
            set {
                indent = value;
            }
        }
    }

    /// <summary>
    /// Turns a minute offset from baseDate into text: a two-digit day, the culture's abbreviated
    /// month name, a two-digit year and a 24-hour time.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDateString1 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString1(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    /// <summary>
    /// MinutesToDateString2 through 7 repeat MinutesToDateString1's conversion, each with its own
    /// captured baseDate.
    /// </summary>
    [Serializable]
    internal sealed class MinutesToDateString2 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString2(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class MinutesToDateString3 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString3(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class MinutesToDateString4 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString4(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class MinutesToDateString5 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString5(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class MinutesToDateString6 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString6(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class MinutesToDateString7 : FSharpFunc<int, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal MinutesToDateString7(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(int min) {
            return baseDate.AddMinutes((double)min).ToString("dd-MMM-yy HH:mm");
        }
    }

    /// <summary>
    /// Formats an ExternalEarlyStartDate by reading its Date as a minute offset from baseDate, in
    /// the same text format as the minute converters.
    /// </summary>
    [Serializable]
    internal sealed class EarlyStartToDateString1 : FSharpFunc<ExternalEarlyStartDate, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal EarlyStartToDateString1(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(ExternalEarlyStartDate min) {
            int minutes = min.Date;
            return baseDate.AddMinutes((double)minutes).ToString("dd-MMM-yy HH:mm");
        }
    }

    [Serializable]
    internal sealed class EarlyStartToDateString2 : FSharpFunc<ExternalEarlyStartDate, string> {
        public DateTime baseDate;

        [DebuggerNonUserCode]
        internal EarlyStartToDateString2(DateTime baseDate) {
            this.baseDate = baseDate;
        }

        public override string Invoke(ExternalEarlyStartDate min) {
            int minutes = min.Date;
            return baseDate.AddMinutes((double)minutes).ToString("dd-MMM-yy HH:mm");
        }
    }

    /// <summary>
    /// Reads a revision count from a worksheetInfo tuple as its last-row value minus 5, the same
    /// count addSidebarTableLink shows. Instance is one shared instance.
    /// </summary>
    [Serializable]
    internal sealed class RevisionCountSelector : FSharpFunc<Tuple<ExcelWorksheet, int, int, int>, int> {
        internal static readonly RevisionCountSelector Instance = new RevisionCountSelector();

        [DebuggerNonUserCode]
        internal RevisionCountSelector() {}

        public override int Invoke(Tuple<ExcelWorksheet, int, int, int> tupledArg) {
            return tupledArg.Item2 - 5;
        }
    }

    /// <summary>
    /// Renders the push-pull gauge for a net revision impact and writes it as a PNG into
    /// impactGaugePictureStream. Invoke returns null, the F# unit value. WPF visuals like the gauge
    /// must be created on an STA thread.
    /// </summary>
    [Serializable]
    internal sealed class ImpactGaugeRenderer {
        public double barScalar;

        public int revisionImpact;

        public MemoryStream impactGaugePictureStream;

        public ImpactGaugeRenderer(double barScalar, int revisionImpact, MemoryStream impactGaugePictureStream) {
            this.barScalar = barScalar;
            this.revisionImpact = revisionImpact;
            this.impactGaugePictureStream = impactGaugePictureStream;
        }

        internal Unit Invoke() {
            // Splits revisionImpact into its positive part and the size of its negative part,
            // setting the other to 0, and passes the net value and a days string. Example: -3
            // gives 0, 3, -3 and the text for 3 days.
            PushPullSummary pushPullSummary = new PushPullSummary((double)((0 < this.revisionImpact) ? this.revisionImpact : 0), (double)((0 < -this.revisionImpact) ? (-this.revisionImpact) : 0), (double)this.revisionImpact, Da.Shared.Helpers.getDaysString(Math.Abs(this.revisionImpact)));
            var graphic = new PushPullSummaryGauge {
                PushPullSummary = new Nullable<PushPullSummary>(pushPullSummary),
                BarScalar = this.barScalar,
                Width = 100.0,
                ScaleStroke = Color.FromRgb((byte)227, (byte)223, (byte)205),
                Foreground = Brushes.Black,
                SnapsToDevicePixels = true
            };
            // The control is measured with unlimited height to find how tall it needs to be at 100
            // pixels wide. It is then arranged at that size and laid out before rendering.
            graphic.Measure(new Size(100.0, Double.PositiveInfinity));
            graphic.Arrange(new Rect(new Size(100.0, graphic.DesiredSize.Height)));
            graphic.UpdateLayout();
            // At 96 DPI one device-independent unit is one pixel, so the bitmap is 100 pixels wide
            // and as tall as the laid-out control, rounded up.
            RenderTargetBitmap rtb = new RenderTargetBitmap(100, (int)Math.Ceiling(graphic.ActualHeight), 96.0, 96.0, PixelFormats.Pbgra32);
            rtb.Render(graphic);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            // The PNG is written at the stream's current position, and the position is left after
            // the written data.
            encoder.Save(this.impactGaugePictureStream);
            return null;
        }
    }

    /// <summary>
    /// Reads neighbouring events out of PrecomputedMetadata. Within one entry the flag bits are
    /// treated as the order of events inside the period, lowest bit first. Progress changes are
    /// valued at the half-step duration and every other type at the period-finish duration.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ActivityAtCompleteDurationEventSequence {
        /// <summary>
        /// Finds the event before the entry at idx, used when no lower type in that entry comes
        /// before the requested one. The first entry has no earlier entry, so a synthetic InfoOnly
        /// event in that entry's period is made. Otherwise the previous entry is used, with its
        /// highest type, which is that period's last event.
        /// </summary>
        internal static AtCompleteDurationEvent getPrevEvent(AtCompleteDurationEventType eventType, int act, DelayCalculation.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PeriodAtCompleteDurationEvents[] sequence, int idx, PeriodAtCompleteDurationEvents _event) {
            if (idx == 0) {
                int atCompleteDuration;
                // For progress types the starting value is recomputed from the period-start
                // schedule inputs with the formula of computeAtCompleteDuration. For other types
                // the entry's own half-step duration serves as the value before the event.
                if ((eventType & (AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery | AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery)) != AtCompleteDurationEventType.None) {
                    var dataDate = periodStartInputsOutputs.inputs.dataDate;
                    var activity = periodStartInputsOutputs.inputs.activities.rawArrayUnsafe[act];
                    var calendars = periodStartInputsOutputs.inputs.calendars;
                    // An actualStart of int.MaxValue marks an unstarted activity, which has no
                    // spent minutes.
                    var actualDuration = activity.actualStart < int.MaxValue
                        ? calendars.rawArrayUnsafe[activity.calendarId].GetWorkingMinutesBetween(activity.actualStart, Math.Min(activity.actualFinish, dataDate))
                        : 0;
                    atCompleteDuration = actualDuration + activity.remainingDuration;
                }
                else atCompleteDuration = _event._halfStepAtCompleteDuration;
                return new AtCompleteDurationEvent(_event.Period, AtCompleteDurationEventType.InfoOnly, atCompleteDuration);
            }

            var prev = sequence[idx - 1];
            var prevTypes = (int)prev.EventType;
            // Keeps only the highest set bit. Example: types 68 (RemDurRevision 64 with
            // ActCalendarRevision 4) have 25 leading zeros, so 1 << (31 - 25) = 64 is chosen.
            var prevType = (AtCompleteDurationEventType)(prevTypes == 0 ? 0 : 1 << (31 - BitOperations.LeadingZeroCount((uint)prevTypes)));
            // Progress types take the half-step duration, all others the period-finish duration.
            var prevAtCompleteDuration =
                (prevType & (AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery | AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery)) != AtCompleteDurationEventType.None
                    ? prev._halfStepAtCompleteDuration
                    : prev._periodFinishAtCompleteDuration;
            return new AtCompleteDurationEvent(prev.Period, prevType, prevAtCompleteDuration);
        }
        
        /// <summary>
        /// Builds the AdjacentEvents around the entry at idx. It looks first within the entry's own
        /// flags and falls back to the previous or next entry only when no type sits before or
        /// after the requested ones. The result is always ValueSome; getAdjacentEvents has already
        /// confirmed the entry matches.
        /// </summary>
        internal static FSharpValueOption<AdjacentEvents> computeAdjacentEvents(int period, AtCompleteDurationEventType eventType, int act, DelayCalculation.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PeriodAtCompleteDurationEvents[] sequence, int idx) {
            var _event = sequence[idx];
            var eventTypes = (uint)(int)_event.EventType;
            const AtCompleteDurationEventType progressTypes = AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery | AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery;

            // The previous event is the highest of this event's types below the lowest requested type.
            var requested = (int)eventType;
            // x & -x keeps only the lowest set bit, and subtracting 1 from that bit masks every
            // type below it. Example: entry types 69 (1, 4 and 64) with requested 4 give
            // lowerTypes 69 & 3 = 1, so the previous event is ImpactfulProgressDelayOrRecovery at
            // the half-step duration.
            var lowestRequested = (uint)(requested & -requested);
            var lowerTypes = (int)(eventTypes & (lowestRequested - 1u));
            // The same highest-bit step as in getPrevEvent; the result is zero when no type sits
            // below.
            var prevType = (AtCompleteDurationEventType)(lowerTypes == 0 ? 0 : 1 << (31 - BitOperations.LeadingZeroCount((uint)lowerTypes)));
            AtCompleteDurationEvent prev;
            if (prevType == AtCompleteDurationEventType.None) {
                prev = getPrevEvent(eventType, act, periodStartInputsOutputs, sequence, idx, _event);
            } else {
                prev = new AtCompleteDurationEvent(
                    period, prevType,
                    (prevType & progressTypes) != AtCompleteDurationEventType.None ? _event._halfStepAtCompleteDuration : _event._periodFinishAtCompleteDuration
                );
            }

            // The next event is the lowest of this event's types above the highest requested type.
            var highestRequested = (uint)(requested == 0 ? 0 : 1 << (31 - BitOperations.LeadingZeroCount((uint)requested)));
            // Clears the highest requested bit and every bit below it. In the example above, 69 &
            // ~7 = 64, so the next event is RemDurRevision in the same period.
            var higherTypes = (int)(eventTypes & ~(highestRequested | (highestRequested - 1u)));
            var nextType = (AtCompleteDurationEventType)(higherTypes & -higherTypes);
            AtCompleteDurationEvent next;
            if (nextType == AtCompleteDurationEventType.None) {
                // After the activity's last entry there is no next event, so the no-event marker
                // is used.
                if (idx == sequence.Length - 1) {
                    next = new AtCompleteDurationEvent(period: Int32.MinValue, eventType: AtCompleteDurationEventType.None, atCompleteDuration: Int32.MinValue);
                } else {
                    var following = sequence[idx + 1];
                    var followingTypes = (int)following.EventType;
                    // The following entry's lowest type is its first event in that period.
                    var followingType = (AtCompleteDurationEventType)(followingTypes & -followingTypes);
                    next = new AtCompleteDurationEvent(
                        following.Period, followingType,
                        (followingType & progressTypes) != AtCompleteDurationEventType.None ? following._halfStepAtCompleteDuration : following._periodFinishAtCompleteDuration
                    );
                }
            } else {
                // A later type within the same entry uses the period-finish duration.
                next = new AtCompleteDurationEvent(period, nextType, _event._periodFinishAtCompleteDuration);
            }

            // Progress requests are measured at the half-step and all others at the period finish;
            // in the example, current and next both use the period-finish value.
            var currAtCompleteDuration =
                (eventType & progressTypes) != AtCompleteDurationEventType.None
                    ? _event._halfStepAtCompleteDuration
                    : _event._periodFinishAtCompleteDuration;
            return FSharpValueOption<AdjacentEvents>.NewValueSome(new AdjacentEvents(prev, currAtCompleteDuration, next));
        }
        
        /// <summary>
        /// Scans the activity's sequence from the start for the first entry in the given period
        /// that shares any bit with eventType, and builds that entry's neighbours. It returns
        /// ValueNone when the activity has no sequence or no entry matches.
        /// </summary>
        public static FSharpValueOption<AdjacentEvents> getAdjacentEvents(int period, AtCompleteDurationEventType eventType, int act, DelayCalculation.CachedScheduleInputsAndOutputs periodStartInputsOutputs, PrecomputedMetadata metadata) {
            var sequence = metadata._activityAtCompleteDurationEvents.rawArrayUnsafe[act];
            if (sequence == null) return FSharpValueOption<AdjacentEvents>.ValueNone;
            for (var idx = 0; idx < sequence.Length; idx++) {
                var _event = sequence[idx];
                if (_event.Period == period && (_event.EventType & eventType) != AtCompleteDurationEventType.None) {
                    return computeAdjacentEvents(period, eventType, act, periodStartInputsOutputs, sequence, idx);
                }
            }
            return FSharpValueOption<AdjacentEvents>.ValueNone;
        }

        /// <summary>
        /// Returns the activity's final event, with its highest type, as the end point for the
        /// last-impact column. The no-event marker is returned when there is no sequence, or when
        /// that final event is in the given period and its highest type is among the requested
        /// ones, so the current event is never measured against itself.
        /// </summary>
        public static AtCompleteDurationEvent getLastEventAfter(int period, AtCompleteDurationEventType eventType, int act, PrecomputedMetadata metadata) {
            var sequence = metadata._activityAtCompleteDurationEvents.rawArrayUnsafe[act];
            if (sequence == null || sequence.Length == 0) {
                return new AtCompleteDurationEvent(period: Int32.MinValue, eventType: AtCompleteDurationEventType.None, atCompleteDuration: Int32.MinValue);
            }
            var last = sequence[sequence.Length - 1];
            var lastTypes = (int)last.EventType;
            var lastType = (AtCompleteDurationEventType)(lastTypes == 0 ? 0 : 1 << (31 - BitOperations.LeadingZeroCount((uint)lastTypes)));
            if (last.Period == period && (lastType & eventType) != AtCompleteDurationEventType.None) {
                return new AtCompleteDurationEvent(period: Int32.MinValue, eventType: AtCompleteDurationEventType.None, atCompleteDuration: Int32.MinValue);
            }
            // Progress types use the half-step value, all others the period-finish value.
            var atCompleteDuration =
                (lastType & (AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery | AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery)) != AtCompleteDurationEventType.None
                    ? last._halfStepAtCompleteDuration
                    : last._periodFinishAtCompleteDuration;
            return new AtCompleteDurationEvent(last.Period, lastType, atCompleteDuration);
        }
    }

    /// <summary>
    /// Flag bits for the kinds of event that change an activity's at-complete duration; one entry
    /// can carry several of them. The adjacent-event lookups treat the bit order as the order of
    /// events within a period, lowest first.
    /// </summary>
    [Serializable]
    [Flags]
    public enum AtCompleteDurationEventType {
        None = 0,
        ImpactfulProgressDelayOrRecovery = 1 << 0,
        NonImpactfulProgressDelayOrRecovery = 1 << 1,
        ActCalendarRevision = 1 << 2,
        ActTypeRevision = 1 << 3,
        ActStartRevision = 1 << 4,
        ActFinishRevision = 1 << 5,
        RemDurRevision = 1 << 6,
        /// <summary>
        /// Marks the synthetic starting point that getPrevEvent makes for an activity's first
        /// event; it has no sheet to link to.
        /// </summary>
        InfoOnly = 1 << 7,
    }
}
}
