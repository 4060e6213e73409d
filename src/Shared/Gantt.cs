/*
 * Defines tag-based case values for the Gantt. It holds a sort field compared only by its tag, the
 * four relationship-line styles, and the built-in activity filter cases, each a shared instance
 * with its own tag.
 */
using System.Collections;

namespace Da.Shared
{
    /// <summary>
    /// A field the Gantt's activities can be sorted by.
    /// </summary>
    public sealed class ActivitySortField : IStructuralEquatable
    {
        /// <summary>
        /// The only sort field defined here; its tag 0 is all that equality and hashing look at.
        /// </summary>
        public static ActivitySortField Activity_ID { get; } = new ActivitySortField(0);

        public int Tag { get; }

        private ActivitySortField(int tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Equal to any ActivitySortField with the same tag; the comparer is never consulted, so
        /// the result is the same for every comparer.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ActivitySortField other && other.Tag == Tag;
        }

        /// <summary>
        /// The tag itself is the hash, so values that Equals treats as equal always hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            return Tag;
        }
    }

    /// <summary>
    /// How a relationship line is drawn: not active on its driving date, active but not driving,
    /// driving, or driving between weakly critical ends.
    /// </summary>
    public enum LinkStyle
    {
        /// <summary>
        /// None is 0, so a default-initialised LinkStyle is None.
        /// </summary>
        None,
        DrivingDateOnly,
        DrivenRelations,
        DrivenAndWeaklyCriticalRelations
    }
}

namespace Da
{
    public static partial class Gantt
    {
        public sealed partial class BuiltInActivityFilter
        {
            /// <summary>
            /// The case number of the filter, set once by the constructor.
            /// </summary>
            internal readonly int _tag;

            /// <summary>
            /// Each filter case is one static instance created when the type loads, with its own
            /// tag from 1 to 8.
            /// </summary>
            internal static readonly BuiltInActivityFilter _unique_DrivingPathFromPeriod = new BuiltInActivityFilter(1);
            internal static readonly BuiltInActivityFilter _unique_DrivingPathFromAllPeriods = new BuiltInActivityFilter(2);
            internal static readonly BuiltInActivityFilter _unique_Critical = new BuiltInActivityFilter(3);
            internal static readonly BuiltInActivityFilter _unique_NearCritical = new BuiltInActivityFilter(4);
            internal static readonly BuiltInActivityFilter _unique_NonCritical = new BuiltInActivityFilter(5);
            internal static readonly BuiltInActivityFilter _unique_Unstarted = new BuiltInActivityFilter(6);
            internal static readonly BuiltInActivityFilter _unique_InProgress = new BuiltInActivityFilter(7);
            internal static readonly BuiltInActivityFilter _unique_Complete = new BuiltInActivityFilter(8);

            /// <summary>
            /// Private, so callers use the static instances above.
            /// </summary>
            private BuiltInActivityFilter(int tag)
            {
                _tag = tag;
            }
        }
    }
}
