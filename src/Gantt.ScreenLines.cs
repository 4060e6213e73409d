using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Primavera;
using Primavera.Scheduling;

namespace Da
{
    public static partial class Gantt
    {
        /// <summary>
        /// The row geometry of each activity of a scheduled period (index = activity id), with the
        /// incoming and outgoing links of each row filled from the period's engine outputs.
        /// </summary>
        public static RowGeometry[] buildActivityRows(ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
            ForwardPassOutput forwardPass, BackwardPassOutput backwardPass)
        {
            var activities = schedule.activities.rawArrayUnsafe;
            var rows = new RowGeometry[activities.Length];
            for (var actId = 0; actId < activities.Length; actId++)
            {
                rows[actId] = new RowGeometry();
                updateRowLinks(schedule, schedule.activities, schedule.remLags, forwardPass.relDrivingDates,
                    forwardPass.relDrivingDateIsActive, forwardPass.relIsDriving, backwardPass.actStartIsWeaklyCritical,
                    backwardPass.actFinishIsWeaklyCritical, rows[actId], actId, activities[actId], null);
            }
            return rows;
        }

        /// <summary>A line of the Gantt screen as text: an activity's row, or a WBS group's heading (activityId -1).</summary>
        public sealed record GanttLine(int activityId, int wbsNode, string text);

        /// <summary>
        /// The lines the Gantt screen shows for the period picked in the timeline: one row per
        /// activity existing at the period's start or added in it, filtered, sorted and grouped by WBS as the
        /// model's options say (only the headings while the groups are collapsed). None while no
        /// period is picked.
        /// </summary>
        public static GanttLine[] shownLines(Program.Model model)
        {
            var period = pickedPeriod(model);
            if (period < 0)
            {
                return new GanttLine[0];
            }
            var analysis = model.analysis.Value;
            var start = analysis.cache.periodStarts.rawArrayUnsafe[period];
            var (inputs, backwardPass) = (start.inputs, start.backwardPass);
            var unified = analysis.partitioned.analyzed.loaded.unifiedSchedule;
            var codes = unified.activities.codes.rawArrayUnsafe;
            var activities = inputs.activities.rawArrayUnsafe;
            var simulations = analysis.cache.simulations.rawArrayUnsafe;
            var threshold = simulations[period].parameters.nearCriticalThreshold;
            var links = buildActivityRows(inputs, start.forwardPass, backwardPass);

            // The period's activities: those existing at its start and those it adds (scheduled only from when they exist).
            bool existsAtStart(int id) => (activities[id].exists_activityConstraint & ScheduleInputs.ExistsBit) != 0;
            var after = analysis.partitioned.diffs.rawArrayUnsafe[period].snapshotAfter;
            int wbsNode(int id) => existsAtStart(id) ? inputs.activityWbsNodes.rawArrayUnsafe[id] : after.activityWbsNode.rawArrayUnsafe[id];

            // Criticality as the simulation judges it, for activities existing and not yet complete.
            int totalFloat(int id) => existsAtStart(id) ? Math.Min(backwardPass.actStartTotalFloats.rawArrayUnsafe[id], backwardPass.actFinishTotalFloats.rawArrayUnsafe[id]) : int.MaxValue;
            bool matches(int id, BuiltInActivityFilter filter)
            {
                var act = activities[id];
                var scheduled = existsAtStart(id) && act.actualFinish == int.MaxValue;
                return filter.IsDrivingPathFromPeriod ? simulations[period].allDrivingPathActivities.Contains(id)
                    : filter.IsDrivingPathFromAllPeriods ? simulations.Any(s => s.allDrivingPathActivities.Contains(id))
                    : filter.IsCritical ? scheduled && totalFloat(id) <= 0
                    : filter.IsNearCritical ? scheduled && totalFloat(id) > 0 && totalFloat(id) <= threshold
                    : filter.IsNonCritical ? scheduled && totalFloat(id) > threshold
                    : filter.IsUnstarted ? !act.isStarted
                    : filter.IsInProgress ? act.isStarted && act.actualFinish == int.MaxValue
                    : act.actualFinish < int.MaxValue;
            }

            var options = model.ganttOptions;
            var filters = options.activeFilters.ToArray();
            var ids = Enumerable.Range(0, activities.Length)
                .Where(id => existsAtStart(id) || after.activityExists.rawArrayUnsafe[id])
                .Where(id => !options.enableFiltering || filters.Length == 0
                    || (options.mustMatchAllFilters ? filters.All(f => matches(id, f)) : filters.Any(f => matches(id, f))));
            // Activity_ID is the only sort field.
            ids = options.sortAscending ? ids.OrderBy(id => codes[id], StringComparer.Ordinal) : ids.OrderByDescending(id => codes[id], StringComparer.Ordinal);

            GanttLine row(int id) => new GanttLine(id, wbsNode(id), rowText(analysis.partitioned.analyzed.loaded, start, id,
                existsAtStart(id) ? inputs.activityNames.rawArrayUnsafe[id] : after.activityName.rawArrayUnsafe[id], totalFloat(id), links[id]));
            if (!options.groupByWbs)
            {
                return ids.Select(row).ToArray();
            }
            var lines = new List<GanttLine>();
            foreach (var group in ids.GroupBy(wbsNode).OrderBy(g => g.Key < 0 ? "" : unified.wbsNodes.codes.rawArrayUnsafe[g.Key], StringComparer.Ordinal))
            {
                var wbsName = group.Key < 0 ? -1 : inputs.wbsNodeNames.rawArrayUnsafe[group.Key];
                var heading = group.Key < 0 ? "(no WBS)" : unified.wbsNodes.codes.rawArrayUnsafe[group.Key].TrimStart('/') + " " + (wbsName < 0 ? "" : unified.names.rawArrayUnsafe[wbsName]);
                lines.Add(new GanttLine(-1, group.Key, heading));
                if (!model.ganttCollapsed)
                {
                    lines.AddRange(group.Select(row));
                }
            }
            return lines.ToArray();
        }

