using System.Collections.Generic;
using UtilFs.Collections;

namespace Da.Shared
{
    /// <summary>
    /// One relationship line of a Gantt row: the activity at the other end, the relationship type,
    /// where the driving segment starts (NaN when the relationship has no remaining lag), the
    /// relationship's driving date, whether the relationship exists and how the line is drawn.
    /// </summary>
    public sealed class LinkData
    {
        public int relatedId { get; }
        public Primavera.RelationshipType relType { get; }
        public double drivingSegmentStart { get; }
        public int drivingDate { get; }
        public bool exists { get; }
        public LinkStyle style { get; }

        public LinkData(int relatedId, Primavera.RelationshipType relType, double drivingSegmentStart, int drivingDate, bool exists,
            LinkStyle style)
        {
            this.relatedId = relatedId;
            this.relType = relType;
            this.drivingSegmentStart = drivingSegmentStart;
            this.drivingDate = drivingDate;
            this.exists = exists;
            this.style = style;
        }
    }

    /// <summary>
    /// The drawing data of one activity row of the Gantt: the lines coming in from its predecessors
    /// and going out to its successors (refilled by Gantt.updateRowLinks).
    /// </summary>
    public sealed class RowGeometry
    {
        public List<LinkData> incomingLinks { get; } = new List<LinkData>();
        public List<LinkData> outgoingLinks { get; } = new List<LinkData>();
    }

    /// <summary>The structure of one WBS node in the Gantt's WBS/activity tree.</summary>
    public sealed class WbsNodeStructureInfo
    {
    }

    /// <summary>A node of the Gantt's WBS/activity tree: an activity or a WBS node.</summary>
    public sealed class ActivityOrWbsNode
    {
    }

    /// <summary>
    /// The Gantt's tree of WBS nodes and activities, as one record of arrays (fields in record
    /// order; Gantt.hashUnificationTree hashes them).
    /// </summary>
    public sealed class GanttWbsActivityUnificationTree
    {
        public TypedIndexArray<ActivityOrWbsNode> nodes { get; }
        public TypedIndexArray<int> cjh { get; }
        public TypedIndexArray<bool> cji { get; }
        public int[] cjj { get; }
        public WbsNodeStructureInfo[] wbsNodeStructures { get; }
        public int[] cjl { get; }
        public TypedIndexArray<(int, int)> cjm { get; }

        public GanttWbsActivityUnificationTree(TypedIndexArray<ActivityOrWbsNode> nodes, TypedIndexArray<int> cjh, TypedIndexArray<bool> cji,
            int[] cjj, WbsNodeStructureInfo[] wbsNodeStructures, int[] cjl, TypedIndexArray<(int, int)> cjm)
        {
            this.nodes = nodes;
            this.cjh = cjh;
            this.cji = cji;
            this.cjj = cjj;
            this.wbsNodeStructures = wbsNodeStructures;
            this.cjl = cjl;
            this.cjm = cjm;
        }
    }
}
