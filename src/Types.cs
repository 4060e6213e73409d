/*
 * Holds one immutable snapshot of a project schedule as an F#-style record. It carries identifiers
 * and the data date, then per-WBS-node, per-calendar, per-activity and per-relationship values,
 * each stored column-wise in typed index arrays. Sparse per-activity data sits in int-keyed
 * dictionaries, followed by external-project links and scheduling mode flags. The constructor
 * takes all 37 values in field-index order and stores each reference as given, so arrays, lists
 * and dictionaries are shared with the caller rather than copied. The properties are get-only, but
 * the collections they return stay mutable. ToString renders the record through F# structured
 * formatting.
 */
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UtilFs;
using UtilFs.Collections;
using Pri = Primavera;

namespace Da
{
    public static partial class Types
    {
        [
            Serializable,
            CompilationMapping(SourceConstructFlags.RecordType)
        ]
        public sealed partial class ScheduleSnapshot : IEquatable<ScheduleSnapshot>, IStructuralEquatable
        {
            /// <summary>
            /// The Field index on each property is its position in the record. F# reflection and %A
            /// printing order fields by it, so it must keep matching the constructor parameter
            /// order: projectId is 0 and the first parameter, xerProject is 1 and the second, up to
            /// activityXerFinishes at 36 and last.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 0)]
            public int projectId { get; }

            [CompilationMapping(SourceConstructFlags.Field, 1)]
            public ProjectInfoSDA xerProject { get; }

            [CompilationMapping(SourceConstructFlags.Field, 2)]
            public Guid snapshotId { get; }

            [CompilationMapping(SourceConstructFlags.Field, 3)]
            public int dataDate { get; }

            /// <summary>
            /// A struct option, ValueNone when absent and ValueSome(n) when present, with no heap
            /// allocation in either case. Readers must check for ValueNone before taking the value.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 4)]
            public FSharpValueOption<int> xerProjectFinish { get; }

            /// <summary>
            /// Per-WBS-node values come as separate typed index arrays, one array per attribute.
            /// wbsNodeName holds an int per index, not text.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 5)]
            public TypedIndexArray<bool> wbsNodeExists { get; }

            [CompilationMapping(SourceConstructFlags.Field, 6)]
            public TypedIndexArray<int> wbsNodeName { get; }

            [CompilationMapping(SourceConstructFlags.Field, 7)]
            public TypedIndexArray<UnifiedCalendarVersion> calendarVersion { get; }

            /// <summary>
            /// Per-activity attributes, from activityExists through activityName, are each a
            /// separate typed index array rather than one object per activity. Adding an attribute
            /// means adding a new column here, a constructor parameter and an assignment, all at
            /// the same field index.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 8)]
            public TypedIndexArray<bool> activityExists { get; }

            [CompilationMapping(SourceConstructFlags.Field, 9)]
            public TypedIndexArray<int> activityCalendarId { get; }

            [CompilationMapping(SourceConstructFlags.Field, 10)]
            public TypedIndexArray<Pri.ActivityType> activityType { get; }

            [CompilationMapping(SourceConstructFlags.Field, 11)]
            public TypedIndexArray<Pri.ActivityConstraint> activityConstraint { get; }

            [CompilationMapping(SourceConstructFlags.Field, 12)]
            public TypedIndexArray<int> activityCalculationConstraint { get; }

            [CompilationMapping(SourceConstructFlags.Field, 13)]
            public TypedIndexArray<int> activityOriginalDuration { get; }

            [CompilationMapping(SourceConstructFlags.Field, 14)]
            public TypedIndexArray<int> activityRemainingDuration { get; }

            [CompilationMapping(SourceConstructFlags.Field, 15)]
            public TypedIndexArray<int> activityActualStart { get; }

            [CompilationMapping(SourceConstructFlags.Field, 16)]
            public TypedIndexArray<int> activityActualFinish { get; }

            [CompilationMapping(SourceConstructFlags.Field, 17)]
            public TypedIndexArray<int> activityWbsNode { get; }

            [CompilationMapping(SourceConstructFlags.Field, 18)]
            public TypedIndexArray<int> activityName { get; }

