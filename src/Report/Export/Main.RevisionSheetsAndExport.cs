/*
 * Builds each period's revision worksheets and drives the whole report export. revisionSheets
 * returns RevisionSheet entries, each pairing a table kind and sheet name with a writer; the
 * writers fill a worksheet from the period's before and after snapshots, its replayed revisions
 * and the schedules at the period start and after its revisions. scheduleAfterRevisions supplies
 * that second schedule, running the scheduling engine only for the last period. buildReportData
 * collects every period's impact-chart samples into one array with per-period offsets and hands
 * them to PeriodDataBuilder. exportReport runs the overview step and then one step per period in
 * order, checking cancellation before each step and stopping at the first error, with all steps
 * sharing one progress dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Da.Shared;
using Microsoft.FSharp.Core;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;

namespace Da.Report.Export
{
    public static partial class Main
    {
        /// <summary>
        /// Wraps an Excel number format as ValueSome for the header records.
        /// </summary>
        static FSharpValueOption<string> format(string f) => FSharpValueOption<string>.NewValueSome(f);

        /// <summary>
        /// A null numberFormat becomes ValueNone, so that column gets no number format.
        /// </summary>
        static Revisions.TableHeader header(double width, string name, string numberFormat = null) =>
            new Revisions.TableHeader { width = width, name = name, NumberFormat = numberFormat == null ? FSharpValueOption<string>.ValueNone : format(numberFormat) };

        /// <summary>
        /// The period's revision sheets, one per kind the at-complete-duration links and the sidebar
        /// name: added and removed activities and relationships, calendar edits, the activity
        /// revisions (calendar, type, irregular actual start or finish, remaining duration) with
        /// their at-complete-duration cells, constraints and lags. Each writer returns the row after its
        /// table (5 when the period has no such revision).
        /// </summary>
        static List<RevisionSheet> revisionSheets(DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, Core.ReportData reportData,
            Core.WorkbookPaths paths, Revisions.PrecomputedMetadata metadata, bool enableMacros, Core.TextMeasurer textMeasurer, Core.PeriodData period)
        {
            // The same index p selects the period's diff, its start schedule and its simulation.
            var p = period.diffId;
            var unified = partitioned.analyzed.loaded.unifiedSchedule;
            var baseDate = partitioned.analyzed.loaded.baseDate;
            var diff = partitioned.diffs.rawArrayUnsafe[p];
            var before = diff.snapshotBefore;
            var after = diff.snapshotAfter;
            var atStart = cache.periodStarts.rawArrayUnsafe[p];
            // Computed once per call and shared by every writer below; for the last period this
            // runs a full schedule calculation.
            var atFinish = scheduleAfterRevisions(partitioned, cache, p);
            var revisions = Simulation.replayedRevisions(cache.simulations.rawArrayUnsafe[p]);
            var codes = unified.activities.codes;
            var names = unified.names;
            // Turns minute offsets from baseDate into date strings.
            var toDate = new Revisions.MinutesToDateString1(baseDate);

            // Flattens the revisions into (batch number, changes) pairs. A StructureChanged counts
            // as batch 1, and a StructureInverted numbers its batches 1, 2 and so on in order.
            // Other events add nothing. Numbering restarts for each event, and the sequence is
            // rebuilt on every call.
            IEnumerable<(int batch, ScheduleStructure.StructureChangeBatch changes)> batches() =>
                revisions.SelectMany(r => r switch
                {
                    SyntheticEvent.StructureChanged e => new[] { (1, e.Item.batch) },
                    SyntheticEvent.StructureInverted e => e.Item.batches.Select((b, i) => (i + 1, b)),
                    _ => System.Array.Empty<(int, ScheduleStructure.StructureChangeBatch)>(),
                });

            // Added rows read the schedule after the revisions, removed rows the one at the period start.
            int structureSheet(ExcelWorksheet ws, bool additions)
            {
                // Additions are read from the after snapshot and the schedule after the revisions;
                // removals from the before snapshot and the period-start schedule.
                var state = additions ? atFinish : atStart;
                var snapshot = additions ? after : before;
                // These refs are shared by reference with the row writers. row starts at 5 and col
                // at 3, and the writers advance them. The max cells collect the largest measured
                // widths the writers see, which rowHeaders later divides by 7 to size the columns.
                var row = new FSharpRef<int>(5);
                var col = new FSharpRef<int>(3);
                var maxId = new FSharpRef<int>(0);
                var maxName = new FSharpRef<int>(0);
                var maxSuccId = new FSharpRef<int>(0);
                var maxSuccName = new FSharpRef<int>(0);
                var b = state.backwardPass;
                // Within each batch, activity rows are written before relationship rows.
                foreach (var (batch, changes) in batches())
                {
                    // Keeps only the existence changes in this sheet's direction: true flags for
                    // additions, false flags for removals.
                    foreach (var (act, exists) in changes.activityExistenceChanges.Where(c => c.Item2 == additions))
                        if (additions)
                            Revisions.writeActivityRowAfter(codes, names, snapshot.activityName, snapshot.calendarVersion, snapshot.activityCalendarId, textMeasurer, ws, state.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical, row, col, maxId, maxName, batch, act);
                        else
                            Revisions.writeActivityRowBefore(codes, names, snapshot.activityName, snapshot.calendarVersion, snapshot.activityCalendarId, textMeasurer, ws, state.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical, row, col, maxId, maxName, batch, act);
                    // Relationship rows also need the forward pass's driving flags and the
                    // relationship array to resolve the successor.
                    foreach (var (rel, exists) in changes.relationshipExistenceChanges.Where(c => c.Item2 == additions))
                        if (additions)
                            Revisions.writeRelRowAfter(codes, names, snapshot.activityName, snapshot.calendarVersion, snapshot.activityCalendarId, textMeasurer, ws, state.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, state.forwardPass.relDrivingDateIsActive, state.forwardPass.relIsDriving, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical,
                                unified.relationships.rels, row, col, maxId, maxName, maxSuccId, maxSuccName, batch, rel);
                        else
                            Revisions.writeRelRowBefore(codes, names, snapshot.activityName, snapshot.calendarVersion, snapshot.activityCalendarId, textMeasurer, ws, state.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, state.forwardPass.relDrivingDateIsActive, state.forwardPass.relIsDriving, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical,
                                unified.relationships.rels, row, col, maxId, maxName, maxSuccId, maxSuccName, batch, rel);
                }
                // createTableHeaders advances c0 by reference, so afterwards c0 - 1 is the table's
                // last column, which the title and legend span. row.contents - 1 is the last data
                // row, or 4 when nothing was written.
                var c0 = 3;
                Revisions.createTableHeaders(ws, ref c0, row.contents - 1, rowHeaders(maxId, maxName, maxSuccId, maxSuccName));
                var label = additions ? "Added Acts & Rels" : "Removed Acts & Rels";
                // row.contents - 5 is the number of data rows; for example, three rows leave row
                // at 8, which gives 3.
                Revisions.addTableTitle(period, ws, label, row.contents - 5, 3, c0 - 1, row.contents, 100);
                Revisions.addTableLegend(ws, 600, 100, additions ? "added" : "removed", row.contents, 3, c0 - 1, new[]
                {
                    ("", "", $"The activities (Act) and relationships (Rel) {(additions ? "added" : "removed")} by the period's revisions, by batch, with total floats in work days {(additions ? "after the revisions" : "at the period start")}."),
                    ("", "Critical", "✓ when the activity, or both ends of a driving relationship, are weakly critical."),
                });
                // The caller receives the row just after the table.
                return row.contents;
            }

            // The columns the activity and relationship row writers fill.
            Tuple<FSharpValueOption<string>, Revisions.TableHeader[]>[] rowHeaders(FSharpRef<int> maxId, FSharpRef<int> maxName, FSharpRef<int> maxSuccId, FSharpRef<int> maxSuccName) => new[]
            {
                Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { header(6, "Kind"), header(7, "Batch"), header(Math.Max(12, maxId.contents / 7.0), "ID"), header(Math.Max(30, maxName.contents / 7.0), "Name"), header(10, "Total Float", "#,##0.0") }),
                Tuple.Create(FSharpValueOption<string>.NewValueSome("Relationship"), new[] { header(6, "Type"), header(Math.Max(12, maxSuccId.contents / 7.0), "Successor ID"), header(Math.Max(30, maxSuccName.contents / 7.0), "Successor Name"), header(10, "Successor Float", "#,##0.0") }),
                Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { header(10, "Critical") }),
            };

            // Lag revisions as relationship rows, the other revisions of one activity as activity rows, with floats
            // after the revisions and the revised value before and after; batches count the
            // simulation's batches of the kind.
            int revisedSheet<T>(ExcelWorksheet ws, string label, bool relationships, Func<T, int> id, string valueHeader, string valueFormat,
                Func<Types.ScheduleSnapshot, int, object> value) where T : SyntheticEvent
            {
                // Same shared-ref setup as structureSheet, but every row reads the schedule after
                // the revisions.
                var row = new FSharpRef<int>(5);
                var col = new FSharpRef<int>(3);
                var maxId = new FSharpRef<int>(0);
                var maxName = new FSharpRef<int>(0);
                var maxSuccId = new FSharpRef<int>(0);
                var maxSuccName = new FSharpRef<int>(0);
                var b = atFinish.backwardPass;
                // For each schedule revision event of the simulation, collects the ids of
                // revisions of type T and drops events that have none. Batch numbers therefore
                // count only the batches that contain this kind: events holding [T], [], [T]
                // become batches 1 and 2.
                var kindBatches = cache.simulations.rawArrayUnsafe[p].scheduleRevisionEvents.Select(e => e.Item2.revisions.OfType<T>().Select(id).ToArray()).Where(ids => ids.Length > 0);
                // Numbers the remaining batches from 1.
                foreach (var (ids, batch) in kindBatches.Select((ids, i) => (ids, i + 1)))
                    foreach (var revised in ids)
                    {
                        // Lag revisions carry relationship ids and are written as relationship
                        // rows; every other kind is written as activity rows.
                        if (relationships)
                            Revisions.writeRelRowAfter(codes, names, after.activityName, after.calendarVersion, after.activityCalendarId, textMeasurer, ws, atFinish.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, atFinish.forwardPass.relDrivingDateIsActive, atFinish.forwardPass.relIsDriving, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical,
                                unified.relationships.rels, row, col, maxId, maxName, maxSuccId, maxSuccName, batch, revised);
                        else
                            Revisions.writeActivityRowAfter(codes, names, after.activityName, after.calendarVersion, after.activityCalendarId, textMeasurer, ws, atFinish.inputs.activities,
                                b.actStartTotalFloats, b.actFinishTotalFloats, b.actStartIsWeaklyCritical, b.actFinishIsWeaklyCritical, row, col, maxId, maxName, batch, revised);
                        // The writer has already advanced row, so row.contents - 1 is the row just
                        // written. The before and after values go at col.contents and the column
                        // after it.
                        ws.SetValue(row.contents - 1, col.contents, value(before, revised));
                        ws.SetValue(row.contents - 1, col.contents + 1, value(after, revised));
                    }
                var c0 = 3;
                // The value group is appended after the row headers so the header order matches
                // the column order the writers fill.
                Revisions.createTableHeaders(ws, ref c0, row.contents - 1, rowHeaders(maxId, maxName, maxSuccId, maxSuccName)
                    .Append(Tuple.Create(FSharpValueOption<string>.NewValueSome(valueHeader), new[] { header(16, "Before", valueFormat), header(16, "After", valueFormat) })).ToArray());
                Revisions.addTableTitle(period, ws, label, row.contents - 5, 3, c0 - 1, row.contents, 100);
                // The legend name replaces spaces with underscores, for example "Activity Names"
                // becomes "Activity_Names".
                Revisions.addTableLegend(ws, 600, 100, label.Replace(' ', '_'), row.contents, 3, c0 - 1, new[]
                {
                    ("", "", $"The {(relationships ? "relationships" : "activities")} whose {valueHeader.ToLowerInvariant()} the period's revisions changed, by batch, with total floats in work days after the revisions."),
                    ("", "Critical", "✓ when the activity, or both ends of a driving relationship, are weakly critical."),
                });
                return row.contents;
            }

            int calendarSheet(ExcelWorksheet ws)
            {
                var row = new FSharpRef<int>(5);
                var col = new FSharpRef<int>(3);
                var maxName = new FSharpRef<int>(0);
                var maxBefore = new FSharpRef<int>(0);
                var maxAfter = new FSharpRef<int>(0);
                // One builder, passed to every workweek and exception row writer.
                var shifts = new System.Text.StringBuilder();
                // A calendar new in the period (CalendarEdited sets its version for the simulation) has no earlier version to compare.
                foreach (var edit in revisions.OfType<SyntheticEvent.CalendarEdited>().Select(e => e.Item).Where(e => before.calendarVersion.rawArrayUnsafe[e.calendarId] != null))
                {
                    // Pairs the edit with the number of activities assigned to the calendar after
                    // the revisions.
                    var props = new ListedEvent<CalendarEditedEvent, int>(edit, after.activityCalendarId.rawArrayUnsafe.Count(c => c == edit.calendarId));
                    var calBefore = before.calendarVersion.rawArrayUnsafe[edit.calendarId].calendar;
                    var calAfter = after.calendarVersion.rawArrayUnsafe[edit.calendarId].calendar;
                    // Compares the shift lists of all seven workweek days; the index is cast to
                    // DayOfWeek, so 0 is Sunday.
                    for (var day = 0; day < 7; day++)
                        if (!calBefore.WorkWeek[day].SequenceEqual(calAfter.WorkWeek[day]))
                            Revisions.writeWorkweekRevisionRow(textMeasurer, ws, after.calendarVersion, shifts, TimeOnly.MinValue, props, row, col, maxName, maxBefore, maxAfter, (DayOfWeek)day, calBefore.WorkWeek[day], calAfter.WorkWeek[day]);
                    // Visits every exception date in either version, in date order.
                    foreach (var date in calBefore.Exceptions.Keys.Union(calAfter.Exceptions.Keys).OrderBy(d => d))
                    {
                        var had = calBefore.Exceptions.TryGetValue(date, out var shiftsBefore);
                        var has = calAfter.Exceptions.TryGetValue(date, out var shiftsAfter);
                        // A date present in both versions with the same shifts is skipped.
                        if (had && has && shiftsBefore.SequenceEqual(shiftsAfter))
                            continue;
                        // A missing side's shifts are null after TryGetValue and are written as an
                        // empty array. The last argument is 0 when the date was changed, 1 when it
                        // was added and -1 when it was removed; for example, a date only in the
                        // after version gives had false and has true, so 1.
                        Revisions.writeExceptionRevisionRow(textMeasurer, ws, after.calendarVersion, shifts, TimeOnly.MinValue, props, row, col, maxName, maxBefore, maxAfter, date,
                            shiftsBefore ?? System.Array.Empty<WorkShift>(), shiftsAfter ?? System.Array.Empty<WorkShift>(), had && has ? 0 : has ? 1 : -1);
                    }
                    var factorsBefore = calBefore.ConversionFactors;
                    var factorsAfter = calAfter.ConversionFactors;
                    // Index 0 to 3 in this array stands for day, week, month and year, and is
                    // passed on to the row writer as i.
                    var pairs = new[]
                    {
                        (factorsBefore.HoursPerDay, factorsAfter.HoursPerDay), (factorsBefore.HoursPerWeek, factorsAfter.HoursPerWeek),
                        (factorsBefore.HoursPerMonth, factorsAfter.HoursPerMonth), (factorsBefore.HoursPerYear, factorsAfter.HoursPerYear),
                    };
                    for (var i = 0; i < pairs.Length; i++)
                        if (pairs[i].Item1 != pairs[i].Item2)
                            Revisions.writeTimePeriodRevisionRow(textMeasurer, ws, after.calendarVersion, props, row, col, maxName, i, pairs[i].Item1, pairs[i].Item2);
                }
                var c0 = 3;
                // Three header groups: calendar, revision and day or date, then hours and shifts
                // before and after. Shift columns widen to their measured text.
                Revisions.createTableHeaders(ws, ref c0, row.contents - 1, new[]
                {
                    Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { header(Math.Max(20, maxName.contents / 7.0), "Calendar"), header(24, "Revision"), header(14, "Day / Date") }),
                    Tuple.Create(FSharpValueOption<string>.NewValueSome("Before"), new[] { header(9, "Hours"), header(Math.Max(20, maxBefore.contents / 7.0), "Shifts") }),
                    Tuple.Create(FSharpValueOption<string>.NewValueSome("After"), new[] { header(9, "Hours"), header(Math.Max(20, maxAfter.contents / 7.0), "Shifts") }),
                });
                Revisions.addTableTitle(period, ws, "Calendars", row.contents - 5, 3, c0 - 1, row.contents, 80);
                Revisions.addTableLegend(ws, 600, 80, "calendars", row.contents, 3, c0 - 1, new[]
                {
                    ("", "", "The changes the period's revisions made to calendars: workweek hours, exceptions and the hours of a day, week, month or year."),
                });
                return row.contents;
            }

            // The activity revisions: one row per revised activity with its value before and after
            // and the at-complete-duration cells of the revision's kind.
            int activitySheet(ExcelWorksheet ws, string label, Revisions.AtCompleteDurationEventType eventType, IEnumerable<int> acts,
                string valueHeader, string valueFormat, Func<Types.ScheduleSnapshot, int, object> value)
            {
                // Cells are written directly here, so a plain int row is enough and no shared refs
                // are needed.
                var row = 5;
                // An activity revised more than once in the period gets a single row.
                foreach (var act in acts.Distinct())
                {
                    // Conversion factors come from the activity's calendar in the after snapshot.
                    var conv = after.calendarVersion.rawArrayUnsafe[after.activityCalendarId.rawArrayUnsafe[act]].conversionFactors;
                    ws.SetValue(row, 3, codes.rawArrayUnsafe[act]);
                    ws.SetValue(row, 4, names.rawArrayUnsafe[after.activityName.rawArrayUnsafe[act]]);
                    ws.SetValue(row, 5, value(before, act));
                    ws.SetValue(row, 6, value(after, act));
                    // The at-complete-duration cells start at column 7, right after the before and
                    // after values in columns 5 and 6.
                    Revisions.writeAtCompleteDurationCells(enableMacros, paths, reportData, metadata, period, atStart, ws, row, 7, conv, eventType, act);
                    ws.Row(row).Height = 18d;
                    row++;
                }
                var c0 = 3;
                // row - 1 is the last data row, or 4 when the period has no such revision.
                Revisions.createTableHeaders(ws, ref c0, row - 1, new[]
                {
                    Tuple.Create(FSharpValueOption<string>.ValueNone, new[] { header(14, "Activity ID"), header(40, "Activity Name") }),
                    Tuple.Create(FSharpValueOption<string>.NewValueSome(valueHeader), new[] { header(16, "Before", valueFormat), header(16, "After", valueFormat) }),
                    atCompleteHeaders(format("#,##0.0")),
                });
                Revisions.addTableTitle(period, ws, label, row - 5, 3, c0 - 1, row, 100);
                // The legend name also drops dots, for example "Irreg. Actual Starts" becomes
                // "Irreg_Actual_Starts".
                Revisions.addTableLegend(ws, 600, 100, label.Replace(' ', '_').Replace(".", ""), row, 3, c0 - 1, new[]
                {
                    ("", "", $"The activities whose {valueHeader.ToLowerInvariant()} the period's revisions changed."),
                    ("At-Complete Duration", "", "The activity's duration at completion (work days) before this change, after it, after the next change and at its last change; each change links to the table that lists it."),
                });
                return row;
            }

            // Ids of the revisions of kind T in replay order, with duplicates kept; activitySheet
            // removes them.
            IEnumerable<int> actsOf<T>(Func<T, int> act) where T : SyntheticEvent =>
                revisions.OfType<T>().Select(act);
            // int.MaxValue stands for no date and gives an empty cell.
            object date(int minutes) => minutes == int.MaxValue ? "" : toDate.Invoke(minutes);
            // No constraint gives an empty cell, and As Late As Possible is written without a
            // date. Any other constraint is its type name followed by its date.
            object constraint(ActivityConstraint c) => c.IsNoConstraint ? "" : c.IsAsLateAsPossible ? "As Late As Possible"
                : $"{(ActivityConstraintType)c.Tag} {Da.Shared.Helpers.getP6DateOrDateTimeString(c.Item)}";
            // A lag in work days of its successor's calendar.
            object lagDays(Types.ScheduleSnapshot s, int rel) =>
                Helpers.minutesToWorkDays(s.calendarVersion.rawArrayUnsafe[s.activityCalendarId.rawArrayUnsafe[unified.relationships.rels.rawArrayUnsafe[rel].successor]].conversionFactors, s.relationshipLag.rawArrayUnsafe[rel]);

            // Each writer is a lambda, so nothing is written until a caller passes it a worksheet;
            // all of them share the locals computed above. For WBS and names, a negative index in
            // the snapshot gives an empty cell.
            return new List<RevisionSheet>
            {
                new(Revisions.RevisionTable.ActRelAdditions, "Added Acts & Rels", ws => structureSheet(ws, true)),
                new(Revisions.RevisionTable.ActRelRemovals, "Removed Acts & Rels", ws => structureSheet(ws, false)),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.CalendarEditedKind), "Calendars", calendarSheet),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.CalendarReassignedKind), "Activity Calendars", ws => activitySheet(ws, "Activity Calendars",
                    Revisions.AtCompleteDurationEventType.ActCalendarRevision, actsOf<SyntheticEvent.CalendarReassigned>(e => e.Item.activityId), "Calendar", null,
                    (s, a) => s.calendarVersion.rawArrayUnsafe[s.activityCalendarId.rawArrayUnsafe[a]].name)),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ActivityTypeChangedKind), "Activity Types", ws => activitySheet(ws, "Activity Types",
                    Revisions.AtCompleteDurationEventType.ActTypeRevision, actsOf<SyntheticEvent.ActivityTypeChanged>(e => e.Item.activityId), "Activity Type", null,
                    (s, a) => s.activityType.rawArrayUnsafe[a].ToString())),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ConstraintChangedKind), "Constraints", ws => revisedSheet<SyntheticEvent.ConstraintChanged>(ws, "Constraints", false,
                    e => e.Item.activityId, "Constraint", null, (s, a) => constraint(s.activityConstraint.rawArrayUnsafe[a]))),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ActualStartImproperlyChangedKind), "Irreg. Actual Starts", ws => activitySheet(ws, "Irreg. Actual Starts",
                    Revisions.AtCompleteDurationEventType.ActStartRevision, actsOf<SyntheticEvent.ActualStartImproperlyChanged>(e => e.Item.activityId), "Actual Start", null,
                    (s, a) => date(s.activityActualStart.rawArrayUnsafe[a]))),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ActualFinishImproperlyChangedKind), "Irreg. Actual Finishes", ws => activitySheet(ws, "Irreg. Actual Finishes",
                    Revisions.AtCompleteDurationEventType.ActFinishRevision, actsOf<SyntheticEvent.ActualFinishImproperlyChanged>(e => e.Item.activityId), "Actual Finish", null,
                    (s, a) => date(s.activityActualFinish.rawArrayUnsafe[a]))),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ForecastDurationChangedKind), "Remaining Durations", ws => activitySheet(ws, "Remaining Durations",
                    Revisions.AtCompleteDurationEventType.RemDurRevision, actsOf<SyntheticEvent.ForecastDurationChanged>(e => e.Item.activityId), "Remaining Duration", "#,##0.0",
                    (s, a) => Helpers.minutesToWorkDays(s.calendarVersion.rawArrayUnsafe[s.activityCalendarId.rawArrayUnsafe[a]].conversionFactors, s.activityRemainingDuration.rawArrayUnsafe[a]))),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.LagChangedKind), "Lags", ws => revisedSheet<SyntheticEvent.LagChanged>(ws, "Lags", true,
                    e => e.Item.relationshipId, "Lag", "#,##0.0", (s, r) => lagDays(s, r))),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.SuspendResumeChangedKind), "Suspend & Resume", ws => revisedSheet<SyntheticEvent.SuspendResumeChanged>(ws, "Suspend & Resume", false,
                    e => e.Item.activityId, "Suspend / Resume", null, (s, a) => s.activitySuspendResume.TryGetValue(a, out var dates) ? $"{date(dates.Item1)} / {date(dates.Item2)}" : "")),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ActivityWbsNodeChangedKind), "Activity WBS", ws => revisedSheet<SyntheticEvent.ActivityWbsNodeChanged>(ws, "Activity WBS", false,
                    e => e.Item.activityId, "WBS", null, (s, a) => s.activityWbsNode.rawArrayUnsafe[a] < 0 ? "" : unified.wbsNodes.codes.rawArrayUnsafe[s.activityWbsNode.rawArrayUnsafe[a]])),
                new(Revisions.RevisionTable.NewEventKindTable(SyntheticEventKind.ActivityNameChangedKind), "Activity Names", ws => revisedSheet<SyntheticEvent.ActivityNameChanged>(ws, "Activity Names", false,
                    e => e.Item.activityId, "Name", null, (s, a) => s.activityName.rawArrayUnsafe[a] < 0 ? "" : names.rawArrayUnsafe[s.activityName.rawArrayUnsafe[a]])),
            };
        }

        /// <summary>
        /// The schedule after a period's revisions: the next period's start, or for the last period
        /// the schedule of its final snapshot, on the structure that orders it.
        /// </summary>
        static DelayCalculation.CachedScheduleInputsAndOutputs scheduleAfterRevisions(DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache, int p)
        {
            // When a next period exists, its start schedule is the schedule after this period's
            // revisions, and nothing is computed.
            if (p + 1 < cache.periodStarts.rawArrayUnsafe.Length)
                return cache.periodStarts.rawArrayUnsafe[p + 1];
            var analyzed = partitioned.analyzed;
            var diff = partitioned.diffs.rawArrayUnsafe[p];
            // If the period inverted a structure, the first inverted structure id and its
            // topological positions order the schedule; otherwise the diff's own structure does.
            var inverted = analyzed.periodRevisions.rawArrayUnsafe[p].OfType<SyntheticEvent.StructureInverted>().Select(e => e.Item.structureId).ToArray();
            var structure = inverted.Length == 0 ? diff.structure
                : new ScheduleStructure.StructuredProject(inverted[0], analyzed.structures.rawArrayUnsafe[inverted[0]].topoPositions);
            // Builds period-start inputs with the after snapshot in the before slot, so the inputs
            // reflect the data after the revisions.
            var inputs = Simulation.periodStartInputs(analyzed, diff with { snapshotBefore = diff.snapshotAfter, structure = structure });
            // n activities and m lags size the output and buffer arrays.
            var (n, m) = (inputs.activities.rawArrayUnsafe.Length, inputs.lags.rawArrayUnsafe.Length);
            var state = new DelayCalculation.CachedScheduleInputsAndOutputs(inputs, new ForwardPassOutput(n, m), new BackwardPassOutput(n));
            // Runs the engine with the period's simulation settings and fills the forward and
            // backward passes held by state.
            Engine.schedule(cache.simulations.rawArrayUnsafe[p].parameters.engineSettings, inputs, new ScheduleCalculationBuffers(n, m), state.forwardPass, state.backwardPass);
            return state;
        }

        /// <summary>
        /// The sidebar's table of contents: links to the summary and the two progress tables (with
        /// their row counts; the one at sheetIndex 0-2 is the current sheet), then a "Revisions"
        /// heading linked to the first revision sheet there is (grey when there is none).
        /// </summary>
        static FSharpFunc<Core.WorkbookPaths, FSharpFunc<FSharpValueOption<string>, FSharpFunc<int, FSharpFunc<Core.PeriodData, FSharpFunc<int, FSharpFunc<int, FSharpFunc<List<ValueTuple<bool, ExcelShape>>, FSharpFunc<ExcelWorksheet, Unit>>>>>>>> buildPeriodTableOfContents(Core.TextMeasurer textMeasurer) =>
            Fn((Core.WorkbookPaths paths) => Fn((FSharpValueOption<string> firstRevisionTable) => Fn((int sheetIndex) => Fn((Core.PeriodData period) =>
            Fn((int numImpacts) => Fn((int numActivities) => Fn((List<ValueTuple<bool, ExcelShape>> sidebar) => Fn((ExcelWorksheet ws) =>
            {
                // sheetIndex 0, 1 and 2 mark the summary, impacts and activities sheets as
                // current.
                Revisions.addSidebarLink(period, textMeasurer, ws, "Summary", period.numScheduleRevisions, 0, 0, sheetIndex == 0, sidebar);
                Revisions.addSidebarLink(period, textMeasurer, ws, "Progress Impacts", numImpacts, 0, 0, sheetIndex == 1, sidebar);
                Revisions.addSidebarLink(period, textMeasurer, ws, "Progress Activities", numActivities, 0, 0, sheetIndex == 2, sidebar);
                // With a first revision table, the heading is added in its unavailable form and
                // then recoloured black and linked. Without one it stays in the unavailable form.
                if (firstRevisionTable.IsSome)
                {
                    Revisions.addUnavailableSidebarLink(textMeasurer, ws, "Revisions", sidebar);
                    // The heading just added is the sidebar's last entry.
                    var (_, heading) = sidebar[sidebar.Count - 1];
                    heading.Font.Color = System.Drawing.Color.Black;
                    // For period 3 and a first table "Calendars", the link targets 'P3 -
                    // Calendars'!A1.
                    Revisions.setShapeHyperlink(ws, heading, new ExcelHyperLink($"'P{period.periodNumber} - {firstRevisionTable.Value}'!A1", ""));
                }
                else
                    Revisions.addUnavailableSidebarLink(textMeasurer, ws, "Revisions", sidebar);
                // A null Unit is the F# unit value.
                return (Unit)null;
            }))))))));

        /// <summary>
        /// The report's data: one PeriodData per diff, built by PeriodDataBuilder from the
        /// period's simulation. A period's impact chart samples the target finish at its start,
        /// after each simulation event and at its finish (after the revisions).
        /// </summary>
        public static Core.ReportData buildReportData(DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache,
            FSharpValueOption<string> targetActivityId, FSharpValueOption<string> nearCriticalThreshold, ReportDataVM vm)
        {
            var loaded = partitioned.analyzed.loaded;
            var unified = loaded.unifiedSchedule;
            var diffs = partitioned.diffs.rawArrayUnsafe;
            // All periods' samples share one list, and offsets[periodIdx] holds the index of that
            // period's first sample. For example, a period with two events fills samples 0 to 3
            // (start, two events, finish), so the next period's offset is 4.
            var samples = new List<ImpactChartSample>();
            var offsets = new int[diffs.Length];
            foreach (var diff in diffs)
            {
                var simulation = cache.simulations.rawArrayUnsafe[diff.periodIdx];
                offsets[diff.periodIdx] = samples.Count;
                var targetFinish = simulation.initialTargetFinish;
                samples.Add(new ImpactChartSample(diff.snapshotBefore.dataDate, targetFinish));
                foreach (var e in simulation.events.rawArrayUnsafe)
                    samples.Add(new ImpactChartSample(e.finish, targetFinish += e.targetFinishDelta));
                // The last sample uses the simulation's final target finish, not the running
                // total.
                samples.Add(new ImpactChartSample(diff.snapshotAfter.dataDate, simulation.finalTargetFinish));
            }
            // One caption per period: the data dates of its before and after snapshots, joined by
            // " to ".
            var fragments = diffs.Select(d => new[]
            {
                new TextFragment(Da.Shared.Helpers.getP6DateOrDateTimeString(loaded.baseDate.AddMinutes(d.snapshotBefore.dataDate)), true),
                new TextFragment(" to ", false),
                new TextFragment(Da.Shared.Helpers.getP6DateOrDateTimeString(loaded.baseDate.AddMinutes(d.snapshotAfter.dataDate)), true),
            }).ToArray();
            var builder = new Core.PeriodDataBuilder(cache, partitioned, loaded.baseDate, targetActivityId, nearCriticalThreshold, typedIndexArray(fragments),
                unified.activities.codes, unified.names, unified.calendars.processedCalendars, vm, typedIndexArray(offsets), samples.ToArray());
            // The builder is invoked once per diff, with its index, to produce each PeriodData.
            return new Core.ReportData(typedIndexArray(diffs.Select((d, i) => builder.Invoke(i, d)).ToArray()));
        }

        /// <summary>
        /// The export Program.Msg.ExportReport runs: builds the report data, precomputes the
        /// revision metadata, then writes the overview and each period's workbook into directory,
        /// reporting progress (0-100) as it goes. Stops at the first step that fails, with its
        /// error; Cancelled when the token is cancelled.
        /// </summary>
        public static Types.Cancellable<FSharpValueOption<Core.ExportError>> exportReport(
            Dispatcher dispatcher, FSharpFunc<int, Unit> reportProgressPercent, DelayCalculation.PartitionedDataset partitioned, DelayCalculation.ScheduleInputsOutputsCache cache,
            DpiScale dpiScale, string directory, bool enableMacros, ExportMode mode, FSharpValueOption<string> targetActivityId, FSharpValueOption<string> nearCriticalThreshold,
            int maxLongestPathFragments, byte[] plusIcon, byte[] minusIcon, byte[] periodSummaryTableLegend, CancellationToken ct)
        {
            var reportData = buildReportData(partitioned, cache, targetActivityId, nearCriticalThreshold, new ReportDataVM());
            var metadata = Revisions.precomputeTableMetadata(partitioned, reportData, cache);
            // The steps receive this linked source, so it is disposed only when the export
            // returns.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            using var textMeasurer = new Core.TextMeasurer(new System.Drawing.Font("Calibri", 11f));
            Core.WorkbookPaths paths = new DirectoryWorkbookPaths { directory = directory, enableMacros = enableMacros };
            // Key 0 is the overview step and each period number is that period's step, so the
            // overall percent is the average over one plus the number of periods.
            var percentCompleteByFuncIndex = new Dictionary<int, double> { [0] = 0 };
            foreach (var period in reportData.periods.rawArrayUnsafe)
                percentCompleteByFuncIndex[period.periodNumber] = 0;
            // Each entry is a function of unit; the loop invokes it through
            // exportIndividualChecked.
            var steps = new List<FSharpFunc<Unit, FSharpValueOption<Core.ExportError>>>
            {
                exportProjectOverview(dispatcher, reportProgressPercent, partitioned, reportData, maxLongestPathFragments, enableMacros, mode, percentCompleteByFuncIndex, 0, 100, linkedCts, paths),
            };
            // Every period step gets its own table-of-contents builder and the same 0 to 100 range
            // as the overview.
            steps.AddRange(reportData.periods.rawArrayUnsafe.Select(period =>
                exportPeriodDataset(dispatcher, reportProgressPercent, partitioned, cache, dpiScale, reportData, enableMacros, mode, buildPeriodTableOfContents(textMeasurer),
                    metadata, plusIcon, minusIcon, periodSummaryTableLegend, percentCompleteByFuncIndex, 0, 100, linkedCts, paths, period)));
            foreach (var step in steps)
            {
                // Cancellation is checked before each step, so a step that has started runs to its
                // end.
                if (ct.IsCancellationRequested)
                    return Types.Cancellable<FSharpValueOption<Core.ExportError>>.Cancelled;
                var err = exportIndividualChecked(step);
                // The first error ends the export, and later steps never run.
                if (err.IsSome)
                    return Types.Cancellable<FSharpValueOption<Core.ExportError>>.NewCompleted(err);
            }
            // A cancellation during the last step still reports Cancelled rather than success.
            return ct.IsCancellationRequested
                ? Types.Cancellable<FSharpValueOption<Core.ExportError>>.Cancelled
                : Types.Cancellable<FSharpValueOption<Core.ExportError>>.NewCompleted(FSharpValueOption<Core.ExportError>.ValueNone);
        }
    }
}
