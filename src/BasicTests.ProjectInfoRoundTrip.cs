/*
 * Checks that a project survives a .xer round trip: it writes one ProjectInfo to a temporary file,
 * parses that file back and compares selected fields pairwise. It throws an exception naming the
 * first field that differs. The temporary file is deleted whether the check passes or throws.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.FSharp.Core;
using Primavera;

namespace Da {
    public static partial class BasicTests {
        /// <summary>
        /// Writes the project back out as a .xer file, parses it again and throws where any value
        /// read back differs from the one written.
        /// </summary>
        public static void testThatProjectInfoRoundTrips(ProjectInfo project) {
            // GetTempFileName creates an empty file, which the writer then overwrites.
            var path = Path.GetTempFileName();
            try {
                XerOutput.writeProjectInfos(path, Encoding.Default, new[] { project });
                // No encoding is passed here, unlike the write above, which uses Encoding.Default.
                var parsed = XerParser.ParseProjectInfos(FSharpValueOption<Encoding>.ValueNone, path);
                if (parsed.IsError) {
                    throw new Exception($"project {project.ShortName} doesn't parse after writing: {parsed.ErrorValue}");
                }
                var projects = parsed.ResultValue.normalProjects;
                // Only normalProjects are counted, and exactly one is expected because one project
                // was written.
                if (projects.Length != 1) {
                    throw new Exception($"project {project.ShortName} reads back as {projects.Length} projects");
                }
                var back = projects[0];
                var pairs = new (string, object, object)[] {
                    ("id", project.Id, back.Id),
                    ("short name", project.ShortName, back.ShortName),
                    ("data date", project.DataDate, back.DataDate),
                    ("planned start", project.PlanStart, back.PlanStart),
                    ("default calendar", project.DefaultCalendarId, back.DefaultCalendarId),
                    ("start-to-start lag mode", project.StartToStartLagMode, back.StartToStartLagMode),
                    ("progressed scheduling mode", project.ProgressedSchedulingMode, back.ProgressedSchedulingMode),
                    ("ignore external relationships", project.IgnoreExternalRelationships, back.IgnoreExternalRelationships),
                };
                foreach (var (name, before, after) in pairs) {
                    // The static Equals compares boxed values with their own Equals, so value
                    // types match by value, and null against null counts as equal.
                    if (!Equals(before, after)) {
                        throw new Exception($"project {project.ShortName}: {name} was {before}, reads back as {after}");
                    }
                }
            } finally {
                // Runs after success and after each throw above.
                File.Delete(path);
            }
        }
    }
}