            /// <summary>
            /// Sparse per-activity data is kept in int-keyed dictionaries, so entries exist only
            /// for some keys. The Dictionary indexer throws KeyNotFoundException for a missing key,
            /// so reads should use TryGetValue or ContainsKey.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 19)]
            public Dictionary<int, (int, int)> activitySuspendResume { get; }

            [CompilationMapping(SourceConstructFlags.Field, 20)]
            public Dictionary<int, Pri.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts { get; }

            [CompilationMapping(SourceConstructFlags.Field, 21)]
            public Dictionary<int, int> activityExplicitExternalEarlyStarts { get; }

            /// <summary>
            /// A plain int array, not a typed index array, so it lists values rather than holding
            /// one value per index.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 22)]
            public int[] alapActivities { get; }

            [CompilationMapping(SourceConstructFlags.Field, 23)]
            public TypedIndexArray<bool> relationshipExists { get; }

            [CompilationMapping(SourceConstructFlags.Field, 24)]
            public TypedIndexArray<int> relationshipLag { get; }

            /// <summary>
            /// Unlike relationshipLag, which is a typed index array, this is a list of int pairs.
            /// Only some entries need appear, and nothing here prevents duplicate pairs.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 25)]
            public List<(int, int)> relationshipRemLag { get; }

            /// <summary>
            /// Predecessors and successors are independent dictionaries, each mapping an int key to
            /// an array of external relationships. Nothing in this type keeps them consistent with
            /// each other or with externalProjects.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 26)]
            public Dictionary<int, ExternalRelationshipWithDrivingDate[]> externalActivityPredecessors { get; }

            [CompilationMapping(SourceConstructFlags.Field, 27)]
            public Dictionary<int, ExternalRelationshipWithDrivingDate[]> externalActivitySuccessors { get; }

            [CompilationMapping(SourceConstructFlags.Field, 28)]
            public int[] externalProjects { get; }

            /// <summary>
            /// These flags and modes are stored per snapshot, so two snapshots of one project can
            /// carry different settings.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 29)]
            public bool ignoreExternalRelationships { get; }

            [CompilationMapping(SourceConstructFlags.Field, 30)]
            public bool useExpectedFinishes { get; }

            [CompilationMapping(SourceConstructFlags.Field, 31)]
            public Pri.StartToStartLagMode startToStartLagMode { get; }

            [CompilationMapping(SourceConstructFlags.Field, 32)]
            public Pri.ProgressedSchedulingMode progressedSchedulingMode { get; }

            [CompilationMapping(SourceConstructFlags.Field, 33)]
            public int[] migratedResourceDependentActivities { get; }

            /// <summary>
            /// Each aligned activity carries an int and three optional ints, and any of the three
            /// may be ValueNone.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.Field, 34)]
            public AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>[] alignedActivities { get; }

            [CompilationMapping(SourceConstructFlags.Field, 35)]
            public TypedIndexArray<int> activityXerIds { get; }

            [CompilationMapping(SourceConstructFlags.Field, 36)]
            public TypedIndexArray<int> activityXerFinishes { get; }

