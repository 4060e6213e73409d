using System.IO;
using System.Linq;
using Primavera;
using Xunit;

namespace Da.Tests
{
    public class ObfuscatorTests
    {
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
            var broken = files.Write("rev2.xer", "ERMHDR\t19.12", "%T\tTASK", "%F\ttask_id", "%R\t1", "%E");
            var again = files.Write("rev3.xer", XerScheduleTests.TwoProjects);
            var outputDir = Directory.CreateDirectory(Path.Combine(files.Folder, "out")).FullName;

            var result = Parser.Obfuscator.obfuscateSchedules(new[] { first, broken, again }, outputDir);

            Assert.Equal((outputDir, 1), (result.Item1, result.Item2));
            Assert.False(File.Exists(Path.Combine(outputDir, "rev2.xer")));
            var log = File.ReadAllText(Path.Combine(outputDir, "obfuscation-log.txt"));
            Assert.Contains(broken, log);
            Assert.Contains("no PROJECT table", log);
            Assert.DoesNotContain(first, log);

            var copyText = File.ReadAllText(Path.Combine(outputDir, "rev1.xer"));
            foreach (var name in new[] { "ALPHA", "BETA", "A1010", "Design", "Supervision", "Standard", "DES" })
                Assert.DoesNotContain(name, copyText);
            var original = XerScheduleTests.Parse(first);
            var copy = XerScheduleTests.Parse(Path.Combine(outputDir, "rev1.xer"));
            Assert.Equal(original.Select(Logic), copy.Select(Logic));
            Assert.Equal(copy.Select(XerScheduleTests.Describe), XerScheduleTests.Parse(Path.Combine(outputDir, "rev3.xer")).Select(XerScheduleTests.Describe));
        }
    }
}
