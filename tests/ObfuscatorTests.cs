/*
 * Exercises the routine that copies each schedule file with its names and codes replaced. A file
 * it cannot read is skipped and logged. Each copy keeps every field that carries logic and dates.
 * Inputs with the same content get matching copies. Files of one name from different folders get
 * separate output names, and they are read and written in the encoding passed in.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.FSharp.Core;
using Primavera;
using Xunit;

namespace Da.Tests
{
    public class ObfuscatorTests
    {
        /// <summary>
        /// Flattens a schedule into its logic and dates, leaving out names and codes. This covers
        /// each activity's type, calendar, WBS, durations, actual dates and constraint, each
        /// relationship, the data date, and the counts of calendars and WBS nodes. An original and
        /// its copy should therefore give the same text.
        /// </summary>
        static string Logic(Schedule s) =>
            string.Join("\n", s.Activities.rawArrayUnsafe.Select(a =>
                    $"{a.Id} {a.ActivityType} {a.CalendarId} {a.WbsId} {a.OriginalDuration} {a.RemainingDuration} {a.ActualStart} {a.ActualFinish} {a.Constraint.Tag} {a.Constraint.Item}")
                .Concat(s.Relationships.rawArrayUnsafe.Select(r => $"{r.Id} {r.PredecessorId} {r.SuccessorId} {r.Type} {r.Lag}"))
                .Append($"{s.Project.DataDate} {s.Calendars.rawArrayUnsafe.Length} {s.WbsNodes.rawArrayUnsafe.Length}"));

        [Fact]
        public void ObfuscatesEachReadableFileAndLogsTheOthers()
        {
            using var files = new XerTestFiles();
            var first = files.Write("rev1.xer", XerScheduleTests.TwoProjects);
            // This file has a TASK table header but no PROJECT table, so the routine cannot read
            // it.
            var broken = files.Write("rev2.xer", "ERMHDR\t19.12", "%T\tTASK", "%F\ttask_id", "%R\t1", "%E");
            var again = files.Write("rev3.xer", XerScheduleTests.TwoProjects);
            var outputDir = Directory.CreateDirectory(Path.Combine(files.Folder, "out")).FullName;

            // The result pairs the output folder with a count. The count is 1 here, where one
            // input is broken, and 0 in the next test, where both read.
            var result = Parser.Obfuscator.obfuscateSchedules(new[] { first, broken, again }, outputDir, Encoding.UTF8);

            Assert.Equal((outputDir, 1), (result.Item1, result.Item2));
            // No copy is written for the broken file. Its path and reason go to the log, and the
            // readable files are not named there.
            Assert.False(File.Exists(Path.Combine(outputDir, "rev2.xer")));
            var log = File.ReadAllText(Path.Combine(outputDir, "obfuscation-log.txt"));
            Assert.Contains(broken, log);
            Assert.Contains("no PROJECT table", log);
            Assert.DoesNotContain(first, log);

            var copyText = File.ReadAllText(Path.Combine(outputDir, "rev1.xer"));
            // The fixture's names and codes must not appear anywhere in the copy's text.
            foreach (var name in new[] { "ALPHA", "BETA", "A1010", "Design", "Supervision", "Standard", "DES" })
                Assert.DoesNotContain(name, copyText);
            var original = XerScheduleTests.Parse(first);
            var copy = XerScheduleTests.Parse(Path.Combine(outputDir, "rev1.xer"));
            Assert.Equal(original.Select(Logic), copy.Select(Logic));
            // rev3 has the same content as rev1 and its copy is described identically, so equal
            // inputs get equal replacements.
            Assert.Equal(copy.Select(XerScheduleTests.Describe), XerScheduleTests.Parse(Path.Combine(outputDir, "rev3.xer")).Select(XerScheduleTests.Describe));
        }

        /// <summary>
        /// Two files of one name in subfolders, written in Windows-1252 (an analysis
        /// set's default encoding, which the dialog hands on), the first with codes that differ
        /// only in a letter outside ASCII: each file gets its own copy, read and written in that encoding.
        /// </summary>
        [Fact]
        public void KeepsFilesOfOneNameApartAndReadsTheGivenEncoding()
        {
            using var files = new XerTestFiles();
            var windows1252 = Types.encodings[0].encoding;
            string Write(string folder, string dataDate, params string[] codes)
            {
                Directory.CreateDirectory(Path.Combine(files.Folder, folder));
                // Each code is given an id counting from 1 and a name of the code followed by "
                // name".
                var path = files.WriteProject(Path.Combine(folder, "update.xer"), 1, dataDate, "2026-04-01 08:00", "Standard\t8\t40\t172\t2000\t",
                    codes.Select((code, i) => $"{i + 1}\t{code}\t{code} name\tTT_Task\t8\t\t\t\t"), new string[0]);
                // Rewrites the file in Windows-1252, so the non-ASCII letters are only read right
                // in the encoding handed to the routine.
                File.WriteAllText(path, File.ReadAllText(path), windows1252);
                return path;
            }
            // North's two codes differ only in their non-ASCII letter. They stay two distinct
            // activities, A1 and A2 below, only if that letter is read correctly.
            var north = Write("north", "2026-04-03 08:00", "M\u00dc-10", "M\u00c4-10");
            var south = Write("south", "2026-04-10 08:00", "M\u00dc-10");
            var outputDir = Directory.CreateDirectory(Path.Combine(files.Folder, "out")).FullName;

            Assert.Equal(0, Parser.Obfuscator.obfuscateSchedules(new[] { north, south }, outputDir, windows1252).Item2);

            // Both inputs are named update.xer, so the second copy gets the " (2)" suffix. The
            // copies are parsed in Windows-1252 too, and their data dates show which input each
            // one came from.
            var copies = new[] { "update.xer", "update (2).xer" }
                .Select(name => XerParser.ParseSchedules(FSharpValueOption<Encoding>.NewValueSome(windows1252), Path.Combine(outputDir, name)).ResultValue.Single())
                .ToArray();
            Assert.Equal(new[] { new DateTime(2026, 4, 3, 8, 0, 0), new DateTime(2026, 4, 10, 8, 0, 0) }, copies.Select(s => s.Project.DataDate));
            Assert.Equal(new[] { "A1", "A2" }, copies[0].Activities.rawArrayUnsafe.Select(a => a.Code));
            Assert.Equal(new[] { "A1" }, copies[1].Activities.rawArrayUnsafe.Select(a => a.Code));
        }
    }
}