            /// <summary>
            /// Tells the trimmer to keep all public and non-public fields and properties of this
            /// type. The reflection behind the %+A formatting in ToString reads them at run time,
            /// and a trimmed build could otherwise lose members it needs.
            /// </summary>
            [
                DynamicDependency(
                    DynamicallyAccessedMemberTypes.PublicFields
                    | DynamicallyAccessedMemberTypes.NonPublicFields
                    | DynamicallyAccessedMemberTypes.PublicProperties
                    | DynamicallyAccessedMemberTypes.NonPublicProperties,
                    typeof(ScheduleSnapshot)
                )
            ]
            public ScheduleSnapshot(
                int projectId,
                ProjectInfoSDA xerProject,
                Guid snapshotId,
                int dataDate,
                FSharpValueOption<int> xerProjectFinish,
                TypedIndexArray<bool> wbsNodeExists,
                TypedIndexArray<int> wbsNodeName,
                TypedIndexArray<UnifiedCalendarVersion> calendarVersion,
                TypedIndexArray<bool> activityExists,
                TypedIndexArray<int> activityCalendarId,
                TypedIndexArray<Pri.ActivityType> activityType,
                TypedIndexArray<Pri.ActivityConstraint> activityConstraint,
                TypedIndexArray<int> activityCalculationConstraint,
                TypedIndexArray<int> activityOriginalDuration,
                TypedIndexArray<int> activityRemainingDuration,
                TypedIndexArray<int> activityActualStart,
                TypedIndexArray<int> activityActualFinish,
                TypedIndexArray<int> activityWbsNode,
                TypedIndexArray<int> activityName,
                Dictionary<int, (int, int)> activitySuspendResume,
                Dictionary<int, Pri.Scheduling.ExternalEarlyStartDate> activityExternalEarlyStarts,
                Dictionary<int, int> activityExplicitExternalEarlyStarts,
                int[] alapActivities,
                TypedIndexArray<bool> relationshipExists,
                TypedIndexArray<int> relationshipLag,
                List<(int, int)> relationshipRemLag,
                Dictionary<int, ExternalRelationshipWithDrivingDate[]> externalActivityPredecessors,
                Dictionary<int, ExternalRelationshipWithDrivingDate[]> externalActivitySuccessors,
                int[] externalProjects,
                bool ignoreExternalRelationships,
                bool useExpectedFinishes,
                Pri.StartToStartLagMode startToStartLagMode,
                Pri.ProgressedSchedulingMode progressedSchedulingMode,
                int[] migratedResourceDependentActivities,
                AlignedActivity<int, FSharpValueOption<int>, FSharpValueOption<int>, FSharpValueOption<int>>[] alignedActivities,
                TypedIndexArray<int> activityXerIds,
                TypedIndexArray<int> activityXerFinishes
            )
            {
                // Every argument is assigned unchanged, with no null check or validation. A null
                // collection passed in stays null and only fails when some caller later reads it.
                this.projectId = projectId;
                this.xerProject = xerProject;
                this.snapshotId = snapshotId;
                this.dataDate = dataDate;
                this.xerProjectFinish = xerProjectFinish;
                this.wbsNodeExists = wbsNodeExists;
                this.wbsNodeName = wbsNodeName;
                this.calendarVersion = calendarVersion;
                this.activityExists = activityExists;
                this.activityCalendarId = activityCalendarId;
                this.activityType = activityType;
                this.activityConstraint = activityConstraint;
                this.activityCalculationConstraint = activityCalculationConstraint;
                this.activityOriginalDuration = activityOriginalDuration;
                this.activityRemainingDuration = activityRemainingDuration;
                this.activityActualStart = activityActualStart;
                this.activityActualFinish = activityActualFinish;
                this.activityWbsNode = activityWbsNode;
                this.activityName = activityName;
                // The three dictionaries are kept by reference, so an entry the caller adds after
                // construction also appears through this snapshot.
                this.activitySuspendResume = activitySuspendResume;
                this.activityExternalEarlyStarts = activityExternalEarlyStarts;
                this.activityExplicitExternalEarlyStarts = activityExplicitExternalEarlyStarts;
                this.alapActivities = alapActivities;
                this.relationshipExists = relationshipExists;
                this.relationshipLag = relationshipLag;
                this.relationshipRemLag = relationshipRemLag;
                this.externalActivityPredecessors = externalActivityPredecessors;
                this.externalActivitySuccessors = externalActivitySuccessors;
                this.externalProjects = externalProjects;
                this.ignoreExternalRelationships = ignoreExternalRelationships;
                this.useExpectedFinishes = useExpectedFinishes;
                this.startToStartLagMode = startToStartLagMode;
                this.progressedSchedulingMode = progressedSchedulingMode;
                // Int arrays are also kept by reference, and writes to them through either side
                // are visible to both.
                this.migratedResourceDependentActivities = migratedResourceDependentActivities;
                this.alignedActivities = alignedActivities;
                this.activityXerIds = activityXerIds;
                this.activityXerFinishes = activityXerFinishes;
            }

            /// <summary>
            /// PrintFormatToString turns the %+A format into a function from ScheduleSnapshot to
            /// string, which is then applied to this. The output lists every record field by name,
            /// so with many activities it can be long and costly to build.
            /// </summary>
            public override string ToString() =>
                ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduleSnapshot, string>>(
                    new PrintfFormat<FSharpFunc<ScheduleSnapshot, string>, Unit, string, string, ScheduleSnapshot>("%+A")
                ).Invoke(this);

        }
    }
}
