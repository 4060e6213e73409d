using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da
{
    /// <summary>
    /// The network structure of the analysis set: the orders in which activities can be
    /// scheduled, and the activities and relationships added or removed between snapshots.
    /// </summary>
    public static class ScheduleStructure
    {
        /// <summary>All activity ids in an order where every predecessor comes first; topoPositions[id] is id's place in it.</summary>
        public sealed record TopologicalOrder(int[] topoSortedActivityIds, TypedIndexArray<int> topoPositions);

        /// <summary>Activities and relationships that appear (true) or disappear (false) together.</summary>
        public sealed record StructureChangeBatch((int, bool)[] activityExistenceChanges, (int, bool)[] relationshipExistenceChanges)
        {
            public bool Equals(StructureChangeBatch other) => other is not null
                && activityExistenceChanges.AsSpan().SequenceEqual(other.activityExistenceChanges) && relationshipExistenceChanges.AsSpan().SequenceEqual(other.relationshipExistenceChanges);

            public override int GetHashCode() => HashCode.Combine(activityExistenceChanges.Length, relationshipExistenceChanges.Length);
        }

        /// <summary>The structure a period starts with: its index in the dataset's structures and its positions.</summary>
        public sealed record StructuredProject(int structureId, TypedIndexArray<int> topoPositions);

        /// <summary>
        /// Orders all activity ids so that the predecessor of every relationship for which
        /// relationshipExists holds comes before its successor; ValueNone when those relationships
        /// form a loop.
        /// </summary>
        public static FSharpValueOption<TopologicalOrder> tryTopologicalOrder(Types.UnifiedRelationships relationships, int activityCount, Func<int, bool> relationshipExists)
        {
            var rels = relationships.rels.rawArrayUnsafe;
            var order = Primavera.Scheduling.ScheduleInputs.tryTopologicalOrder(activityCount,
                Enumerable.Range(0, rels.Length).Where(relationshipExists).Select(id => (rels[id].predecessor, rels[id].successor)));
            if (order == null)
                return FSharpValueOption<TopologicalOrder>.ValueNone;
            var positions = new int[activityCount];
            for (var i = 0; i < order.Length; i++)
                positions[order[i]] = i;
            return FSharpValueOption<TopologicalOrder>.NewValueSome(new TopologicalOrder(order, new TypedIndexArray<int>(positions)));
        }
    }
}
