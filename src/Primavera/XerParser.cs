/*
 * Reads .xer text back into projects and schedules. readTables splits the lines into named tables
 * of padded rows, and readProjectTables wraps it and requires a PROJECT table. ParseProjectInfos
 * and ParseSchedules then turn rows into ProjectInfo, Calendar, WbsNode, Activity and Relationship
 * values through small typed field readers. Those readers throw XerFormatException for any value
 * they cannot read; each public entry point catches it and returns a ParseProjectInfosError, so
 * one bad row fails the whole file. Calendars are decoded from the nested clndr_data text by a
 * small recursive-descent parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;

namespace Primavera
{
    /// <summary>
    /// One table of a .xer file: the %F field names and the %R rows, each row holding one value
    /// per field (missing trailing values are empty strings).
    /// </summary>
    public sealed class XerTable
    {
        public string Name { get; }
        public string[] Fields { get; }
        /// <summary>
        /// readTables pads or trims each row to exactly Fields.Length values.
        /// </summary>
        public List<string[]> Rows { get; } = new List<string[]>();

        public XerTable(string name, string[] fields)
        {
            Name = name;
            Fields = fields;
        }

        /// <summary>
        /// Returns -1 when the table has no such field; get turns that into an empty value.
        /// </summary>
        public int FieldIndex(string field) => Array.IndexOf(Fields, field);
    }

    /// <summary>The projects of a .xer file: the normal ones and the baselines stored beside them.</summary>
    public sealed class XerFileProjects
    {
        public ProjectInfo[] normalProjects { get; }
        public ProjectInfo[] baselineProjects { get; }

        public XerFileProjects(ProjectInfo[] normalProjects, ProjectInfo[] baselineProjects)
        {
            this.normalProjects = normalProjects;
            this.baselineProjects = baselineProjects;
        }
    }

    public static partial class XerParser
    {
        /// <summary>
        /// Why a .xer file's projects could not be read; the text is what a user sees.
        /// </summary>
        public sealed class ParseProjectInfosError
        {
            /// <summary>
            /// 0 is FileNotReadable, 1 NotAnXerFile and 2 InvalidValue. readProjectTables chooses
            /// the first two, and failures of the row readers become the third.
            /// </summary>
            public int Tag { get; }
            public string Item { get; }

            ParseProjectInfosError(int tag, string item)
            {
                Tag = tag;
                Item = item;
            }

            public static ParseProjectInfosError NewFileNotReadable(string item) => new ParseProjectInfosError(0, item);
            public static ParseProjectInfosError NewNotAnXerFile(string item) => new ParseProjectInfosError(1, item);
            public static ParseProjectInfosError NewInvalidValue(string item) => new ParseProjectInfosError(2, item);

            public bool IsInvalidValue => Tag == 2;

            public override string ToString() =>
                (Tag == 0 ? "FileNotReadable " : Tag == 1 ? "NotAnXerFile " : "InvalidValue ") + Item;
        }

        /// <summary>Thrown inside the parser where a value cannot be read; turned into an error result.</summary>
        internal sealed class XerFormatException : Exception
        {
            /// <summary>
            /// Raised by readTables for a malformed file layout and by the field readers for an
            /// unreadable value; the public parse methods here catch it and return an error result.
            /// </summary>
            public XerFormatException(string message) : base(message) { }
        }

        /// <summary>
        /// Shared with XerOutput.formatDate. TryParseExact accepts only this layout, so a date with
        /// seconds or other separators is rejected.
        /// </summary>
        internal const string DateFormat = "yyyy-MM-dd HH:mm";

        /// <summary>
        /// Splits a .xer file into its tables. The first line must be the ERMHDR header; %T starts
        /// a table, %F names its fields, %R adds a row and %E ends the file.
        /// </summary>
        internal static Dictionary<string, XerTable> readTables(Encoding encoding, string path)
        {
            // Tables are keyed by name; a second %F under the same table name replaces the earlier
            // table and its rows.
            var tables = new Dictionary<string, XerTable>();
            XerTable current = null;
            string tableName = null;
            var first = true;
            // File.ReadLines reads lazily, so IO errors raised while opening or reading surface
            // inside this loop and reach the catch blocks in readProjectTables.
            foreach (var line in File.ReadLines(path, encoding))
            {
                var parts = line.Split('\t');
                if (first)
                {
                    // An empty first line, or a line from another format, fails here and is
                    // reported as NotAnXerFile.
                    if (parts[0] != "ERMHDR")
                        throw new XerFormatException("the file does not start with ERMHDR");
                    first = false;
                    continue;
                }
                switch (parts[0])
                {
                    case "%T":
                        // Clearing current makes rows between %T and its %F an error, instead of
                        // letting them land in the previous table.
                        current = null;
                        tableName = parts[1];
                        break;
                    case "%F":
                        if (tableName == null)
                            throw new XerFormatException("field names come before their table's name");
                        // parts[1..] drops the %F marker and leaves the field names.
                        current = new XerTable(tableName, parts[1..]);
                        tables[tableName] = current;
                        break;
                    case "%R":
                        if (current == null)
                            throw new XerFormatException("a row comes before its table's fields");
                        // Missing trailing values become empty strings and extra values past the
                        // last field are dropped. Example: fields a, b, c and the line %R\t1 give
                        // {"1", "", ""}.
                        var row = new string[current.Fields.Length];
                        for (var i = 0; i < row.Length; i++)
                            row[i] = i + 1 < parts.Length ? parts[i + 1] : "";
                        current.Rows.Add(row);
                        break;
                    case "%E":
                        // Lines after %E are never read.
                        return tables;
                }
            }
            // Reached only when the file had no lines at all. A file without %E returns whatever
            // tables were read, and lines with any other first field are skipped by the switch.
            if (first)
                throw new XerFormatException("the file is empty");
            return tables;
        }

        /// <summary>
        /// A missing column reads as an empty string, so optional fields need no column and
        /// required ones fail in the parse helpers.
        /// </summary>
        internal static string get(XerTable table, string[] row, string field)
        {
            var idx = table.FieldIndex(field);
            return idx < 0 ? "" : row[idx];
        }

        internal static int parseInt(XerTable table, string[] row, string field)
        {
            var text = get(table, row, field);
            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no decimal
            // point; an empty or missing field fails here.
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                throw new XerFormatException($"{table.Name}.{field} is not a whole number: '{text}'");
            return value;
        }

        internal static FSharpValueOption<DateTime> parseDateOpt(XerTable table, string[] row, string field)
        {
            var text = get(table, row, field);
            // Empty text, including a missing column, means no date.
            if (text == "")
                return FSharpValueOption<DateTime>.ValueNone;
            if (!DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new XerFormatException($"{table.Name}.{field} is not a date: '{text}'");
            return FSharpValueOption<DateTime>.NewValueSome(value);
        }

        internal static DateTime parseDate(XerTable table, string[] row, string field)
        {
            // An empty value fails with a message distinct from the one for an unparseable date.
            var value = parseDateOpt(table, row, field);
            if (value.IsNone)
                throw new XerFormatException($"{table.Name}.{field} is empty");
            return value.Item;
        }

        /// <summary>
        /// Falls back to Encoding.Default when the caller gives no encoding.
        /// </summary>
        internal static Encoding encodingOrDefault(FSharpValueOption<Encoding> encoding) =>
            encoding.IsSome ? encoding.Item : Encoding.Default;

        /// <summary>
        /// Reads the flags as XerOutput.projectRow writes them, and only an exact Y counts as set.
        /// sched_progress_override Y wins over sched_retained_logic. An explicit N there means
        /// ActualDates, and anything else, including an empty cell, means RetainedLogic. Only
        /// SD_None turns external relationships off.
        /// </summary>
        internal static ProjectInfo parseProjectInfo(XerTable table, string[] row) =>
            new ProjectInfo(
                parseInt(table, row, "proj_id"),
                get(table, row, "proj_short_name"),
                parseDate(table, row, "last_recalc_date"),
                parseDate(table, row, "plan_start_date"),
                parseInt(table, row, "clndr_id"),
                get(table, row, "sched_lag_early_start_flag") == "Y"
                    ? StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling
                    : StartToStartLagMode.UseStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling,
                get(table, row, "sched_progress_override") == "Y" ? ProgressedSchedulingMode.ProgressOverride
                    : get(table, row, "sched_retained_logic") == "N" ? ProgressedSchedulingMode.ActualDates
                    : ProgressedSchedulingMode.RetainedLogic,
                get(table, row, "sched_outer_depend_type") == "SD_None");

        /// <summary>Reads the tables of a .xer file that must hold a PROJECT table.</summary>
        internal static FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError> readProjectTables(FSharpValueOption<Encoding> encoding, string path)
        {
            Dictionary<string, XerTable> tables;
            try
            {
                // Header and table-layout failures become NotAnXerFile. IOException, which covers
                // a missing file or directory, and UnauthorizedAccessException both become
                // FileNotReadable.
                tables = readTables(encodingOrDefault(encoding), path);
            }
            catch (XerFormatException e)
            {
                return FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewNotAnXerFile(e.Message));
            }
            catch (IOException e)
            {
                return FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewFileNotReadable(e.Message));
            }
            catch (UnauthorizedAccessException e)
            {
                return FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewFileNotReadable(e.Message));
            }

            // A file that parses but has no PROJECT table is treated as not an .xer file.
            if (!tables.ContainsKey("PROJECT"))
                return FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewNotAnXerFile("the file has no PROJECT table"));
            return FSharpResult<Dictionary<string, XerTable>, ParseProjectInfosError>.NewOk(tables);
        }

        /// <summary>
        /// Reads the PROJECT table of a .xer file. Rows with an orig_proj_id are baselines of
        /// another project; the rest are the normal projects.
        /// </summary>
        public static FSharpResult<XerFileProjects, ParseProjectInfosError> ParseProjectInfos(FSharpValueOption<Encoding> encoding, string path)
        {
            var read = readProjectTables(encoding, path);
            if (read.IsError)
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(read.ErrorValue);
            var projectTable = read.ResultValue["PROJECT"];

            var normal = new List<ProjectInfo>();
            var baselines = new List<ProjectInfo>();
            try
            {
                foreach (var row in projectTable.Rows)
                {
                    // Each row is parsed in full before the orig_proj_id test, so an invalid
                    // baseline row also fails the whole call.
                    var info = parseProjectInfo(projectTable, row);
                    (get(projectTable, row, "orig_proj_id") == "" ? normal : baselines).Add(info);
                }
            }
            catch (XerFormatException e)
            {
                // One unreadable row fails the whole call; no partial list is returned.
                return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewError(ParseProjectInfosError.NewInvalidValue(e.Message));
            }
            return FSharpResult<XerFileProjects, ParseProjectInfosError>.NewOk(new XerFileProjects(normal.ToArray(), baselines.ToArray()));
        }

        internal static double parseDouble(XerTable table, string[] row, string field)
        {
            var text = get(table, row, field);
            // NumberStyles.Float in the invariant culture accepts a decimal point, an exponent, a
            // sign and surrounding whitespace, but no thousands separator.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                throw new XerFormatException($"{table.Name}.{field} is not a number: '{text}'");
            return value;
        }

        /// <summary>A duration or lag given in hours, in whole minutes; an empty value is 0.</summary>
        internal static int parseHoursAsMinutes(XerTable table, string[] row, string field) =>
            get(table, row, field) == "" ? 0 : (int)Math.Round(parseDouble(table, row, field) * 60);

        /// <summary>
        /// Uses exact, case-sensitive names as XerOutput.activityTypes writes them; an empty or
        /// unknown type fails the file.
        /// </summary>
        internal static ActivityType parseActivityType(XerTable table, string[] row)
        {
            var text = get(table, row, "task_type");
            switch (text)
            {
                case "TT_Task": return ActivityType.TaskDependent;
                case "TT_Mile": return ActivityType.StartMilestone;
                case "TT_FinMile": return ActivityType.FinishMilestone;
                case "TT_LOE": return ActivityType.LevelOfEffort;
                case "TT_WBS": return ActivityType.WbsSummary;
                case "TT_Rsrc": return ActivityType.HiddenRda;
                default: throw new XerFormatException($"TASK.task_type is not known: '{text}'");
            }
        }

        /// <summary>
        /// cstr_date is read only for the six dated kinds and must be present for them; for an
        /// empty type and for CS_ALAP it is ignored.
        /// </summary>
        internal static ActivityConstraint parseConstraint(XerTable table, string[] row)
        {
            var text = get(table, row, "cstr_type");
            switch (text)
            {
                case "": return ActivityConstraint.NoConstraint;
                case "CS_ALAP": return ActivityConstraint.AsLateAsPossible;
                case "CS_MSO": return ActivityConstraint.NewStartOn(parseDate(table, row, "cstr_date"));
                case "CS_MSOA": return ActivityConstraint.NewStartOnOrAfter(parseDate(table, row, "cstr_date"));
                case "CS_MSOB": return ActivityConstraint.NewStartOnOrBefore(parseDate(table, row, "cstr_date"));
                case "CS_MEO": return ActivityConstraint.NewFinishOn(parseDate(table, row, "cstr_date"));
                case "CS_MEOA": return ActivityConstraint.NewFinishOnOrAfter(parseDate(table, row, "cstr_date"));
                case "CS_MEOB": return ActivityConstraint.NewFinishOnOrBefore(parseDate(table, row, "cstr_date"));
                default: throw new XerFormatException($"TASK.cstr_type is not known: '{text}'");
            }
        }

        /// <summary>
        /// An empty or unknown pred_type fails instead of falling back to a default type.
        /// </summary>
        internal static RelationshipType parseRelationshipType(XerTable table, string[] row)
        {
            var text = get(table, row, "pred_type");
            switch (text)
            {
                case "PR_FS": return RelationshipType.FinishToStart;
                case "PR_SS": return RelationshipType.StartToStart;
                case "PR_FF": return RelationshipType.FinishToFinish;
                case "PR_SF": return RelationshipType.StartToFinish;
                default: throw new XerFormatException($"TASKPRED.pred_type is not known: '{text}'");
            }
        }

        /// <summary>A node of clndr_data: (0||Name(attribute|value|...)(children)).</summary>
        internal sealed class CalendarDataNode
        {
            public string Name;
            /// <summary>
            /// Keys and values alternate, taken from the head's attribute list; for example s,
            /// 08:00, f, 16:00.
            /// </summary>
            public string[] Attributes;
            public List<CalendarDataNode> Children = new List<CalendarDataNode>();

            /// <summary>
            /// Scans key positions 0, 2, 4 and so on. The first match wins, and a trailing key
            /// without a value is never matched.
            /// </summary>
            public string Attribute(string key)
            {
                for (var i = 0; i + 1 < Attributes.Length; i += 2)
                    if (Attributes[i] == key)
                        return Attributes[i + 1];
                throw new XerFormatException($"CALENDAR.clndr_data: '{Name}' has no '{key}'");
            }
        }

        /// <summary>
        /// Skips whitespace and the DEL character between tokens.
        /// </summary>
        static void skipBlanks(string text, ref int pos)
        {
            while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '\x7f'))
                pos++;
        }

        /// <summary>
        /// Skips blanks, requires c and moves past it.
        /// </summary>
        static void expect(string text, ref int pos, char c)
        {
            skipBlanks(text, ref pos);
            if (pos >= text.Length || text[pos] != c)
                throw new XerFormatException($"CALENDAR.clndr_data: '{c}' expected at {pos}");
            pos++;
        }

        /// <summary>
        /// Leaves pos on c itself rather than past it, so callers step over it. No blanks are
        /// skipped, so the returned text is raw.
        /// </summary>
        static string readUntil(string text, ref int pos, char c)
        {
            var end = text.IndexOf(c, pos);
            if (end < 0)
                throw new XerFormatException($"CALENDAR.clndr_data: '{c}' expected after {pos}");
            var part = text.Substring(pos, end - pos);
            pos = end;
            return part;
        }

        /// <summary>
        /// Recursive descent over '(' head '(' attributes ')' '(' children ')' ')'. Trace of
        /// (0||3(s|08:00|f|16:00)()): the head 0||3 gives Name 3, the attributes s|08:00|f|16:00
        /// give the pairs s and f, and the empty children list ends at the first ')'.
        /// </summary>
        internal static CalendarDataNode parseCalendarNode(string text, ref int pos)
        {
            expect(text, ref pos, '(');
            // The head runs up to the next '(', and the name is the part after its last '|', so
            // 0||CalendarData becomes CalendarData.
            var head = readUntil(text, ref pos, '(').Trim();
            var node = new CalendarDataNode { Name = head.Substring(head.LastIndexOf('|') + 1) };
            // Steps over the '(' that readUntil stopped on; the increments below do the same for
            // the ')' after the attributes and the ')' that closes the children.
            pos++;
            var attributes = readUntil(text, ref pos, ')');
            node.Attributes = Array.ConvertAll(attributes.Split('|'), a => a.Trim());
            pos++;
            expect(text, ref pos, '(');
            // Stops at the ')' that closes the children. If the text ends first, the recursive
            // call's expect throws, so malformed data cannot loop.
            while (true)
            {
                skipBlanks(text, ref pos);
                if (pos < text.Length && text[pos] == ')')
                    break;
                node.Children.Add(parseCalendarNode(text, ref pos));
            }
            pos++;
            expect(text, ref pos, ')');
            return node;
        }

        /// <summary>Minutes from midnight of "HH:mm"; a finish of 00:00 is the end of the day.</summary>
        static int parseTimeOfDay(string text, bool isFinish)
        {
            var parts = text.Split(':');
            if (parts.Length != 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var hours)
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var minutes))
                throw new XerFormatException($"CALENDAR.clndr_data: '{text}' is not a time of day");
            var value = hours * 60 + minutes;
            // NumberStyles.None allows digits only. 08:30 gives 510. A finish of 00:00 gives 1440,
            // the end of the day, matching XerOutput.formatTimeOfDay, while a start of 00:00 stays
            // 0.
            return isFinish && value == 0 ? 1440 : value;
        }

        /// <summary>
        /// Each child of a day or exception node is one shift with s and f attributes; a node with
        /// no children yields an empty array, a day without work.
        /// </summary>
        static WorkShift[] parseShifts(CalendarDataNode node) =>
            node.Children.ConvertAll(s => new WorkShift(parseTimeOfDay(s.Attribute("s"), false), parseTimeOfDay(s.Attribute("f"), true))).ToArray();

        /// <summary>
        /// Reads a CALENDAR row. clndr_data holds DaysOfWeek (days 1..7 from Sunday, each with its
        /// shifts) and Exceptions (dates as OLE day numbers, each with its shifts or none).
        /// </summary>
        internal static Calendar parseCalendar(XerTable table, string[] row)
        {
            // Days not listed in DaysOfWeek keep no shifts and so are non-working. Index 0 is
            // Sunday, the same numbering ProcessedCalendar uses through DayOfWeek.
            var workWeek = new WorkShift[7][];
            for (var i = 0; i < 7; i++)
                workWeek[i] = new WorkShift[0];
            var exceptions = new Dictionary<DateTime, WorkShift[]>();
            var data = get(table, row, "clndr_data");
            // Empty or blank clndr_data gives a calendar with no working time and no exceptions.
            if (data.Trim() != "")
            {
                var pos = 0;
                // Top-level children other than DaysOfWeek and Exceptions are ignored.
                foreach (var part in parseCalendarNode(data, ref pos).Children)
                {
                    if (part.Name == "DaysOfWeek")
                        foreach (var day in part.Children)
                        {
                            if (!int.TryParse(day.Name, out var dayNumber) || dayNumber < 1 || dayNumber > 7)
                                throw new XerFormatException($"CALENDAR.clndr_data: '{day.Name}' is not a day of the week");
                            // A day listed twice keeps its last shifts.
                            workWeek[dayNumber - 1] = parseShifts(day);
                        }
                    else if (part.Name == "Exceptions")
                        foreach (var exception in part.Children)
                        {
                            var serial = exception.Attribute("d");
                            if (!int.TryParse(serial, NumberStyles.Integer, CultureInfo.InvariantCulture, out var days))
                                throw new XerFormatException($"CALENDAR.clndr_data: '{serial}' is not a day number");
                            // d is a whole-day count from OleDateBase, the inverse of
                            // XerOutput.calendarData. A repeated date keeps its last shifts, and
                            // an exception with no shifts marks a non-working day.
                            exceptions[OleDateBase.AddDays(days)] = parseShifts(exception);
                        }
                }
            }
            // The four conversion factors are required numbers, so an empty hour count fails the
            // row.
            return new Calendar(
                parseInt(table, row, "clndr_id"),
                get(table, row, "clndr_name"),
                workWeek,
                exceptions,
                new TimeConversionFactors(
                    parseDouble(table, row, "day_hr_cnt"), parseDouble(table, row, "week_hr_cnt"),
                    parseDouble(table, row, "month_hr_cnt"), parseDouble(table, row, "year_hr_cnt")));
        }

        /// <summary>Day 0 of the OLE dates in clndr_data.</summary>
        internal static readonly DateTime OleDateBase = new DateTime(1899, 12, 30);

        /// <summary>
        /// Only task_id, task_type, clndr_id and wbs_id are required here; empty durations read as
        /// 0 and empty dates as ValueNone. The constraint needs a date only for its dated kinds.
        /// </summary>
        internal static Activity parseActivity(XerTable table, string[] row) =>
            new Activity(
                parseInt(table, row, "task_id"),
                get(table, row, "task_code"),
                get(table, row, "task_name"),
                parseActivityType(table, row),
                parseInt(table, row, "clndr_id"),
                parseInt(table, row, "wbs_id"),
                parseHoursAsMinutes(table, row, "target_drtn_hr_cnt"),
                parseHoursAsMinutes(table, row, "remain_drtn_hr_cnt"),
                parseDateOpt(table, row, "act_start_date"),
                parseDateOpt(table, row, "act_end_date"),
                parseConstraint(table, row),
                parseDateOpt(table, row, "suspend_date"),
                parseDateOpt(table, row, "resume_date"),
                parseDateOpt(table, row, "external_early_start_date"));

        /// <summary>
        /// A missing table yields no rows; table is then null, but the loops never read it.
        /// </summary>
        static IEnumerable<string[]> rowsOf(Dictionary<string, XerTable> tables, string name, out XerTable table) =>
            tables.TryGetValue(name, out table) ? table.Rows : (IEnumerable<string[]>)new string[0][];

        /// <summary>
        /// Reads one schedule per normal project of a .xer file. Each gets the calendars that are
        /// global or its own, its WBS nodes and activities, and every relationship that has one of
        /// its activities at either end (the other end may be in another project).
        /// </summary>
        public static FSharpResult<Schedule[], ParseProjectInfosError> ParseSchedules(FSharpValueOption<Encoding> encoding, string path)
        {
            var read = readProjectTables(encoding, path);
            if (read.IsError)
                return FSharpResult<Schedule[], ParseProjectInfosError>.NewError(read.ErrorValue);
            var tables = read.ResultValue;
            try
            {
                var projectTable = tables["PROJECT"];
                var projects = new List<ProjectInfo>();
                // Baseline rows, those with a non-empty orig_proj_id, are skipped, so rows that
                // belong to baselines find no entry in index below.
                foreach (var row in projectTable.Rows)
                    if (get(projectTable, row, "orig_proj_id") == "")
                        projects.Add(parseProjectInfo(projectTable, row));
                // Maps a project id to its position in projects; the per-project lists below use
                // the same positions.
                var index = new Dictionary<int, int>();
                for (var i = 0; i < projects.Count; i++)
                    index[projects[i].Id] = i;
                List<T>[] perProject<T>()
                {
                    var lists = new List<T>[projects.Count];
                    for (var i = 0; i < lists.Length; i++)
                        lists[i] = new List<T>();
                    return lists;
                }
                var calendars = perProject<Calendar>();
                var wbsNodes = perProject<WbsNode>();
                var activities = perProject<Activity>();
                var relationships = perProject<Relationship>();

                // An empty proj_id marks a global calendar, which is added to every project.
                // Otherwise proj_id is compared as text with XerOutput.formatInt of each project
                // id. Rows for other projects are still parsed, so an invalid one fails the file.
                foreach (var row in rowsOf(tables, "CALENDAR", out var table))
                {
                    var calendar = parseCalendar(table, row);
                    var projectId = get(table, row, "proj_id");
                    for (var i = 0; i < projects.Count; i++)
                        if (projectId == "" || projectId == XerOutput.formatInt(projects[i].Id))
                            calendars[i].Add(calendar);
                }
                foreach (var row in rowsOf(tables, "PROJWBS", out var table))
                {
                    // proj_id must be a number even in rows that are then skipped because their
                    // project is a baseline or unknown.
                    if (!index.TryGetValue(parseInt(table, row, "proj_id"), out var i))
                        continue;
                    // A root node gets parent -1, the same marker XerOutput writes back as
                    // proj_node_flag Y.
                    var parentId = get(table, row, "proj_node_flag") == "Y" ? -1 : parseInt(table, row, "parent_wbs_id");
                    wbsNodes[i].Add(new WbsNode(parseInt(table, row, "wbs_id"), parentId, get(table, row, "wbs_short_name"), get(table, row, "wbs_name")));
                }
                var activityProject = new Dictionary<int, int>();
                foreach (var row in rowsOf(tables, "TASK", out var table))
                {
                    var projectId = parseInt(table, row, "proj_id");
                    var activity = parseActivity(table, row);
                    // Every activity is recorded, including those of projects not returned, so
                    // relationship ends can be placed below; this loop must therefore run before
                    // the TASKPRED loop.
                    activityProject[activity.Id] = projectId;
                    if (index.TryGetValue(projectId, out var i))
                        activities[i].Add(activity);
                }
                foreach (var row in rowsOf(tables, "TASKPRED", out var table))
                {
                    // task_id is the successor end and pred_task_id the predecessor end, as
                    // XerOutput writes them from SuccessorId and PredecessorId.
                    var relationship = new Relationship(
                        parseInt(table, row, "task_pred_id"), parseInt(table, row, "pred_task_id"), parseInt(table, row, "task_id"),
                        parseRelationshipType(table, row), parseHoursAsMinutes(table, row, "lag_hr_cnt"));
                    // An end's project comes from the TASK table first, then from this row's
                    // proj_id or pred_proj_id, and is -1 when both are missing. A predecessor with
                    // no TASK row is still placed by pred_proj_id.
                    int projectOf(int activityId, string field) =>
                        activityProject.TryGetValue(activityId, out var projectId) ? projectId
                            : get(table, row, field) == "" ? -1 : parseInt(table, row, field);
                    var successorProject = projectOf(relationship.SuccessorId, "proj_id");
                    var predecessorProject = projectOf(relationship.PredecessorId, "pred_proj_id");
                    // A relationship joins its successor's schedule and, if the predecessor
                    // belongs to another returned project, that schedule too;
                    // XerOutput.writeSchedules writes such a shared relationship only once, by Id.
                    // Example: a predecessor in project 1 and a successor in project 2, both
                    // returned, give two entries.
                    if (index.TryGetValue(successorProject, out var i))
                        relationships[i].Add(relationship);
                    if (predecessorProject != successorProject && index.TryGetValue(predecessorProject, out i))
                        relationships[i].Add(relationship);
                }

                var schedules = new Schedule[projects.Count];
                // Arguments go in the order project, activities, relationships, calendars, WBS
                // nodes.
                for (var i = 0; i < schedules.Length; i++)
                    schedules[i] = new Schedule(projects[i],
                        new UtilFs.Collections.TypedIndexArray<Activity>(activities[i].ToArray()), new UtilFs.Collections.TypedIndexArray<Relationship>(relationships[i].ToArray()),
                        new UtilFs.Collections.TypedIndexArray<Calendar>(calendars[i].ToArray()), new UtilFs.Collections.TypedIndexArray<WbsNode>(wbsNodes[i].ToArray()));
                return FSharpResult<Schedule[], ParseProjectInfosError>.NewOk(schedules);
            }
            catch (XerFormatException e)
            {
                // Any unreadable value in any table fails the whole file, and no schedules are
                // returned.
                return FSharpResult<Schedule[], ParseProjectInfosError>.NewError(ParseProjectInfosError.NewInvalidValue(e.Message));
            }
        }
    }
}
