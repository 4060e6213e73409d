using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System.Linq;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using UtilFs.Collections;
using Da.Shared;

namespace Da.Report.Export
{
    public static partial class Revisions
    {
        const string drawingNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        const string relationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        static XmlElement shapeElement(ExcelWorksheet ws, ExcelShape shape, string childPath)
        {
            var namespaceManager = new XmlNamespaceManager(ws.Drawings.DrawingXml.NameTable);
            namespaceManager.AddNamespace("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
            namespaceManager.AddNamespace("a", drawingNs);
            return (XmlElement)ws.Drawings.DrawingXml.SelectSingleNode($"//xdr:sp[xdr:nvSpPr/xdr:cNvPr/@name='{shape.Name}']/{childPath}", namespaceManager);
        }

        /// <summary>
        /// Sets an attribute of the shape's text body (a:bodyPr), which EPPlus 4.5 does not expose:
        /// wrap, or the insets lIns/rIns in EMU (12,700 a point).
        /// </summary>
        internal static void setShapeBodyProperty(ExcelWorksheet ws, ExcelShape shape, string name, string value) =>
            shapeElement(ws, shape, "xdr:txBody/a:bodyPr").SetAttribute(name, value);

        /// <summary>
        /// Links the shape to a place in the workbook. EPPlus 4.5 has no shape hyperlinks, and the
        /// drawing part it keeps internal is the only way to add the link's relationship.
        /// </summary>
        internal static void setShapeHyperlink(ExcelWorksheet ws, ExcelShape shape, ExcelHyperLink link)
        {
            var part = typeof(OfficeOpenXml.Drawing.ExcelDrawings).GetProperty("Part", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ws.Drawings);
            var relationship = (OfficeOpenXml.Packaging.ZipPackageRelationship)part.GetType().GetMethod("CreateRelationship", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(part, new object[]
            {
                new Uri("#" + link.ReferenceAddress, UriKind.Relative), OfficeOpenXml.Packaging.TargetMode.External, relationshipsNs + "/hyperlink",
            });
            var click = ws.Drawings.DrawingXml.CreateElement("a", "hlinkClick", drawingNs);
            var id = ws.Drawings.DrawingXml.CreateAttribute("r", "id", relationshipsNs);
            id.Value = relationship.Id;
            click.Attributes.Append(id);
            shapeElement(ws, shape, "xdr:nvSpPr/xdr:cNvPr").AppendChild(click);
        }

        /// <summary>
        /// For each period from firstPeriod through lastPeriod, the activities whose at-complete
        /// duration changed, with the kinds of the change. At the period start it is read from the
        /// cached schedule; at the half-step the period's progress is applied to it (the actual
        /// dates recorded in the period, the remaining duration less what the simulation consumed,
        /// none once finished); at the finish it is read from the snapshot after the revisions.
        /// Progress is impactful when the activity is in the period's progress-impact table; a
        /// change from the half-step to the finish takes the kinds of the activity's revisions.
        /// Each list is sorted by Act and ends with an entry whose Act is MaxAct.
        /// </summary>
        internal static IEnumerable<KeyValuePair<int, List<ActivityAtCompleteDurationEvents>>> computeActivityAtCompleteDurationEventsForPeriodRange(
            DelayCalculation.PartitionedDataset dataset, Core.ReportData report, DelayCalculation.ScheduleInputsOutputsCache cache, int firstPeriod, int lastPeriod)
        {
            var processed = dataset.analyzed.loaded.unifiedSchedule.calendars.processedCalendars.rawArrayUnsafe;
            for (var p = firstPeriod; p <= lastPeriod; p++)
            {
                var diff = dataset.diffs.rawArrayUnsafe[p];
                var after = diff.snapshotAfter;
                var start = cache.periodStarts.rawArrayUnsafe[p].inputs;
                var afterCalendars = new TypedIndexArray<ProcessedCalendar>(after.calendarVersion.rawArrayUnsafe.Select(v => v == null ? null : processed[v.processedCalendarId]).ToArray());
                var starts = diff.actualStarts.ToDictionary(e => e.Activity, e => e.EstimatedDate);
                var finishes = diff.actualFinishes.ToDictionary(e => e.Activity, e => e.EstimatedDate);
                var consumed = new Dictionary<int, int>();
                foreach (var interval in cache.simulations.rawArrayUnsafe[p].consumptionIntervals)
                    foreach (var act in interval.activityIds)
                        consumed[act] = consumed.GetValueOrDefault(act) + start.calendars.rawArrayUnsafe[start.activities.rawArrayUnsafe[act].calendarId].GetWorkingMinutesBetween(interval.start, interval.finish);
                var impactful = report.periods.rawArrayUnsafe[p].progressTableActivities.ToHashSet();
                var revisionKinds = new Dictionary<int, AtCompleteDurationEventType>();
                void add(int act, AtCompleteDurationEventType kind) =>
                    revisionKinds[act] = revisionKinds.GetValueOrDefault(act) | kind;
                foreach (var revision in Simulation.replayedRevisions(cache.simulations.rawArrayUnsafe[p]))
                {
                    switch (revision)
                    {
                        case SyntheticEvent.CalendarReassigned e: add(e.Item.activityId, AtCompleteDurationEventType.ActCalendarRevision); break;
                        case SyntheticEvent.ActivityTypeChanged e: add(e.Item.activityId, AtCompleteDurationEventType.ActTypeRevision); break;
                        case SyntheticEvent.ActualStartImproperlyChanged e: add(e.Item.activityId, AtCompleteDurationEventType.ActStartRevision); break;
                        case SyntheticEvent.ActualFinishImproperlyChanged e: add(e.Item.activityId, AtCompleteDurationEventType.ActFinishRevision); break;
                        case SyntheticEvent.ForecastDurationChanged e: add(e.Item.activityId, AtCompleteDurationEventType.RemDurRevision); break;
                    }
                }
                var events = new List<ActivityAtCompleteDurationEvents>();
                for (var act = 0; act < start.activities.rawArrayUnsafe.Length; act++)
                {
                    if (!diff.snapshotBefore.activityExists.rawArrayUnsafe[act] || !after.activityExists.rawArrayUnsafe[act])
                        continue;
                    var atStart = start.activities.rawArrayUnsafe[act];
                    var halfStep = new ActivityInputs
                    {
                        calendarId = atStart.calendarId,
                        actualStart = starts.GetValueOrDefault(act, atStart.actualStart),
                        actualFinish = finishes.GetValueOrDefault(act, atStart.actualFinish),
                    };
                    halfStep.remainingDuration = halfStep.actualFinish < int.MaxValue ? 0 : Math.Max(0, atStart.remainingDuration - consumed.GetValueOrDefault(act));
                    var atFinish = new ActivityInputs
                    {
                        calendarId = after.activityCalendarId.rawArrayUnsafe[act],
                        actualStart = after.activityActualStart.rawArrayUnsafe[act],
                        actualFinish = after.activityActualFinish.rawArrayUnsafe[act],
                        remainingDuration = after.activityActualFinish.rawArrayUnsafe[act] < int.MaxValue ? 0 : after.activityRemainingDuration.rawArrayUnsafe[act],
                    };
                    var startDuration = computeAtCompleteDuration(start.dataDate, atStart, start.calendars);
                    var halfStepDuration = computeAtCompleteDuration(after.dataDate, halfStep, start.calendars);
                    var finishDuration = computeAtCompleteDuration(after.dataDate, atFinish, afterCalendars);
                    var kinds = AtCompleteDurationEventType.None;
                    if (halfStepDuration != startDuration)
                        kinds |= impactful.Contains(act) ? AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery : AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery;
                    if (finishDuration != halfStepDuration)
                        kinds |= revisionKinds.GetValueOrDefault(act);
                    if (kinds != AtCompleteDurationEventType.None)
                        events.Add(new ActivityAtCompleteDurationEvents(act, kinds, halfStepDuration, finishDuration));
                }
                events.Add(new ActivityAtCompleteDurationEvents(ActivityAtCompleteDurationEvents.MaxAct, AtCompleteDurationEventType.None, 0, 0));
                yield return new KeyValuePair<int, List<ActivityAtCompleteDurationEvents>>(p, events);
            }
        }
    }

    /// <summary>Value formatting for the revision tables.</summary>
    internal static class Helpers
    {
        /// <summary>Working minutes as work days of the calendar: 480 at 8 hours a day is 1.0.</summary>
        internal static double minutesToWorkDays(TimeConversionFactors conv, int minutes) => minutes / (conv.HoursPerDay * 60.0);

        /// <summary>P6's abbreviation of a relationship type: FS, SS, FF, SF.</summary>
        internal static string printRelTypeAbbrev(RelationshipType type) => type switch
        {
            RelationshipType.FinishToStart => "FS",
            RelationshipType.StartToStart => "SS",
            RelationshipType.FinishToFinish => "FF",
            _ => "SF",
        };
    }
}
