using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Primavera;
using Primavera.Scheduling;
using Primavera.Scheduling.Calendars;
using Xunit;
using static Da.Tests.CalendarTests;

namespace Da.Tests
{
    public class GanttRowsTests
    {
        [Fact]
        public void RowLinksTakeTheirStylesFromTheScheduledNetwork()
        {
            // Data date Monday 08:00, 5-day calendar. Into R (4, 1 day): A (0, 1 day) FS; the finish
            // milestone F (1), held to Monday 12:00 by C's finish (FF), SS with a 4h lag; C (2, 4h)
            // FS, not driving; D (3) FS by a deleted relationship. Out of R: S (5, 1 day) FS and
            // T (6, 2 days, the project finish) FS.
            var n = 7;
            var types = new ActivityType[n];
            types[1] = ActivityType.FinishMilestone;
            var noDate = Enumerable.Repeat(int.MaxValue, n).ToArray();
            var FS = RelationshipType.FinishToStart;
            var schedule = ScheduleInputs.create(M(0, 8), Enumerable.Repeat(true, n).ToArray(), new int[n], types,
                Enumerable.Repeat(ActivityConstraint.NoConstraint, n).ToArray(), new int[n], new[] { 480, 0, 240, 480, 480, 480, 960 },
                noDate, noDate, new Dictionary<int, (int, int)>(), new Dictionary<int, ExternalEarlyStartDate>(), false,
                new[] { 2, 0, 1, 2, 3, 4, 4 }, new[] { 1, 4, 4, 4, 4, 5, 6 }, new[] { RelationshipType.FinishToFinish, FS, RelationshipType.StartToStart, FS, FS, FS, FS },
                new[] { true, true, true, true, false, true, true }, new[] { 0, 0, 240, 0, 0, 0, 0 },
                new[] { new ProcessedCalendar(FiveDay(), BaseDate) }, new Types.UnifiedCalendarVersion[1],
                new int[n], new int[n], new[] { 0 }, new[] { true });
            var fwd = new ForwardPassOutput(n, 7);
            var bwd = new BackwardPassOutput(n);
            Engine.schedule(new Engine.Settings(Engine.BackwardPassTarget.ProjectFinish), schedule, new ScheduleCalculationBuffers(n, 7), fwd, bwd);
            // F's SS leaves its finish, the milestone's one date: that finish is on the driving path;
            // its start, later than its own bound (the data date), is not.
            Assert.True(bwd.actFinishIsWeaklyCritical.rawArrayUnsafe[1]);
            Assert.False(bwd.actStartIsWeaklyCritical.rawArrayUnsafe[1]);

            var rows = Gantt.buildActivityRows(schedule, fwd, bwd);

            static (int, RelationshipType, LinkStyle, bool) Line(LinkData l) => (l.relatedId, l.relType, l.style, l.exists);
            // A and R are weakly critical; F's link is read from its finish, as a finish milestone's
            // SS is an FS; C's date is active but not driving; D's relationship is deleted.
            Assert.Equal(new[]
            {
                (0, FS, LinkStyle.DrivenAndWeaklyCriticalRelations, true),
                (1, RelationshipType.StartToStart, LinkStyle.DrivenAndWeaklyCriticalRelations, true),
                (2, FS, LinkStyle.DrivingDateOnly, true),
                (3, FS, LinkStyle.None, false),
            }, rows[4].incomingLinks.Select(Line));
            Assert.Equal(new[] { (5, FS, LinkStyle.DrivenRelations, true), (6, FS, LinkStyle.DrivenAndWeaklyCriticalRelations, true) },
                rows[4].outgoingLinks.Select(Line));
            // The milestone's own row reads its outgoing SS from its finish too.
            Assert.Equal(LinkStyle.DrivenAndWeaklyCriticalRelations, Assert.Single(rows[1].outgoingLinks).style);
            // Only a link with lag left has a driving segment; both drive R's start Tuesday 08:00.
            Assert.True(double.IsNaN(rows[4].incomingLinks[0].drivingSegmentStart));
            Assert.Equal(M(1, 8), rows[4].incomingLinks[1].drivingSegmentStart);
            Assert.Equal(new[] { M(1, 8), M(1, 8), M(0, 13) }, rows[4].incomingLinks.Take(3).Select(l => l.drivingDate));
        }
    }
}
