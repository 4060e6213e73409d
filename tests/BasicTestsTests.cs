/*
 * Tests that call BasicTests.testThatXerProjectsRoundTrip on .xer files written to a temporary
 * folder by XerTestFiles. A file with two well-formed project rows must pass. A file whose project
 * row holds an unparsable last_recalc_date must throw, and the message has to name both the failed
 * step and the offending table and field.
 */
using System;
using Xunit;

namespace Da.Tests
{
    public class BasicTestsTests
    {
        [Fact]
        public void XerProjectsRoundTrip()
        {
            using var files = new XerTestFiles();
            var path = files.Write("two.xer",
                "ERMHDR\t19.12\t2026-01-05\tProject\tadmin\tadmin\tdbxDatabaseNoName\tProject Management\tUSD",
                "%T\tPROJECT",
                "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id\torig_proj_id",
                "%R\t101\tALPHA\t2026-02-02 08:00\t2026-01-05 08:00\t7\t",
                "%R\t102\tBETA\t2026-03-02 17:00\t2026-01-12 08:00\t8\t",
                "%E");

            BasicTests.testThatXerProjectsRoundTrip(path);
        }

        [Fact]
        public void ParseFailureThrowsWithTheError()
        {
            using var files = new XerTestFiles();
            var path = files.Write("broken.xer",
                "ERMHDR\t19.12",
                "%T\tPROJECT",
                "%F\tproj_id\tproj_short_name\tlast_recalc_date\tplan_start_date\tclndr_id",
                "%R\t101\tALPHA\tnot a date\t2026-01-05 08:00\t7",
                "%E");

            // xUnit's Assert.Throws<Exception> passes only for exactly System.Exception, so a more
            // specific exception type thrown by the round trip fails this test.
            var e = Assert.Throws<Exception>(() => BasicTests.testThatXerProjectsRoundTrip(path));
            Assert.Contains("couldn't parse project infos", e.Message);
            Assert.Contains("PROJECT.last_recalc_date is not a date", e.Message);
        }
    }
}
