using System;
using Microsoft.FSharp.Core;
using Primavera;
using Primavera.Scheduling;
using UtilFs.Collections;
using Xunit;
using static Da.Tests.CalendarTests;

namespace Da.Tests
{
    /// <summary>
    /// Small networks on the 5-day calendar of CalendarTests (08-12, 13-17), dates in minutes
    /// from Monday 2026-01-05 00:00; durations and lags in working minutes (480 = one day).
    /// </summary>
    public class EngineTests
    {
        static FSharpValueOption<DateTime> At(int minutes) => FSharpValueOption<DateTime>.NewValueSome(BaseDate.AddMinutes(minutes));

        static readonly FSharpValueOption<DateTime> None = FSharpValueOption<DateTime>.ValueNone;

        static Activity Act(int id, int duration, ActivityConstraint constraint = null, int actualStart = -1, int actualFinish = -1, int calendar = 1) =>
            new Activity(id, "A" + id, "Activity " + id, ActivityType.TaskDependent, calendar, 1, duration, duration,
                actualStart < 0 ? None : At(actualStart), actualFinish < 0 ? None : At(actualFinish),
                constraint ?? ActivityConstraint.NoConstraint, None, None, None);

        /// <summary>Calendar 2: every minute works.</summary>
        static readonly Calendar AllDay = new Calendar(2, "24h", System.Array.ConvertAll(new int[7], _ => new[] { new WorkShift(0, 1440) }),
            new System.Collections.Generic.Dictionary<DateTime, WorkShift[]>(), new TimeConversionFactors(24, 168, 720, 8760));

        static Relationship Rel(int id, int pred, int succ, RelationshipType type, int lag = 0) => new Relationship(id, pred, succ, type, lag);

        static ScheduleInputs<Calendar> Inputs(int dataDate, Activity[] activities, params Relationship[] relationships) =>
            ScheduleInputs.ofSchedule(new Schedule(new ProjectInfo(1, "P", BaseDate.AddMinutes(dataDate), BaseDate, 1),
                new TypedIndexArray<Activity>(activities), new TypedIndexArray<Relationship>(relationships),
                new TypedIndexArray<Calendar>(new[] { FiveDay(), AllDay }), new TypedIndexArray<WbsNode>(new[] { new WbsNode(1, -1, "W", "W") })), BaseDate);

        static (ForwardPassOutput fwd, BackwardPassOutput bwd) Schedule<T>(ScheduleInputs<T> inputs, Engine.BackwardPassTarget target = null)
        {
            var n = inputs.activities.rawArrayUnsafe.Length;
            var m = inputs.lags.rawArrayUnsafe.Length;
            var fwd = new ForwardPassOutput(n, m);
            var bwd = new BackwardPassOutput(n);
            Engine.schedule(new Engine.Settings(target ?? Engine.BackwardPassTarget.ProjectFinish), inputs, new ScheduleCalculationBuffers(n, m), fwd, bwd);
            return (fwd, bwd);
        }

