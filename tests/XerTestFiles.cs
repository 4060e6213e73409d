using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Da.Tests
{
    /// <summary>Writes small .xer files for the tests into a fresh temporary folder.</summary>
    public sealed class XerTestFiles : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("da-tests-").FullName;

        public string Write(string name, params string[] lines)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }

        /// <summary>The clndr_data of a calendar working this shift (e.g. "08:00|f|16:00") every day of the week.</summary>
        public static string EveryDay(string shift) =>
            "(0||CalendarData()((0||DaysOfWeek()(" + string.Concat(Enumerable.Range(1, 7).Select(d => $"(0||{d}()((0||0(s|{shift})())))")) + "))))";

        /// <summary>
        /// Writes a .xer file of one project P{proj}: its data date and plan start, calendar 1 (the
        /// CALENDAR fields after clndr_id), WBS node 1 named rootName (and node 2 under it when wbsName
        /// is given, which then holds the tasks), TASK rows (the fields from task_id to cstr_date) on
        /// calendar 1 with 8 target hours, and TASKPRED rows (the fields from task_pred_id to lag_hr_cnt)
        /// within the project.
        /// </summary>
        public string WriteProject(string name, int proj, string dataDate, string planStart, string calendar, IEnumerable<string> tasks,
            IEnumerable<string> rels, bool progressOverride = false, string rootName = "Project", string wbsName = null)
        {
            var wbs = wbsName == null ? 1 : 2;
            return Write(name, new[]
                {
                    "ERMHDR\t19.12",
                    "%T\tPROJECT", "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id\tsched_progress_override",
                    $"%R\t{proj}\tP{proj}\t{dataDate}\t{planStart}\t1\t{(progressOverride ? "Y" : "N")}",
                    "%T\tCALENDAR", "%F\tclndr_id\tclndr_name\tday_hr_cnt\tweek_hr_cnt\tmonth_hr_cnt\tyear_hr_cnt\tclndr_data",
                    "%R\t1\t" + calendar,
                    "%T\tPROJWBS", "%F\twbs_id\tproj_id\tproj_node_flag\tparent_wbs_id\twbs_short_name\twbs_name",
                    $"%R\t1\t{proj}\tY\t\tP{proj}\t{rootName}",
                }
                .Concat(wbsName == null ? Array.Empty<string>() : new[] { $"%R\t2\t{proj}\tN\t1\tW1\t{wbsName}" })
                .Concat(new[]
                {
                    "%T\tTASK",
                    "%F\ttask_id\ttask_code\ttask_name\ttask_type\tremain_drtn_hr_cnt\tact_start_date\tact_end_date\tcstr_type\tcstr_date\tproj_id\twbs_id\tclndr_id\ttarget_drtn_hr_cnt",
                })
                .Concat(tasks.Select(t => $"%R\t{t}\t{proj}\t{wbs}\t1\t8"))
                .Concat(new[] { "%T\tTASKPRED", "%F\ttask_pred_id\ttask_id\tpred_task_id\tpred_type\tlag_hr_cnt\tproj_id\tpred_proj_id" })
                .Concat(rels.Select(r => $"%R\t{r}\t{proj}\t{proj}"))
                .Append("%E").ToArray());
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