        /// <summary>The index of the period picked in the timeline, -1 while none is.</summary>
        static int pickedPeriod(Program.Model model)
        {
            var node = model.timelineNode;
            var period = model.analysis.IsSome && node.IsSome && node.Value.index.IsSome ? node.Value.index.Value : -1;
            return period >= 0 && period < model.analysis.Value.cache.periodStarts.rawArrayUnsafe.Length ? period : -1;
        }

        /// <summary>The first activity of the rows, groups unfolded, whose id or name holds the text; -1 when none does.</summary>
        public static int findActivity(Program.Model model, string text)
        {
            var lines = shownLines(model with { ganttCollapsed = false });
            if (lines.Length == 0)
            {
                return -1;
            }
            var unified = model.analysis.Value.partitioned.analyzed.loaded.unifiedSchedule;
            var names = model.analysis.Value.cache.periodStarts.rawArrayUnsafe[pickedPeriod(model)].inputs.activityNames.rawArrayUnsafe;
            // An activity added in the period has its name in the period's last snapshot.
            var namesAfter = model.analysis.Value.partitioned.diffs.rawArrayUnsafe[pickedPeriod(model)].snapshotAfter.activityName.rawArrayUnsafe;
            int name(int id) => names[id] >= 0 ? names[id] : namesAfter[id];
            bool holds(string s) => s.Contains(text, StringComparison.OrdinalIgnoreCase);
            var found = lines.FirstOrDefault(line => line.activityId >= 0
                && (holds(unified.activities.codes.rawArrayUnsafe[line.activityId]) || name(line.activityId) >= 0 && holds(unified.names.rawArrayUnsafe[name(line.activityId)])));
            return found == null ? -1 : found.activityId;
        }