        [Fact]
        public void ChainAcrossAWeekend()
        {
            // Data date Thursday 08:00. 0 (2 days) -FS-> 1 (1 day) -FS 4h-> 2 (1 day); 3 (1 day) is
            // open; 4 (3 days) -SS-> 3 leaves its finish open.
            var inputs = Inputs(M(3, 8), new[] { Act(0, 960), Act(1, 480), Act(2, 480), Act(3, 480), Act(4, 1440) },
                Rel(10, 0, 1, RelationshipType.FinishToStart), Rel(11, 1, 2, RelationshipType.FinishToStart, 240), Rel(12, 4, 3, RelationshipType.StartToStart));
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(new[] { M(3, 8), M(7, 8), M(8, 13), M(3, 8), M(3, 8) }, fwd.actRemEarlyStarts.rawArrayUnsafe);
            Assert.Equal(new[] { M(4, 17), M(7, 17), M(9, 12), M(3, 17), M(7, 17) }, fwd.actRemEarlyFinishes.rawArrayUnsafe);
            Assert.Equal(M(9, 12), fwd.projectFinish);
            // The open end 3 may slip to Wednesday 12:00: Friday, Monday, Tuesday and half a day;
            // so may the open finish of 4 (Tuesday and half a day), though 3 alone would let it
            // run to Friday.
            Assert.Equal(new[] { 0, 0, 0, 1680, 720 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
            Assert.Equal(M(9, 12), bwd.actRemLateFinishes.rawArrayUnsafe[3]);
            Assert.Equal(new[] { true, true, true, false, false }, bwd.actFinishIsWeaklyCritical.rawArrayUnsafe);
            Assert.Equal(new[] { true, true, true, false, false }, bwd.actStartIsWeaklyCritical.rawArrayUnsafe);
            // The relationship ids follow the successors: 0->1 is 0, 1->2 is 1.
            Assert.Equal(M(8, 13), fwd.relDrivingDates.rawArrayUnsafe[1]);
            Assert.True(fwd.relIsDriving.rawArrayUnsafe[1]);

            // Against activity 1's finish, only 0 and 1 lead there.
            var (_, toActivity) = Schedule(inputs, Engine.BackwardPassTarget.NewActivity(1));
            Assert.Equal(new[] { 0, 0, int.MaxValue, int.MaxValue, int.MaxValue }, toActivity.actFinishTotalFloats.rawArrayUnsafe);
            Assert.Equal(new[] { true, true, false, false, false }, toActivity.actFinishIsWeaklyCritical.rawArrayUnsafe);
        }

        [Fact]
        public void EachRelationshipTypeWithALag()
        {
            // 0 (1 day from Monday 08:00) drives 1 by FS 2h, 2 by SS 2h, 3 by FF 4h and 4 by SF 2 days.
            var inputs = Inputs(M(0, 8), new[] { Act(0, 480), Act(1, 480), Act(2, 480), Act(3, 480), Act(4, 480) },
                Rel(1, 0, 1, RelationshipType.FinishToStart, 120), Rel(2, 0, 2, RelationshipType.StartToStart, 120),
                Rel(3, 0, 3, RelationshipType.FinishToFinish, 240), Rel(4, 0, 4, RelationshipType.StartToFinish, 960));
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(new[] { M(0, 8), M(1, 10), M(0, 10), M(0, 13), M(1, 8) }, fwd.actRemEarlyStarts.rawArrayUnsafe);
            Assert.Equal(new[] { M(0, 17), M(2, 10), M(1, 10), M(1, 12), M(1, 17) }, fwd.actRemEarlyFinishes.rawArrayUnsafe);
            // A finish-side driving date is where the finish may fall, a start-side one where the start may.
            Assert.Equal(new[] { M(1, 10), M(0, 10), M(1, 12), M(1, 17) }, fwd.relDrivingDates.rawArrayUnsafe);
            Assert.All(fwd.relIsDriving.rawArrayUnsafe, Assert.True);
            // Floats to the project finish, Wednesday 10:00.
            Assert.Equal(new[] { 0, 0, 480, 360, 120 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
            Assert.Equal(new[] { true, true, false, false, false }, bwd.actFinishIsWeaklyCritical.rawArrayUnsafe);
            // The successor list of 0 carries the types in bits 25-26, as the Gantt decodes them.
            var types = System.Array.ConvertAll(Helpers.getActivitySuccessorRelationships(inputs, inputs.activities.rawArrayUnsafe[0]).ToArray(),
                r => (RelationshipType)(r.exists_ignored_hasLag_unused_isFinal_relType_id >> 25 & 3));
            Assert.Equal(new[] { RelationshipType.FinishToStart, RelationshipType.StartToStart, RelationshipType.FinishToFinish, RelationshipType.StartToFinish }, types);
        }

        [Fact]
        public void ConstraintsDelayAndGiveNegativeFloat()
        {
            // 0 (1 day, finish on or before Monday 12:00) -FS-> 1 (1 day, start on or after Wednesday 08:00).
            var inputs = Inputs(M(0, 8), new[]
            {
                Act(0, 480, ActivityConstraint.NewFinishOnOrBefore(BaseDate.AddMinutes(M(0, 12)))),
                Act(1, 480, ActivityConstraint.NewStartOnOrAfter(BaseDate.AddMinutes(M(2, 8)))),
            }, Rel(1, 0, 1, RelationshipType.FinishToStart));
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(new[] { M(0, 8), M(2, 8) }, fwd.actRemEarlyStarts.rawArrayUnsafe);
            Assert.Equal(M(2, 17), fwd.projectFinish);
            Assert.Equal(new[] { -240, 0 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
            Assert.False(fwd.relIsDriving.rawArrayUnsafe[0]);
            // 1 starts at its constraint, so the path ends there and 0 is not on it.
            Assert.Equal(new[] { false, true }, bwd.actStartIsWeaklyCritical.rawArrayUnsafe);
            Assert.Equal(new[] { false, true }, bwd.actFinishIsWeaklyCritical.rawArrayUnsafe);
            Assert.Equal(M(0, 8), fwd.actLogicalEarlyStarts.rawArrayUnsafe[0]);
            // 0 finishes Monday 17:00, so by logic 1 could start Tuesday 08:00.
            Assert.Equal(M(1, 8), fwd.actLogicalEarlyStarts.rawArrayUnsafe[1]);
        }

        [Fact]
        public void LagsCountOnTheSuccessorsCalendar()
        {
            // 0 (8h on the 24-hour calendar) finishes Monday 16:00; its FS lag of 480 counts on
            // the 5-day calendar of 1, so 1 starts Tuesday 16:00, not Tuesday 08:00.
            var inputs = Inputs(M(0, 8), new[] { Act(0, 480, calendar: 2), Act(1, 480) }, Rel(1, 0, 1, RelationshipType.FinishToStart, 480));
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(new[] { M(0, 16), M(2, 16) }, fwd.actRemEarlyFinishes.rawArrayUnsafe);
            Assert.Equal(M(1, 16), fwd.actRemEarlyStarts.rawArrayUnsafe[1]);
            Assert.Equal(new[] { 0, 0 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
            Assert.Equal(new[] { true, true }, bwd.actFinishIsWeaklyCritical.rawArrayUnsafe);
        }

        static ScheduleInputs<Calendar> InProgressNetwork() =>
            // Data date Tuesday 08:00. 0 started Monday 08:00 with 1 day left -FS-> 1, started out of
            // sequence Monday 13:00 with 4h left. 2 finished Monday 12:00 -FS 1 day-> 3.
            Inputs(M(1, 8), new[] { Act(0, 480, actualStart: M(0, 8)), Act(1, 240, actualStart: M(0, 13)), Act(2, 0, actualStart: M(0, 8), actualFinish: M(0, 12)), Act(3, 480) },
                Rel(1, 0, 1, RelationshipType.FinishToStart), Rel(2, 2, 3, RelationshipType.FinishToStart, 480));

        [Fact]
        public void InProgressUnderRetainedLogic()
        {
            var inputs = InProgressNetwork();
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(new[] { ActivityStatus.InProgress, ActivityStatus.InProgress, ActivityStatus.Completed, ActivityStatus.NotStarted }, fwd.actStatuses.rawArrayUnsafe);
            // 1's remaining work waits for 0; 3 waits out the lag left after Monday afternoon.
            Assert.Equal(new[] { M(1, 8), M(2, 8), M(0, 8), M(1, 13) }, fwd.actRemEarlyStarts.rawArrayUnsafe);
            Assert.Equal(new[] { M(1, 17), M(2, 12), M(0, 12), M(2, 12) }, fwd.actRemEarlyFinishes.rawArrayUnsafe);
            Assert.Equal(new[] { 0, 240 }, inputs.remLags.rawArrayUnsafe);
            Assert.Equal(new[] { 0, 0, int.MaxValue, 0 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
        }

        [Fact]
        public void InProgressUnderProgressOverride()
        {
            var inputs = InProgressNetwork();
            inputs.useProgressOverride = true;
            var (fwd, bwd) = Schedule(inputs);

            Assert.Equal(M(1, 8), fwd.actRemEarlyStarts.rawArrayUnsafe[1]);
            Assert.Equal(M(1, 12), fwd.actRemEarlyFinishes.rawArrayUnsafe[1]);
            // Logic alone would still start it Wednesday.
            Assert.Equal(M(2, 8), fwd.actLogicalEarlyStarts.rawArrayUnsafe[1]);
            Assert.False(fwd.relDrivingDateIsActive.rawArrayUnsafe[0]);
            // Both are now open ends before the project finish, Wednesday 12:00 (activity 3).
            Assert.Equal(new[] { 240, 480, int.MaxValue, 0 }, bwd.actFinishTotalFloats.rawArrayUnsafe);
        }

        [Fact]
        public void AsLateAsPossibleExternalEarlyStartAndResumeDate()
        {
            // Data date Monday 08:00. 0 (4h, ALAP) and 1 (1 day) precede 2 (1 day) FS; 3 (1 day)
            // has an external early start Wednesday 10:00; 4 started the Friday before with 4h
            // left, suspended that Friday 12:00 and resumes Tuesday 13:00.
            var external = new Activity(3, "A3", "A3", ActivityType.TaskDependent, 1, 1, 480, 480, None, None,
                ActivityConstraint.NoConstraint, None, None, At(M(2, 10)));
            var suspended = new Activity(4, "A4", "A4", ActivityType.TaskDependent, 1, 1, 480, 240, At(M(-3, 8)), None,
                ActivityConstraint.NoConstraint, At(M(-3, 12)), At(M(1, 13)), None);
            var inputs = Inputs(M(0, 8), new[] { Act(0, 240, ActivityConstraint.AsLateAsPossible), Act(1, 480), Act(2, 480), external, suspended },
                Rel(1, 0, 2, RelationshipType.FinishToStart), Rel(2, 1, 2, RelationshipType.FinishToStart));
            var (fwd, _) = Schedule(inputs);

            Assert.Equal(new[] { M(0, 13), M(0, 8), M(1, 8), M(2, 10), M(1, 13) }, fwd.actRemEarlyStarts.rawArrayUnsafe);
            Assert.Equal(new[] { M(0, 17), M(0, 17), M(1, 17), M(3, 10), M(1, 17) }, fwd.actRemEarlyFinishes.rawArrayUnsafe);
            Assert.Equal(M(3, 10), fwd.projectFinish);

            inputs.areExternalRelationshipsActive = false;
            Assert.Equal(M(0, 8), Schedule(inputs).fwd.actRemEarlyStarts.rawArrayUnsafe[3]);
        }

        [Fact]
        public void FinishImpulseShowsTheJumpAndTheHorizons()
        {
            // Data date Monday 16:00. 0 (1h) has not started; 1 (30 min) follows it SS; 2 (1h)
            // follows 1 FS but may not start before Tuesday 10:00.
            var inputs = Inputs(M(0, 16), new[] { Act(0, 60), Act(1, 30), Act(2, 60, ActivityConstraint.NewStartOnOrAfter(BaseDate.AddMinutes(M(1, 10)))) },
                Rel(1, 0, 1, RelationshipType.StartToStart), Rel(2, 1, 2, RelationshipType.FinishToStart));
            var (plain, _) = Schedule(inputs, Engine.BackwardPassTarget.NewActivity(0));
            Assert.Equal(M(0, 17), plain.actRemEarlyFinishes.rawArrayUnsafe[0]);

            var settings = new Engine.Settings(Engine.BackwardPassTarget.NewActivity(0));
            var fwd = new ForwardPassOutput(3, 2);
            var bwd = new BackwardPassOutput(3);
            var data = new Engine.ImpulseData(3);
            Engine.scheduleWithImpulse(Engine.Impulse.Finish, data, settings, inputs, new ScheduleCalculationBuffers(3, 2), fwd, bwd, bwd.actRemLateFinishes);

            // An instant later 0 would finish Tuesday morning: the finish jumps over the night.
            Assert.Equal(M(1, 8), fwd.actRemEarlyFinishes.rawArrayUnsafe[0]);
            Assert.Equal(new[] { 6, 7, 0 }, System.Array.ConvertAll(data.actIsShifting.rawArrayUnsafe, s => s.payload));
            Assert.Equal(new[] { false, true, false }, data.actIsBeingPushed.rawArrayUnsafe);
            Assert.Equal(new[] { true, false, false }, data.actWasEligibleForFinishImpulse.rawArrayUnsafe);
            // 0's start reaches 17:00 in an hour; its finish next jumps at lunch, after 4 more
            // working hours (Tuesday 11:00); 1 catches up with 2's constraint after 150 working
            // minutes (Tuesday 09:30).
            Assert.Equal(60, data.minUntilNextStartJump);
            Assert.Equal(M(1, 11) - M(0, 16), data.minUntilNextFinishJump);
            Assert.Equal(M(1, 9, 30) - M(0, 16), data.minUntilNextPotentialIsShiftingChange);

            // At 17:00 the start-jump impulse keeps 0 at the data date, where a plain schedule
            // has already moved it to Tuesday.
            inputs.dataDate = M(0, 17);
            Engine.scheduleWithImpulse(Engine.Impulse.StartJump, data, settings, inputs, new ScheduleCalculationBuffers(3, 2), fwd, bwd, bwd.actRemLateFinishes);
            Assert.Equal(M(0, 17), fwd.actRemEarlyStarts.rawArrayUnsafe[0]);
            Assert.Equal(M(1, 8), Schedule(inputs).fwd.actRemEarlyStarts.rawArrayUnsafe[0]);

            // Over lunch nothing moves with the data date, so nothing shifts or jumps.
            inputs.dataDate = M(1, 12, 30);
            Engine.scheduleWithImpulse(Engine.Impulse.Finish, data, settings, inputs, new ScheduleCalculationBuffers(3, 2), fwd, bwd, bwd.actRemLateFinishes);
            Assert.Equal(new[] { 0, 0, 0 }, System.Array.ConvertAll(data.actIsShifting.rawArrayUnsafe, s => s.payload));
            Assert.Equal(int.MaxValue, data.minUntilNextStartJump);
        }
    }
}
