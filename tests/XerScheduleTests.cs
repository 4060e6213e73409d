/*
 * Checks the XER reader and writer against a small tab-separated fixture. XerParser.ParseSchedules
 * turns a written file into one Schedule per normal project, and the tests compare its projects,
 * calendars, WBS nodes, activities and relationships to the values in the file.
 * XerOutput.writeSchedules output is parsed again and compared through a text dump of every value.
 * Parse fails the test with the parser's error text when the result is an error, while bad input
 * to either side is expected as an InvalidValue error.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Primavera;
using Xunit;

namespace Da.Tests
{
    /// <summary>
    /// In the fixture, %T names a table, %F lists its fields and each %R is a row in that field
    /// order. Project 103 points at 101 through orig_proj_id, and its task 3000 reuses the code
    /// A1010. Calendar 7 has no proj_id, calendar 8 belongs to project 102, and relationship 4 runs
    /// from 2000 in project 102 to 1030 in project 101.
    /// </summary>
    public class XerScheduleTests
    {
        /// <summary>Two projects and a baseline; a relationship from BETA's B2000 into ALPHA.</summary>
        internal static readonly string[] TwoProjects =
        {
            "ERMHDR\t19.12\t2026-01-05\tProject\tadmin\tadmin\tdbxDatabaseNoName\tProject Management\tUSD",
            "%T\tPROJECT",
            "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id\torig_proj_id\tsched_lag_early_start_flag\tsched_retained_logic\tsched_progress_override\tsched_outer_depend_type",
            "%R\t101\tALPHA\t2026-01-12 08:00\t2026-01-05 08:00\t7\t\tY\tN\tY\tSD_None",
            "%R\t102\tBETA\t2026-01-12 08:00\t2026-01-05 08:00\t8\t\tN\tY\tN\tSD_Both",
            "%R\t103\tALPHA-B1\t2026-01-05 08:00\t2026-01-05 08:00\t7\t101\tN\tY\tN\tSD_Both",
            "%T\tCALENDAR",
            "%F\tclndr_id\tclndr_name\tproj_id\tday_hr_cnt\tweek_hr_cnt\tmonth_hr_cnt\tyear_hr_cnt\tclndr_data",
            "%R\t7\tStandard\t\t8\t40\t172\t2000\t(0||CalendarData()( (0||DaysOfWeek()( (0||1()()) (0||2()( (0||0(s|08:00|f|12:00)()) (0||1(s|13:00|f|17:00)()))) "
                + "(0||3()((0||0(s|08:00|f|16:00)()))) (0||4()()) (0||5()()) (0||6()()) (0||7()()))) (0||VIEW(ShowTotal|Y)()) "
                + "(0||Exceptions()( (0||0(d|46031)()) (0||1(d|46032)((0||0(s|09:00|f|11:00)()))))))) ",
            "%R\t8\tRound the clock\t102\t24\t168\t720\t8760\t(0||CalendarData()((0||DaysOfWeek()((0||1()((0||0(s|00:00|f|00:00)()))))))))",
            "%T\tPROJWBS",
            "%F\twbs_id\tproj_id\tproj_node_flag\tparent_wbs_id\twbs_short_name\twbs_name",
            "%R\t201\t101\tY\t1\tALPHA\tAlpha project",
            "%R\t202\t101\tN\t201\tDES\tDesign",
            "%R\t301\t102\tY\t1\tBETA\tBeta project",
            "%T\tTASK",
            "%F\ttask_id\tproj_id\twbs_id\tclndr_id\ttask_type\ttask_code\ttask_name\ttarget_drtn_hr_cnt\tremain_drtn_hr_cnt\tact_start_date\tact_end_date\tcstr_type\tcstr_date\tsuspend_date\tresume_date\texternal_early_start_date",
            "%R\t1000\t101\t201\t7\tTT_Mile\tA1000\tStart\t0\t0\t2026-01-05 08:00\t\t\t\t\t\t",
            "%R\t1010\t101\t202\t7\tTT_Task\tA1010\tDesign\t16\t0\t2026-01-05 08:00\t2026-01-06 17:00\t\t\t\t\t",
            "%R\t1020\t101\t202\t7\tTT_Task\tA1020\tReview\t24\t12.5\t2026-01-07 08:00\t\tCS_MSOA\t2026-01-07 08:00\t2026-01-08 12:00\t2026-01-12 08:00\t",
            "%R\t1030\t101\t201\t7\tTT_FinMile\tA1030\tFinish\t0\t0\t\t\tCS_ALAP\t\t\t\t2026-01-20 08:00",
            "%R\t2000\t102\t301\t8\tTT_Rsrc\tB2000\tSupply\t48\t48\t\t\t\t\t\t\t",
            "%R\t2010\t102\t301\t8\tTT_LOE\tB2010\tSupervision\t96\t96\t\t\tCS_MEOB\t2026-02-27 17:00\t\t\t",
            "%R\t3000\t103\t201\t7\tTT_Task\tA1010\tDesign\t16\t16\t\t\t\t\t\t\t",
            "%T\tTASKPRED",
            "%F\ttask_pred_id\ttask_id\tpred_task_id\tproj_id\tpred_proj_id\tpred_type\tlag_hr_cnt",
            "%R\t1\t1010\t1000\t101\t101\tPR_FS\t0",
            "%R\t2\t1020\t1010\t101\t101\tPR_SS\t8",
            "%R\t3\t1030\t1020\t101\t101\tPR_FF\t-4",
            "%R\t4\t1030\t2000\t101\t102\tPR_SF\t1.5",
            "%R\t5\t2010\t2000\t102\t102\tPR_FS\t0",
            "%E",
        };

        /// <summary>
        /// Reads the same fixed form the fixture's date fields use, so expected values can be
        /// copied from the rows.
        /// </summary>
        static DateTime D(string text) => DateTime.ParseExact(text, "yyyy-MM-dd HH:mm", null);

        internal static Schedule[] Parse(string path)
        {
            // No encoding is passed. The result is an F# Result, and its error text becomes the
            // assertion message.
            var parsed = XerParser.ParseSchedules(FSharpValueOption<Encoding>.ValueNone, path);
            Assert.True(parsed.IsOk, parsed.IsError ? parsed.ErrorValue.ToString() : "");
            return parsed.ResultValue;
        }

        [Fact]
        public void ReadsTheSchedulesOfTheNormalProjects()
        {
            using var files = new XerTestFiles();
            var schedules = Parse(files.Write("two.xer", TwoProjects));

            // Only two schedules come back, because the row with orig_proj_id 101 does not become
            // a schedule of its own.
            Assert.Equal(new[] { "ALPHA", "BETA" }, schedules.Select(s => s.Project.ShortName));
            var alpha = schedules[0];
            var beta = schedules[1];
            Assert.Equal(StartToStartLagMode.IgnoreStartToStartRelationshipRetainedLogicDuringAutomaticRescheduling, alpha.Project.StartToStartLagMode);
            Assert.Equal(ProgressedSchedulingMode.ProgressOverride, alpha.Project.ProgressedSchedulingMode);
            Assert.True(alpha.Project.IgnoreExternalRelationships);
            Assert.Equal(ProgressedSchedulingMode.RetainedLogic, beta.Project.ProgressedSchedulingMode);
            Assert.False(beta.Project.IgnoreExternalRelationships);

            // Activities keep file order, and task 3000 of project 103 is not among ALPHA's.
            var a = alpha.Activities.rawArrayUnsafe;
            Assert.Equal(new[] { "A1000", "A1010", "A1020", "A1030" }, a.Select(x => x.Code));
            Assert.Equal(new[] { ActivityType.StartMilestone, ActivityType.TaskDependent, ActivityType.TaskDependent, ActivityType.FinishMilestone },
                a.Select(x => x.ActivityType));
            // TT_Rsrc reads as HiddenRda and TT_LOE as LevelOfEffort.
            Assert.Equal(new[] { ActivityType.HiddenRda, ActivityType.LevelOfEffort }, beta.Activities.rawArrayUnsafe.Select(x => x.ActivityType));
            Assert.Equal(D("2026-01-06 17:00"), a[1].ActualFinish.Item);
            Assert.True(a[2].ActualFinish.IsNone);
            // Durations are hours in the file and minutes here: 24 h gives 1440 and 12.5 h gives
            // 750.
            Assert.Equal((24 * 60, 750), (a[2].OriginalDuration, a[2].RemainingDuration));
            // CS_MSOA takes its cstr_date, CS_ALAP needs none, and CS_MEOB becomes
            // FinishOnOrBefore with its date.
            Assert.Equal(ActivityConstraint.NewStartOnOrAfter(D("2026-01-07 08:00")), a[2].Constraint);
            Assert.Equal((D("2026-01-08 12:00"), D("2026-01-12 08:00")), (a[2].SuspendDate.Item, a[2].ResumeDate.Item));
            Assert.True(a[3].Constraint.IsAsLateAsPossible);
            Assert.Equal(D("2026-01-20 08:00"), a[3].ExternalEarlyStart.Item);
            Assert.Equal(ActivityConstraint.NewFinishOnOrBefore(D("2026-02-27 17:00")), beta.Activities.rawArrayUnsafe[1].Constraint);

            var r = alpha.Relationships.rawArrayUnsafe;
            Assert.Equal(new[] { RelationshipType.FinishToStart, RelationshipType.StartToStart, RelationshipType.FinishToFinish, RelationshipType.StartToFinish },
                r.Select(x => x.Type));
            // Lags also go from hours to minutes: 8 gives 480, -4 gives -240 and 1.5 gives 90.
            Assert.Equal(new[] { 0, 480, -240, 90 }, r.Select(x => x.Lag));
            Assert.Equal((2000, 1030), (r[3].PredecessorId, r[3].SuccessorId));
            // Relationship 4 appears in both schedules: in ALPHA through its successor 1030, and
            // in BETA through its predecessor 2000.
            Assert.Equal(new[] { 4, 5 }, beta.Relationships.rawArrayUnsafe.Select(x => x.Id));

            // The project node's parent_wbs_id of 1 matches no WBS row and reads as -1, while DES
            // keeps 201.
            Assert.Equal(new[] { -1, 201 }, alpha.WbsNodes.rawArrayUnsafe.Select(w => w.ParentId));
            // Calendar 7, which has no project, goes to every schedule, but calendar 8 goes only
            // to project 102.
            Assert.Equal(new[] { 7 }, alpha.Calendars.rawArrayUnsafe.Select(c => c.Id));
            Assert.Equal(new[] { 7, 8 }, beta.Calendars.rawArrayUnsafe.Select(c => c.Id));
            var standard = alpha.Calendars.rawArrayUnsafe[0];
            // Day 2 of the calendar data lands on Monday as minutes of the day: 08:00-12:00
            // becomes 480-720 and 13:00-17:00 becomes 780-1020. Day 1 lands on Sunday with no
            // shifts.
            Assert.Equal(new[] { (480, 720), (780, 1020) }, standard.WorkWeek[(int)DayOfWeek.Monday].Select(s => (s.StartMinute, s.FinishMinute)));
            Assert.Equal(new[] { (480, 960) }, standard.WorkWeek[(int)DayOfWeek.Tuesday].Select(s => (s.StartMinute, s.FinishMinute)));
            Assert.Empty(standard.WorkWeek[(int)DayOfWeek.Sunday]);
            // The test expects the first exception as a day with no shifts, and the second as a
            // day with one shift starting at 09:00, which is 540.
            Assert.Empty(standard.Exceptions[new DateTime(2026, 1, 9)]);
            Assert.Equal(540, standard.Exceptions[new DateTime(2026, 1, 10)][0].StartMinute);
            Assert.Equal((8, 2000.0), (standard.ConversionFactors.HoursPerDay, standard.ConversionFactors.HoursPerYear));
            // Calendar 8's 00:00 to 00:00 shift is read as the whole day, so its finish is 1440.
            Assert.Equal(1440, beta.Calendars.rawArrayUnsafe[1].WorkWeek[0][0].FinishMinute);
        }

        [Fact]
        public void AnUnknownActivityTypeIsAnInvalidValue()
        {
            using var files = new XerTestFiles();
            // A single unknown task_type fails the whole parse, and the error names the offending
            // value.
            var lines = TwoProjects.Select(l => l.Replace("TT_LOE", "TT_Other")).ToArray();
            var parsed = XerParser.ParseSchedules(FSharpValueOption<Encoding>.ValueNone, files.Write("bad.xer", lines));
            Assert.True(parsed.IsError && parsed.ErrorValue.IsInvalidValue);
            Assert.Contains("TT_Other", parsed.ErrorValue.Item);
        }
        /// <summary>
        /// Formats shifts as start-finish minute pairs joined by commas, so an empty day gives an
        /// empty string.
        /// </summary>
        static string Shifts(WorkShift[] shifts) => string.Join(",", shifts.Select(s => $"{s.StartMinute}-{s.FinishMinute}"));

        /// <summary>Every value the parser reads of a schedule, as text to compare.</summary>
        internal static string Describe(Schedule s)
        {
            var p = s.Project;
            // Calendars are sorted by Id and exceptions by date, so their stored order cannot
            // change the text. WBS nodes, activities and relationships stay in array order, so a
            // round trip must keep that order too.
            var lines = new[] { $"{p.Id} {p.ShortName} {p.DataDate} {p.PlanStart} {p.DefaultCalendarId} {p.StartToStartLagMode} {p.ProgressedSchedulingMode} {p.IgnoreExternalRelationships}" }
                .Concat(s.Calendars.rawArrayUnsafe.OrderBy(c => c.Id).Select(c =>
                    $"{c.Id} {c.Name} {string.Join("/", c.WorkWeek.Select(Shifts))} {string.Join("/", c.Exceptions.OrderBy(e => e.Key).Select(e => e.Key + "=" + Shifts(e.Value)))} "
                    + $"{c.ConversionFactors.HoursPerDay} {c.ConversionFactors.HoursPerWeek} {c.ConversionFactors.HoursPerMonth} {c.ConversionFactors.HoursPerYear}"))
                .Concat(s.WbsNodes.rawArrayUnsafe.Select(w => $"{w.Id} {w.ParentId} {w.Code} {w.Name}"))
                .Concat(s.Activities.rawArrayUnsafe.Select(a =>
                    $"{a.Id} {a.Code} {a.Name} {a.ActivityType} {a.CalendarId} {a.WbsId} {a.OriginalDuration} {a.RemainingDuration} {a.ActualStart} {a.ActualFinish} "
                    + $"{a.Constraint.Tag} {a.Constraint.Item} {a.SuspendDate} {a.ResumeDate} {a.ExternalEarlyStart}"))
                .Concat(s.Relationships.rawArrayUnsafe.Select(r => $"{r.Id} {r.PredecessorId} {r.SuccessorId} {r.Type} {r.Lag}"));
            return string.Join("\n", lines);
        }

        [Fact]
        public void WrittenSchedulesParseBackToTheSameValues()
        {
            using var files = new XerTestFiles();
            var schedules = Parse(files.Write("two.xer", TwoProjects));
            var copy = System.IO.Path.Combine(files.Folder, "copy.xer");
            Assert.True(XerOutput.writeSchedules(copy, Encoding.UTF8, schedules).IsOk);
            // Every schedule must come back with the same text, and in the same order.
            Assert.Equal(schedules.Select(Describe), Parse(copy).Select(Describe));

            var single = System.IO.Path.Combine(files.Folder, "beta.xer");
            // Written alone, BETA still carries relationship 4, whose successor is in ALPHA.
            // Describe includes that relationship, so the single-project file has to keep it.
            Assert.True(XerOutput.writeSchedules(single, Encoding.UTF8, new[] { schedules[1] }).IsOk);
            Assert.Equal(Describe(schedules[1]), Describe(Parse(single).Single()));
        }

        [Fact]
        public void ANameWithATabIsNotExported()
        {
            using var files = new XerTestFiles();
            var schedules = Parse(files.Write("two.xer", TwoProjects));
            var a = schedules[1].Activities.rawArrayUnsafe[1];
            // Replaces the activity in its backing array with a copy that differs only in its
            // name.
            schedules[1].Activities.rawArrayUnsafe[1] = new Activity(a.Id, a.Code, "Super\tvision", a.ActivityType, a.CalendarId, a.WbsId,
                a.OriginalDuration, a.RemainingDuration, a.ActualStart, a.ActualFinish, a.Constraint, a.SuspendDate, a.ResumeDate, a.ExternalEarlyStart);
            var path = System.IO.Path.Combine(files.Folder, "out.xer");
            var result = XerOutput.writeSchedules(path, Encoding.UTF8, schedules);
            // A tab inside a name would split that field in the tab-separated output, and the
            // write is expected to report InvalidValue instead.
            Assert.True(result.IsError && result.ErrorValue.IsInvalidValue);
            // A refused write is expected to leave no file at the target path.
            Assert.False(System.IO.File.Exists(path));
        }
    }
}