        /// <summary>
        /// The details of the activity of the selected line per the chosen sub view: its
        /// relationships (activityId the activity at the other end), or its revisions in the period
        /// (activityId -1). None while no activity's row is selected.
        /// </summary>
        public static GanttLine[] selectedDetails(Program.Model model, GanttLine[] lines)
        {
            var selected = model.ganttSelectedRow;
            var period = pickedPeriod(model);
            if (period < 0 || selected.IsNone || selected.Value >= lines.Length || lines[selected.Value].activityId < 0)
            {
                return new GanttLine[0];
            }
            var id = lines[selected.Value].activityId;
            var analysis = model.analysis.Value;
            var loaded = analysis.partitioned.analyzed.loaded;
            if (model.ganttSubView == SelectedActivityDetailsSubView.Relationships)
            {
                var start = analysis.cache.periodStarts.rawArrayUnsafe[period];
                var links = buildActivityRows(start.inputs, start.forwardPass, start.backwardPass)[id];
                return links.incomingLinks.Select(l => new GanttLine(l.relatedId, -1, "from " + linkText(loaded, l)))
                    .Concat(links.outgoingLinks.Select(l => new GanttLine(l.relatedId, -1, "to " + linkText(loaded, l)))).ToArray();
            }
            // A revision names its activity, its relationship's ends ("A - B") or the activities of a structure change ("A, B").
            var code = loaded.unifiedSchedule.activities.codes.rawArrayUnsafe[id];
            return analysis.cache.revisions.rawArrayUnsafe[period]
                .Where(r => r.props.Code.Split(new[] { ", ", " - " }, StringSplitOptions.None).Contains(code))
                .Select(r => new GanttLine(-1, -1, r.props.Event.GetType().Name.Substring("Annotated".Length) + ": " + r.props.Code))
                .ToArray();
        }

        /// <summary>An activity's row: code, name, start, finish, total float and its links with their styles.</summary>
        static string rowText(DelayCalculation.LoadedDataset loaded, DelayCalculation.CachedScheduleInputsAndOutputs start, int id, int name, int totalFloat, RowGeometry links)
        {
            var act = start.inputs.activities.rawArrayUnsafe[id];
            string date(int minutes) => minutes == int.MaxValue ? "-" : loaded.baseDate.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm");
            return $"{loaded.unifiedSchedule.activities.codes.rawArrayUnsafe[id]}  {(name < 0 ? "" : loaded.unifiedSchedule.names.rawArrayUnsafe[name])}"
                + $"  {date(act.isStarted ? act.actualStart : start.forwardPass.actRemEarlyStarts.rawArrayUnsafe[id])}  {date(start.forwardPass.actRemEarlyFinishes.rawArrayUnsafe[id])}"
                + $"  float {(totalFloat == int.MaxValue ? "-" : (totalFloat / 60.0).ToString("0.#") + "h")}"
                + $"  in: {string.Join(", ", links.incomingLinks.Select(l => linkText(loaded, l)))}  out: {string.Join(", ", links.outgoingLinks.Select(l => linkText(loaded, l)))}";
        }

        /// <summary>A link as text: the activity at its other end, its type and its style.</summary>
        static string linkText(DelayCalculation.LoadedDataset loaded, LinkData link)
        {
            var type = link.relType switch
            {
                RelationshipType.FinishToStart => "FS",
                RelationshipType.StartToStart => "SS",
                RelationshipType.FinishToFinish => "FF",
                _ => "SF",
            };
            var style = !link.exists ? "not existing"
                : link.style switch
                {
                    LinkStyle.DrivenAndWeaklyCriticalRelations => "critical",
                    LinkStyle.DrivenRelations => "driving",
                    LinkStyle.DrivingDateOnly => "driving date only",
                    _ => "inactive",
                };
            return $"{loaded.unifiedSchedule.activities.codes.rawArrayUnsafe[link.relatedId]} {type} {style}";
        }
    }
}
