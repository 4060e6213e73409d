/*
 * Checks two behaviours of the Gantt filter, group and sort options: which settings count as a
 * custom grouping or sort, and that equality and hash code ignore the order in which active
 * filters are given.
 */
using Da.Shared;
using UtilFs.Collections;
using Xunit;
using static Da.Gantt;

namespace Da.Tests
{
    public class GanttTests
    {
        /// <summary>
        /// Every option set sorts by activity ID. The fourth argument is true exactly when at least
        /// one filter is passed, and the filters go into a set, so the order they are listed in is
        /// not kept.
        /// </summary>
        static FilterGroupSortOptions Options(bool ascending, bool groupByWbs, params BuiltInActivityFilter[] filters) =>
            new FilterGroupSortOptions(ActivitySortField.Activity_ID, ascending, groupByWbs, filters.Length > 0, false, new ReadOnlyHashSet<BuiltInActivityFilter>(filters));

        [Fact]
        public void OnlyGroupedAscendingByActivityIdCountsAsUncustomised()
        {
            Assert.False(Options(true, true).HasCustomGroupOrSort);
            // An active filter does not count as customisation. Only the sort direction and the
            // WBS grouping do, as the next two lines show.
            Assert.False(Options(true, true, BuiltInActivityFilter.Critical).HasCustomGroupOrSort);
            Assert.True(Options(false, true).HasCustomGroupOrSort);
            Assert.True(Options(true, false).HasCustomGroupOrSort);
        }

        [Fact]
        public void OptionsAreEqualWhenTheSameFiltersAreActiveInAnyOrder()
        {
            var a = Options(true, true, BuiltInActivityFilter.Critical, BuiltInActivityFilter.InProgress);
            var b = Options(true, true, BuiltInActivityFilter.InProgress, BuiltInActivityFilter.Critical);
            Assert.Equal(a, b);
            // Equal options must also hash equally, or they would be treated as different keys in
            // a hash table.
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.NotEqual(a, Options(true, true, BuiltInActivityFilter.Critical, BuiltInActivityFilter.Complete));
        }
    }
}
