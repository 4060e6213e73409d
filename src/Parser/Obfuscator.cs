using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using Primavera;
using Array = System.Array;
using UtilFs.Collections;

namespace Parser
{
    /// <summary>
    /// Writes copies of .xer files with their codes and names replaced, keeping the dates,
    /// durations, calendars and logic that a delay analysis reads.
    /// </summary>
    public static class Obfuscator
    {
        /// <summary>Replaces texts by a prefix and a running number; a text keeps its replacement.</summary>
        sealed class Renamer
        {
            readonly string prefix;
            readonly Dictionary<string, string> replacements = new Dictionary<string, string>();

            public Renamer(string prefix)
            {
                this.prefix = prefix;
            }

            public string Rename(string text)
            {
                if (!replacements.TryGetValue(text, out var replacement))
                    replacements[text] = replacement = prefix + (replacements.Count + 1);
                return replacement;
            }
        }

        /// <summary>
        /// The renamers of one run. They are shared by all its files, so that the revisions of a
        /// schedule still match each other by project and activity code.
        /// </summary>
        sealed class Renamers
        {
            readonly Renamer projects = new Renamer("P");
            readonly Renamer calendars = new Renamer("Calendar ");
            readonly Renamer wbsCodes = new Renamer("W");
            readonly Renamer wbsNames = new Renamer("WBS ");
            readonly Renamer activityCodes = new Renamer("A");
            readonly Renamer activityNames = new Renamer("Activity ");

            public Schedule Obfuscate(Schedule schedule)
            {
                var p = schedule.Project;
                var project = new ProjectInfo(p.Id, projects.Rename(p.ShortName), p.DataDate, p.PlanStart, p.DefaultCalendarId,
                    p.StartToStartLagMode, p.ProgressedSchedulingMode, p.IgnoreExternalRelationships);
                var calendarList = Array.ConvertAll(schedule.Calendars.rawArrayUnsafe, c =>
                    new Calendar(c.Id, calendars.Rename(c.Name), c.WorkWeek, c.Exceptions, c.ConversionFactors));
                var wbsNodes = Array.ConvertAll(schedule.WbsNodes.rawArrayUnsafe, w =>
                    new WbsNode(w.Id, w.ParentId, wbsCodes.Rename(w.Code), wbsNames.Rename(w.Name)));
                var activities = Array.ConvertAll(schedule.Activities.rawArrayUnsafe, a =>
                    new Activity(a.Id, activityCodes.Rename(a.Code), activityNames.Rename(a.Name), a.ActivityType, a.CalendarId, a.WbsId,
                        a.OriginalDuration, a.RemainingDuration, a.ActualStart, a.ActualFinish, a.Constraint, a.SuspendDate, a.ResumeDate,
                        a.ExternalEarlyStart));
                return new Schedule(project, new TypedIndexArray<Activity>(activities), schedule.Relationships,
                    new TypedIndexArray<Calendar>(calendarList), new TypedIndexArray<WbsNode>(wbsNodes));
            }
        }

        /// <summary>
        /// Writes an obfuscated copy of each file, read and written in the given encoding, into
        /// outputDir (which must exist): under its own name, or with " (2)", " (3)"... added when
        /// an earlier file of the run had that name. Lists the files that failed, with why, in
        /// obfuscation-log.txt there. Returns outputDir and the number of files that failed.
        /// </summary>
        public static Tuple<string, int> obfuscateSchedules(string[] files, string outputDir, Encoding encoding)
        {
            var renamers = new Renamers();
            var failures = new List<string>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                var parsed = XerParser.ParseSchedules(FSharpValueOption<Encoding>.NewValueSome(encoding), file);
                if (parsed.IsError)
                {
                    failures.Add($"{file}: could not read it: {parsed.ErrorValue}");
                    continue;
                }
                var name = Path.GetFileName(file);
                for (int n = 2; !names.Add(name); n++)
                    name = $"{Path.GetFileNameWithoutExtension(file)} ({n}){Path.GetExtension(file)}";
                var copy = Path.Combine(outputDir, name);
                var written = XerOutput.writeSchedules(copy, encoding, Array.ConvertAll(parsed.ResultValue, renamers.Obfuscate));
                if (written.IsError)
                    failures.Add($"{file}: could not write its copy: {written.ErrorValue}");
            }
            File.WriteAllLines(Path.Combine(outputDir, "obfuscation-log.txt"), failures);
            return Tuple.Create(outputDir, failures.Count);
        }
    }
}
