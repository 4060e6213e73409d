/*
 * Tests how revision sort keys are edited and applied. updateRevisionKey and
 * updateRevisionKeyDirection each return new sort keys for one kind. sortRevisions then orders
 * that kind's revisions by its keys in turn, so later keys only break ties. The helpers build a
 * uniform starting key set and minimal revisions that carry only the values a sort reads.
 */
using System.Linq;
using Da.Shared;
using Da.Views;
using Xunit;
using static Da.Views.AnnotatedSyntheticEvent;

namespace Da.Tests
{
    public class TimelineTests
    {
        static readonly RevisionKeyDirection Asc = RevisionKeyDirection.Ascending;
        static readonly RevisionKeyDirection Desc = RevisionKeyDirection.Descending;

        /// <summary>
        /// Gives all 18 kinds the same three keys, Code ascending, Change descending and
        /// FloatBefore ascending, so an edit to one kind stands out against the rest.
        /// </summary>
        static RevisionSortKeys ThreeKeysPerKind() =>
            new RevisionSortKeys(Enumerable.Range(0, 18)
                .Select(_ => new[] { (RevisionKey.Code, Asc), (RevisionKey.Change, Desc), (RevisionKey.FloatBefore, Asc) })
                .ToArray());

        /// <summary>
        /// The float annotation gets 0 and afterFloat, and only afterFloat varies between
        /// revisions.
        /// </summary>
        static ScheduleRevisionProps Lag(string code, int before, int after, int afterFloat) =>
            new ScheduleRevisionProps(new AnnotatedLagChanged(new ChangeAnnotation<LagChange>(new LagChange(before, after), 0, afterFloat)), null, code);

        static string Codes(ScheduleRevisionProps[] revisions) => string.Join(" ", revisions.Select(r => r.Code));

        [Fact]
        public void SettingFirstAndSecondKeysAndFlippingADirectionReordersTheLagRevisions()
        {
            var lag = SyntheticEventKind.LagChangedKind;
            var original = ThreeKeysPerKind();

            // A new key enters at slot 1 with its default direction and the last key drops out.
            var keys = TimelineModule.updateRevisionKey(lag, 1, RevisionKey.FloatAfter, original);
            Assert.Equal(new[] { (RevisionKey.FloatAfter, Asc), (RevisionKey.Code, Asc), (RevisionKey.Change, Desc) }, keys.keysByKind[14]);

            // The absolute change stands in for the signed change: it moves to slot 2 and keeps Descending.
            keys = TimelineModule.updateRevisionKey(lag, 2, RevisionKey.AbsoluteChange, keys);
            Assert.Equal(new[] { (RevisionKey.FloatAfter, Asc), (RevisionKey.AbsoluteChange, Desc), (RevisionKey.Code, Asc) }, keys.keysByKind[14]);

            var revisions = new[] { Lag("R2", 0, 10, 5), Lag("R1", 10, 0, 5), Lag("R3", 0, 3, 5), Lag("R4", 0, 20, 0) };
            // FloatAfter ascending puts R4 (float 0) ahead of the float-5 group. In that group,
            // absolute changes of 10, 10 and 3 sort descending and tie R2 with R1. Code ascending
            // then puts R1 before R2.
            Assert.Equal("R4 R1 R2 R3", Codes(TimelineModule.sortRevisions(lag, keys, revisions)));

            keys = TimelineModule.updateRevisionKeyDirection(lag, 1, Desc, keys);
            Assert.Equal(new[] { (RevisionKey.FloatAfter, Desc), (RevisionKey.AbsoluteChange, Desc), (RevisionKey.Code, Asc) }, keys.keysByKind[14]);
            // With FloatAfter descending, the float-5 group keeps its inner order and moves ahead
            // of R4.
            Assert.Equal("R1 R2 R3 R4", Codes(TimelineModule.sortRevisions(lag, keys, revisions)));

            // Other kinds and the sort keys handed in stay as they were.
            Assert.Equal(original.keysByKind[8], keys.keysByKind[8]);
            // The update calls build new sort keys rather than editing their input, so the
            // original still has Code first.
            Assert.Equal((RevisionKey.Code, Asc), original.keysByKind[14][0]);
        }

        [Fact]
        public void StructureChangesSortByTheirCountsThenByTheNextKey()
        {
            var kind = SyntheticEventKind.StructureChangedKind;
            var keys = TimelineModule.updateRevisionKey(kind, 1, RevisionKey.NumRemovedActivities, ThreeKeysPerKind());
            keys = TimelineModule.updateRevisionKey(kind, 2, RevisionKey.NumAddedRelationships, keys);
            Assert.Equal(new[] { (RevisionKey.NumRemovedActivities, Desc), (RevisionKey.NumAddedRelationships, Desc), (RevisionKey.Code, Asc) }, keys.keysByKind[0]);

            // The other two counts stay fixed at 9, so only removed activities and added
            // relationships differ between revisions.
            ScheduleRevisionProps Structure(string code, int removedActs, int addedRels) =>
                new ScheduleRevisionProps(new AnnotatedStructureChanged(new FloatAnnotation(0, 0)),
                    new RevisionTargetProps.StructureChange(new StructureChangeCounts(9, removedActs, addedRels, 9)), code);
            var revisions = new[] { Structure("S1", 1, 0), Structure("S2", 2, 1), Structure("S3", 1, 4), Structure("S4", 1, 4) };

            // S2 leads with 2 removed activities. S1, S3 and S4 tie at 1, and their added
            // relationships (0, 4, 4) put S1 last. Code settles the S3 and S4 tie.
            Assert.Equal("S2 S3 S4 S1", Codes(TimelineModule.sortRevisions(kind, keys, revisions)));
        }

        [Fact]
        public void SignedChangeOrdersShrinkingDurationsFirstAndAbsoluteChangeBySize()
        {
            var kind = SyntheticEventKind.ForecastDurationChangedKind;
            ScheduleRevisionProps Duration(string code, int before, int after) =>
                new ScheduleRevisionProps(new AnnotatedForecastDurationChanged(new ChangeAnnotation<DurationChange>(new DurationChange(before, after), 0, 0)), null, code);
            var revisions = new[] { Duration("D1", 1, 4), Duration("D2", 5, 3), Duration("D3", 2, 2) };

            var keys = TimelineModule.updateRevisionKey(kind, 1, RevisionKey.Change, ThreeKeysPerKind());
            keys = TimelineModule.updateRevisionKeyDirection(kind, 1, Asc, keys);
            // The signed changes of D1, D2 and D3 are +3, -2 and 0, so ascending order is D2, D3,
            // D1.
            Assert.Equal("D2 D3 D1", Codes(TimelineModule.sortRevisions(kind, keys, revisions)));

            keys = TimelineModule.updateRevisionKey(kind, 1, RevisionKey.AbsoluteChange, keys);
            // AbsoluteChange takes over slot 1 with its Ascending direction, so the sizes 0, 2 and
            // 3 give D3, D2, D1.
            Assert.Equal("D3 D2 D1", Codes(TimelineModule.sortRevisions(kind, keys, revisions)));
        }
    }
}
