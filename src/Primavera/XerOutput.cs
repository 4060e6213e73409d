using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Primavera
{
    /// <summary>Writes schedules in the tab-separated .xer form that XerParser reads.</summary>
    public static partial class XerOutput
    {
        internal static readonly string[] projectFields =
            { "proj_id", "proj_short_name", "last_recalc_date", "plan_start_date", "clndr_id",
              "sched_lag_early_start_flag", "sched_retained_logic", "sched_progress_override", "sched_outer_depend_type" };

        internal static string formatDate(DateTime date) => date.ToString(XerParser.DateFormat, CultureInfo.InvariantCulture);

        internal static string formatInt(int value) => value.ToString(CultureInfo.InvariantCulture);

        internal static string formatFlag(bool value) => value ? "Y" : "N";

        internal static string[] projectRow(ProjectInfo project) =>
            new[]
            {
                formatInt(project.Id), project.ShortName, formatDate(project.DataDate), formatDate(project.PlanStart), formatInt(project.DefaultCalendarId),
                formatFlag(project.StartToStartLagMode == StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling),
                formatFlag(project.ProgressedSchedulingMode == ProgressedSchedulingMode.RetainedLogic),
                formatFlag(project.ProgressedSchedulingMode == ProgressedSchedulingMode.ProgressOverride),
                project.IgnoreExternalRelationships ? "SD_None" : "SD_Both",
            };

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
            var writer = new StreamWriter(path, false, encoding);
            writer.Write("ERMHDR\t19.12\t" + DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "\tProject\tadmin\tadmin\tdbxDatabaseNoName\tProject Management\tUSD\r\n");
            return writer;
        }

        internal static void writeEnd(TextWriter writer) => writer.Write("%E\r\n");

        /// <summary>Writes a .xer file holding only the PROJECT table with the given projects.</summary>
        public static void writeProjectInfos(string path, Encoding encoding, ProjectInfo[] projects)
        {
            using var writer = writeStart(path, encoding);
            writeTable(writer, "PROJECT", projectFields, Array.ConvertAll(projects, projectRow));
            writeEnd(writer);
        }
    }
}
