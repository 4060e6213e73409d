using System;
using System.Collections;
using System.Text;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Pri = Primavera;

namespace Da
{
    public static partial class Types
    {
        /// <summary>The project of one snapshot as the analysis set lists it.</summary>
        public sealed record ProjectInfoSDA(string SortedProjectCode, string ProjectShortName);

        /// <summary>
        /// One calendar's content at some point of the analysis set. Versions with the same content
        /// are one version; processedCalendarId indexes UnifiedCalendars.processedCalendars.
        /// </summary>
        public sealed class UnifiedCalendarVersion
        {
            public int calendarId { get; }
            public int processedCalendarId { get; }
            public string name { get; }
            public Pri.TimeConversionFactors conversionFactors { get; }
            public Pri.Calendar calendar { get; }

            public UnifiedCalendarVersion(int calendarId, int processedCalendarId, string name, Pri.TimeConversionFactors conversionFactors, Pri.Calendar calendar)
            {
                this.calendarId = calendarId;
                this.processedCalendarId = processedCalendarId;
                this.name = name;
                this.conversionFactors = conversionFactors;
                this.calendar = calendar;
            }
        }

        /// <summary>The activities of all snapshots, by unified id (task_code).</summary>
        public sealed record UnifiedActivities(int count, TypedIndexArray<string> codes);

        /// <summary>
        /// The relationships of all snapshots. Ids are ordered by successor then predecessor, so
        /// each activity's predecessors are contiguous; successorIndexByPredecessor gives a
        /// relationship's slot in the order by predecessor then successor.
        /// </summary>
        public sealed record UnifiedRelationships(TypedIndexArray<UnifiedRel> rels, TypedIndexArray<int> successorIndexByPredecessor);

        /// <summary>A relationship between two unified activity ids.</summary>
        public sealed record UnifiedRel(int predecessor, int successor, Pri.RelationshipType type);

        /// <summary>The WBS nodes of all snapshots; the project node of every snapshot is rootId.</summary>
        public sealed record UnifiedWbsNodes(int rootId, TypedIndexArray<string> codes);

        public sealed record UnifiedCalendars<TCal>(TypedIndexArray<TCal> processedCalendars, TypedIndexArray<UnifiedCalendarVersion> calendarVersions);

        /// <summary>
        /// The id spaces that every snapshot of an analysis set shares. Activity and WBS names are
        /// ints in the snapshots: indexes into names.
        /// </summary>
        public sealed record UnifiedSchedule<TCal>(
            UnifiedActivities activities, UnifiedRelationships relationships, UnifiedWbsNodes wbsNodes,
            UnifiedCalendars<TCal> calendars, TypedIndexArray<string> names);

        /// <summary>A relationship to an activity of another project, with the date it drives.</summary>
        public sealed record ExternalRelationshipWithDrivingDate(int externalActivityId, Pri.RelationshipType type, int lag, int drivingDate);

        public sealed record AlignedActivity<TAct, TStart, TFinish, TRemaining>(TAct activity, TStart actualStart, TFinish actualFinish, TRemaining remainingDuration);

        public sealed record ApplicationContext(string db);

        public sealed record FileEncoding(string name, Encoding encoding);

        /// <summary>The encodings a .xer file can be read with; the first is the default.</summary>
        public static readonly FileEncoding[] encodings =
        {
            new FileEncoding("Western European (Windows-1252)", CodePagesEncodingProvider.Instance.GetEncoding(1252)),
            new FileEncoding("Unicode (UTF-8)", Encoding.UTF8),
        };

        /// <summary>The outcome of an operation the user can cancel: Cancelled (tag 0) or Completed (tag 1).</summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public sealed class Cancellable<T> : IStructuralEquatable
        {
            public int Tag { get; }
            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public T Item { get; }

            Cancellable(int tag, T item)
            {
                Tag = tag;
                Item = item;
            }

            public static Cancellable<T> Cancelled { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get; } = new Cancellable<T>(0, default);
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static Cancellable<T> NewCompleted(T item) => new Cancellable<T>(1, item);

            public bool Equals(object other, IEqualityComparer comp) =>
                other is Cancellable<T> that && Tag == that.Tag && comp.Equals(Item, that.Item);

            public int GetHashCode(IEqualityComparer comp) => Tag == 0 ? 0 : comp.GetHashCode(Item) + 1;
        }

        public sealed partial class ScheduleSnapshot
        {
            object[] fields() => new object[]
            {
                projectId, xerProject, snapshotId, dataDate, xerProjectFinish, wbsNodeExists, wbsNodeName, calendarVersion,
                activityExists, activityCalendarId, activityType, activityConstraint, activityCalculationConstraint,
                activityOriginalDuration, activityRemainingDuration, activityActualStart, activityActualFinish, activityWbsNode,
                activityName, activitySuspendResume, activityExternalEarlyStarts, activityExplicitExternalEarlyStarts,
                alapActivities, relationshipExists, relationshipLag, relationshipRemLag, externalActivityPredecessors,
                externalActivitySuccessors, externalProjects, ignoreExternalRelationships, useExpectedFinishes,
                startToStartLagMode, progressedSchedulingMode, migratedResourceDependentActivities, alignedActivities,
                activityXerIds, activityXerFinishes,
            };

            public bool Equals(ScheduleSnapshot other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

            public bool Equals(object other, IEqualityComparer comp) =>
                other is ScheduleSnapshot that && ((IStructuralEquatable)fields()).Equals(that.fields(), comp);

            public int GetHashCode(IEqualityComparer comp) => ((IStructuralEquatable)fields()).GetHashCode(comp);
        }
    }
}
