/*
 * Parses the project list of an XER file and runs the round-trip check on each normal project,
 * throwing if that parse fails.
 */
using System;
using System.Text;
using Microsoft.FSharp.Core;
using Primavera;

namespace Da {
    public static partial class BasicTests {
        public static void testThatXerProjectsRoundTrip(string xerFile) {
            // No encoding is supplied here; ValueNone is passed in its place.
            FSharpResult<XerFileProjects, XerParser.ParseProjectInfosError> parsed =
                XerParser.ParseProjectInfos(FSharpValueOption<Encoding>.ValueNone, xerFile);
            if (parsed.IsError) {
                throw new Exception($"couldn't parse project infos: {parsed.ErrorValue}");
            }
            foreach (ProjectInfo project in parsed.ResultValue.normalProjects) {
                testThatProjectInfoRoundTrips(project);
            }
        }
    }
}
