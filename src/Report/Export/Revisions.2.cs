using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System.Linq;
using Primavera;
using Primavera.Scheduling;
using Da.Shared;

namespace Da.Report.Export
{
    public static partial class Revisions
    {
        const string drawingNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        const string relationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        static XmlElement shapeElement(ExcelWorksheet ws, ExcelShape shape, string childPath)
        {
            var nsm = new XmlNamespaceManager(ws.Drawings.DrawingXml.NameTable);
            nsm.AddNamespace("xdr", "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing");
            nsm.AddNamespace("a", drawingNs);
            return (XmlElement)ws.Drawings.DrawingXml.SelectSingleNode($"//xdr:sp[xdr:nvSpPr/xdr:cNvPr/@name='{shape.Name}']/{childPath}", nsm);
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
            var relationship = (OfficeOpenXml.Packaging.ZipPackageRelationship)part.GetType().GetMethod("CreateRelationship").Invoke(part, new object[]
            {
                new Uri("#" + link.ReferenceAddress, UriKind.Relative), OfficeOpenXml.Packaging.TargetMode.External, relationshipsNs + "/hyperlink",
            });
            var click = ws.Drawings.DrawingXml.CreateElement("a", "hlinkClick", drawingNs);
            click.SetAttribute("id", relationshipsNs, relationship.Id);
            shapeElement(ws, shape, "xdr:nvSpPr/xdr:cNvPr").AppendChild(click);
        }

        /// <summary>
        /// For each period from firstPeriod through lastPeriod, the activities whose at-complete
        /// duration changed, with the kinds of the change: progress (from the period start to the
        /// half-step; impactful when the activity is in the period's progress-impact table) and
        /// the revisions of the activity that changed it (from the half-step to the finish).
        /// Each list is sorted by Act and ends with an entry whose Act is MaxAct.
        /// </summary>
        internal static IEnumerable<KeyValuePair<int, List<ActivityAtCompleteDurationEvents>>> computeActivityAtCompleteDurationEventsForPeriodRange(
            DelayCalculation.PartitionedDataset dataset, Core.ReportData report, DelayCalculation.ScheduleInputsOutputsCache cache, int firstPeriod, int lastPeriod)
        {
            for (var p = firstPeriod; p <= lastPeriod; p++)
            {
                var start = cache.periodStart.rawArrayUnsafe[p].inputs;
                var halfStep = cache.halfStep.rawArrayUnsafe[p].inputs;
                var finish = cache.periodFinish.rawArrayUnsafe[p].inputs;
                var impactful = report.periods.rawArrayUnsafe[p].progressTableActivities.ToHashSet();
                var revisionKinds = new Dictionary<int, AtCompleteDurationEventType>();
                void add(int act, AtCompleteDurationEventType kind) =>
                    revisionKinds[act] = revisionKinds.GetValueOrDefault(act) | kind;
                foreach (var revision in dataset.analyzed.periodRevisions.rawArrayUnsafe[p])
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
                    var atStart = computeAtCompleteDuration(start.dataDate, start.activities.rawArrayUnsafe[act], start.calendars);
                    var atHalfStep = computeAtCompleteDuration(halfStep.dataDate, halfStep.activities.rawArrayUnsafe[act], halfStep.calendars);
                    var atFinish = computeAtCompleteDuration(finish.dataDate, finish.activities.rawArrayUnsafe[act], finish.calendars);
                    var kinds = AtCompleteDurationEventType.None;
                    if (atHalfStep != atStart)
                        kinds |= impactful.Contains(act) ? AtCompleteDurationEventType.ImpactfulProgressDelayOrRecovery : AtCompleteDurationEventType.NonImpactfulProgressDelayOrRecovery;
                    if (atFinish != atHalfStep)
                        kinds |= revisionKinds.GetValueOrDefault(act);
                    if (kinds != AtCompleteDurationEventType.None)
                        events.Add(new ActivityAtCompleteDurationEvents(act, kinds, atHalfStep, atFinish));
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
