/*
 * Writes .xer text that XerParser reads back. writeStart opens the file and writes the ERMHDR
 * header, writeTable writes one %T/%F/%R block per table, and writeEnd adds %E, so callers use
 * them in that order on one writer. writeSchedules first checks every code and name for tabs and
 * line breaks. It then builds lazy row sequences for PROJECT, CALENDAR, PROJWBS, TASK and
 * TASKPRED, which are only enumerated while the file is being written. Values use the invariant
 * culture and the forms the parser expects: dates in its DateFormat, durations in hours, flags as
 * Y/N and calendars in the nested clndr_data text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;

namespace Primavera
{
    /// <summary>Writes schedules in the tab-separated .xer form that XerParser reads.</summary>
    public static partial class XerOutput
    {
        /// <summary>
        /// Column order here must match the value order in projectRow; the parser looks fields up
        /// by name, so the order only has to agree within this file.
        /// </summary>
        internal static readonly string[] projectFields =
            { "proj_id", "proj_short_name", "last_recalc_date", "plan_start_date", "clndr_id",
              "sched_lag_early_start_flag", "sched_retained_logic", "sched_progress_override", "sched_outer_depend_type" };

        /// <summary>
        /// Uses the same DateFormat that XerParser.parseDateOpt requires exactly, so a written date
        /// reads back to the minute; seconds are not written.
        /// </summary>
        internal static string formatDate(DateTime date) => date.ToString(XerParser.DateFormat, CultureInfo.InvariantCulture);

        internal static string formatInt(int value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// The parser tests for an exact "Y" only, so anything else reads back as false.
        /// </summary>
        internal static string formatFlag(bool value) => value ? "Y" : "N";

        /// <summary>
        /// The two progress columns encode the mode so parseProjectInfo recovers it: RetainedLogic
        /// writes Y/N, ProgressOverride N/Y and ActualDates N/N, and the parser checks the override
        /// flag first and then a retained-logic N.
        /// </summary>
        internal static string[] projectRow(ProjectInfo project) =>
            new[]
            {
                formatInt(project.Id), project.ShortName, formatDate(project.DataDate), formatDate(project.PlanStart), formatInt(project.DefaultCalendarId),
                formatFlag(project.StartToStartLagMode == StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling),
                formatFlag(project.ProgressedSchedulingMode == ProgressedSchedulingMode.RetainedLogic),
                formatFlag(project.ProgressedSchedulingMode == ProgressedSchedulingMode.ProgressOverride),
                project.IgnoreExternalRelationships ? "SD_None" : "SD_Both",
            };

        /// <summary>
        /// Writes one table block with CRLF line ends. rows is enumerated here, once, so the lazy
        /// sequences from writeSchedules do their formatting and de-duplication at this point.
        /// Values are joined with raw tabs and are not escaped, which is why writeSchedules rejects
        /// text that holds a tab or a line break.
        /// </summary>
        internal static void writeTable(TextWriter writer, string name, string[] fields, IEnumerable<string[]> rows)
        {
            writer.Write("%T\t" + name + "\r\n");
            writer.Write("%F\t" + string.Join("\t", fields) + "\r\n");
            foreach (var row in rows)
                writer.Write("%R\t" + string.Join("\t", row) + "\r\n");
        }

        /// <summary>Opens a .xer file for writing and writes its header; the caller writes the tables and calls writeEnd.</summary>
        internal static StreamWriter writeStart(string path, Encoding encoding)
        {
            // append is false, so an existing file is overwritten; the caller owns and disposes
            // the returned writer.
            var writer = new StreamWriter(path, false, encoding);
            // The first field must be ERMHDR because readTables rejects a file whose first line
            // starts with anything else; the date written is today's local date.
            writer.Write("ERMHDR\t19.12\t" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\tProject\tadmin\tadmin\tdbxDatabaseNoName\tProject Management\tUSD\r\n");
            return writer;
        }

        /// <summary>
        /// readTables stops at %E, so this goes after the last table.
        /// </summary>
        internal static void writeEnd(TextWriter writer) => writer.Write("%E\r\n");

        /// <summary>Writes a .xer file holding only the PROJECT table with the given projects.</summary>
        public static void writeProjectInfos(string path, Encoding encoding, ProjectInfo[] projects)
        {
            // using var disposes, and so flushes, the writer when the method returns, after
            // writeEnd has written %E.
            using var writer = writeStart(path, encoding);
            writeTable(writer, "PROJECT", projectFields, Array.ConvertAll(projects, projectRow));
            writeEnd(writer);
        }

        /// <summary>Why a schedule could not be exported; the text is what a user sees.</summary>
        public sealed class ExportScheduleError
        {
            /// <summary>
            /// 0 for InvalidValue and 1 for FileNotWritable; Equals and GetHashCode compare both
            /// the tag and the text.
            /// </summary>
            public int Tag { get; }
            public string Item { get; }

            ExportScheduleError(int tag, string item)
            {
                Tag = tag;
                Item = item;
            }

            /// <summary>A code or name holds a tab or line break, which the .xer form cannot carry.</summary>
            public static ExportScheduleError NewInvalidValue(string item) => new ExportScheduleError(0, item);
            /// <summary>
            /// writeSchedules passes the IO exception's message here when the file cannot be opened
            /// or written.
            /// </summary>
            public static ExportScheduleError NewFileNotWritable(string item) => new ExportScheduleError(1, item);

            public bool IsInvalidValue => Tag == 0;

            public override bool Equals(object obj) => obj is ExportScheduleError other && Tag == other.Tag && Item == other.Item;

            public override int GetHashCode() => HashCode.Combine(Tag, Item);

            public override string ToString() => (Tag == 0 ? "InvalidValue " : "FileNotWritable ") + Item;
        }

        /// <summary>
        /// Each field list is paired with a row builder in writeSchedules or activityRow that
        /// produces its values in the same order.
        /// </summary>
        internal static readonly string[] calendarFields =
            { "clndr_id", "clndr_name", "proj_id", "clndr_type", "day_hr_cnt", "week_hr_cnt", "month_hr_cnt", "year_hr_cnt", "clndr_data" };
        internal static readonly string[] wbsFields =
            { "wbs_id", "proj_id", "proj_node_flag", "parent_wbs_id", "wbs_short_name", "wbs_name" };
        internal static readonly string[] taskFields =
            { "task_id", "proj_id", "wbs_id", "clndr_id", "task_type", "task_code", "task_name", "target_drtn_hr_cnt", "remain_drtn_hr_cnt",
              "act_start_date", "act_end_date", "cstr_type", "cstr_date", "suspend_date", "resume_date", "external_early_start_date" };
        internal static readonly string[] relationshipFields =
            { "task_pred_id", "task_id", "pred_task_id", "proj_id", "pred_proj_id", "pred_type", "lag_hr_cnt" };

        /// <summary>
        /// Indexed by the integer value of ActivityType, so the entries must follow that enum's
        /// order; each name is one that parseActivityType maps back.
        /// </summary>
        static readonly string[] activityTypes = { "TT_Task", "TT_Mile", "TT_FinMile", "TT_LOE", "TT_WBS", "TT_Rsrc" };
        /// <summary>
        /// Indexed by ActivityConstraint.Tag; entry 0 is the empty text that parseConstraint reads
        /// back as NoConstraint.
        /// </summary>
        static readonly string[] constraintTypes = { "", "CS_MSO", "CS_MSOA", "CS_MSOB", "CS_MEO", "CS_ALAP", "CS_MEOA", "CS_MEOB" };
        /// <summary>
        /// Indexed by (int)RelationshipType, using the names parseRelationshipType maps back.
        /// </summary>
        static readonly string[] relationshipTypes = { "PR_FS", "PR_SS", "PR_FF", "PR_SF" };

        internal static string formatDouble(double value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// 90 minutes becomes "1.5". 20 minutes becomes 0.3333333333333333, which
        /// parseHoursAsMinutes rounds back to 20.
        /// </summary>
        internal static string formatMinutesAsHours(int minutes) => formatDouble(minutes / 60.0);

        /// <summary>
        /// ValueNone becomes an empty cell, which parseDateOpt reads back as ValueNone.
        /// </summary>
        internal static string formatDateOpt(FSharpValueOption<DateTime> date) => date.IsSome ? formatDate(date.Item) : "";

        /// <summary>
        /// The % 1440 writes an end-of-day finish of 1440 as 00:00, which parseTimeOfDay turns back
        /// into 1440 for a finish; 510 becomes 08:30.
        /// </summary>
        static string formatTimeOfDay(int minute) => $"{minute % 1440 / 60:00}:{minute % 60:00}";

        /// <summary>
        /// Each shift becomes a child node (0||i(s|start|f|finish)()), numbered from 0, and all of
        /// them sit inside one pair of parentheses that parseCalendarNode reads as the children
        /// list.
        /// </summary>
        static void appendShifts(StringBuilder text, WorkShift[] shifts)
        {
            text.Append('(');
            for (var i = 0; i < shifts.Length; i++)
                text.Append($"(0||{i}(s|{formatTimeOfDay(shifts[i].StartMinute)}|f|{formatTimeOfDay(shifts[i].FinishMinute)})())");
            text.Append(')');
        }

        /// <summary>A calendar's week and exceptions in the nested form of clndr_data.</summary>
        internal static string calendarData(Calendar calendar)
        {
            // Builds the tree CalendarData holding DaysOfWeek and Exceptions. WorkWeek must hold
            // at least seven entries and Exceptions must be non-null.
            var text = new StringBuilder("(0||CalendarData()((0||DaysOfWeek()(");
            for (var day = 0; day < 7; day++)
            {
                // Week index 0..6 is written as day 1..7, which parseCalendar turns back into
                // index 0..6.
                text.Append($"(0||{day + 1}()");
                appendShifts(text, calendar.WorkWeek[day]);
                text.Append(')');
            }
            text.Append("))(0||Exceptions()(");
            var n = 0;
            // Exceptions are written in date order and numbered 0, 1, and so on. The d attribute
            // counts whole days since OleDateBase, the inverse of the OleDateBase.AddDays in
            // parseCalendar.
            foreach (var date in calendar.Exceptions.Keys.OrderBy(d => d))
            {
                text.Append($"(0||{n++}(d|{formatInt((int)(date - XerParser.OleDateBase).TotalDays)})");
                appendShifts(text, calendar.Exceptions[date]);
                text.Append(')');
            }
            return text.Append("))))").ToString();
        }

        /// <summary>
        /// Values follow taskFields. The constraint date is left empty for the two constraints that
        /// carry no date, and dates given as ValueNone become empty cells.
        /// </summary>
        static string[] activityRow(Activity activity, int projectId) =>
            new[]
            {
                formatInt(activity.Id), formatInt(projectId), formatInt(activity.WbsId), formatInt(activity.CalendarId),
                activityTypes[(int)activity.ActivityType], activity.Code, activity.Name,
                formatMinutesAsHours(activity.OriginalDuration), formatMinutesAsHours(activity.RemainingDuration),
                formatDateOpt(activity.ActualStart), formatDateOpt(activity.ActualFinish),
                constraintTypes[activity.Constraint.Tag],
                activity.Constraint.IsNoConstraint || activity.Constraint.IsAsLateAsPossible ? "" : formatDate(activity.Constraint.Item),
                formatDateOpt(activity.SuspendDate), formatDateOpt(activity.ResumeDate), formatDateOpt(activity.ExternalEarlyStart),
            };

        /// <summary>The first code or name that cannot be written, if any.</summary>
        static string firstUnwritableText(Schedule[] schedules)
        {
            // Checks the project short name, calendar names, WBS codes and names, and activity
            // codes and names; the first offending text is returned for the error message.
            foreach (var schedule in schedules)
            {
                var texts = new List<string> { schedule.Project.ShortName };
                foreach (var calendar in schedule.Calendars.rawArrayUnsafe)
                    texts.Add(calendar.Name);
                foreach (var node in schedule.WbsNodes.rawArrayUnsafe)
                    texts.AddRange(new[] { node.Code, node.Name });
                foreach (var activity in schedule.Activities.rawArrayUnsafe)
                    texts.AddRange(new[] { activity.Code, activity.Name });
                // A tab would shift later columns and a CR or LF would split the row, so the file
                // would not read back.
                foreach (var text in texts)
                    if (text.IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
                        return text;
            }
            return null;
        }

        /// <summary>
        /// Writes schedules as one .xer file that XerParser.ParseSchedules reads back to the same
        /// values. A calendar held by one schedule of several is written as that project's own;
        /// a relationship held by two schedules is written once.
        /// </summary>
        public static FSharpResult<Unit, ExportScheduleError> writeSchedules(string path, Encoding encoding, Schedule[] schedules)
        {
            // Runs before the file is opened, so an invalid value leaves any existing file
            // untouched.
            var unwritable = firstUnwritableText(schedules);
            if (unwritable != null)
                return FSharpResult<Unit, ExportScheduleError>.NewError(ExportScheduleError.NewInvalidValue($"'{unwritable}' holds a tab or a line break"));

            var calendarProjects = new Dictionary<int, List<int>>();
            var calendars = new Dictionary<int, Calendar>();
            var activityProject = new Dictionary<int, int>();
            foreach (var schedule in schedules)
            {
                foreach (var calendar in schedule.Calendars.rawArrayUnsafe)
                {
                    // Keyed by Id, so a calendar held by several schedules gets one row, written
                    // from the copy seen last. calendarProjects still records every project that
                    // holds it.
                    calendars[calendar.Id] = calendar;
                    if (!calendarProjects.TryGetValue(calendar.Id, out var projects))
                        calendarProjects[calendar.Id] = projects = new List<int>();
                    projects.Add(schedule.Project.Id);
                }
                foreach (var activity in schedule.Activities.rawArrayUnsafe)
                    activityProject[activity.Id] = schedule.Project.Id;
            }
            var calendarRows = calendars.Values.Select(c =>
            {
                var projects = calendarProjects[c.Id];
                // With one schedule, every calendar is written as a base calendar with an empty
                // proj_id, which ParseSchedules gives to every project. With several schedules, a
                // calendar held by exactly one project is tied to that project. Example: calendar
                // 5, held only by project 10 of two schedules, gets proj_id 10 and CA_Project.
                var own = schedules.Length > 1 && projects.Count == 1;
                var f = c.ConversionFactors;
                return new[]
                {
                    formatInt(c.Id), c.Name, own ? formatInt(projects[0]) : "", own ? "CA_Project" : "CA_Base",
                    formatDouble(f.HoursPerDay), formatDouble(f.HoursPerWeek), formatDouble(f.HoursPerMonth), formatDouble(f.HoursPerYear), calendarData(c),
                };
            });
            // The root node (ParentId -1) is written with proj_node_flag Y and an empty parent,
            // the form ParseSchedules reads back as -1.
            var wbsRows = schedules.SelectMany(s => s.WbsNodes.rawArrayUnsafe.Select(w => new[]
            {
                formatInt(w.Id), formatInt(s.Project.Id), formatFlag(w.ParentId == -1), w.ParentId == -1 ? "" : formatInt(w.ParentId), w.Code, w.Name,
            }));
            var taskRows = schedules.SelectMany(s => s.Activities.rawArrayUnsafe.Select(a => activityRow(a, s.Project.Id)));
            var written = new HashSet<int>();
            // ParseSchedules adds a cross-project relationship to both projects' schedules, so
            // written.Add drops the second copy by Id. The filter runs when writeTable enumerates
            // the sequence, and a second enumeration would yield nothing.
            var relationshipRows = schedules.SelectMany(s => s.Relationships.rawArrayUnsafe).Where(r => written.Add(r.Id)).Select(r => new[]
            {
                formatInt(r.Id), formatInt(r.SuccessorId), formatInt(r.PredecessorId),
                activityProject.TryGetValue(r.SuccessorId, out var s) ? formatInt(s) : "",
                activityProject.TryGetValue(r.PredecessorId, out var p) ? formatInt(p) : "",
                relationshipTypes[(int)r.Type], formatMinutesAsHours(r.Lag),
            });

            // The row sequences are lazy and are formatted inside this try, while the file is
            // open. Only IO and access errors become results; any other exception propagates.
            try
            {
                using var writer = writeStart(path, encoding);
                writeTable(writer, "PROJECT", projectFields, schedules.Select(s => projectRow(s.Project)));
                writeTable(writer, "CALENDAR", calendarFields, calendarRows);
                writeTable(writer, "PROJWBS", wbsFields, wbsRows);
                writeTable(writer, "TASK", taskFields, taskRows);
                writeTable(writer, "TASKPRED", relationshipFields, relationshipRows);
                writeEnd(writer);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return FSharpResult<Unit, ExportScheduleError>.NewError(ExportScheduleError.NewFileNotWritable(e.Message));
            }
            // F# unit is represented as null in .NET.
            return FSharpResult<Unit, ExportScheduleError>.NewOk(null);
        }
    }
}
