using Da;
using Da.Shared;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Da
{
  /// <summary>
  /// Functions related to the Gantt view tab.
  /// </summary>
  public static partial class Gantt
  {
    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether
    /// delay annotations should be shown. (value: "0" = false; "1" = true; default: false)
    /// </summary>
    public const string GanttShowDelayAnnotationsSetting = "gantt show delay annotations";
    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether exception
    /// lines should be shown. (value: "0" = false; "1" = true; default: false)
    /// </summary>
    public const string GanttShowExceptionLinesSetting = "gantt show exception lines";
    /// <summary>
    /// This setting is used to store and retrieve an enum ordinal for the most
    /// recently chosen enum value for a sorting criterion.
    /// </summary>
    public const string GanttSortFieldSetting = "gantt sort field";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether activity
    /// sorting is ascending or descending. (value: "0" = no, and therefore descending;
    /// "1" = yes, and therefore ascending; default: true)
    /// </summary>
    public const string GanttSortFieldIsAscendingSetting = "gantt sort field is ascending";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether activities
    /// should be grouped by WBS (if false, flat view). (value: bool; default: false)
    /// </summary>
    public const string GanttIsGroupedByWbsSetting = "gantt is grouped by wbs";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether activity
    /// filtering is enabled.
    /// </summary>
    public const string GanttIsFilteringEnabledSetting = "gantt filtering enabled";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether multiple
    /// activity filters should be joined with and (false) or or (true) logic.
    /// (value: "0" = false, "1" = true, default: false)
    /// </summary>
    public const string GanttMustMatchAllFiltersSetting = "gantt filtering must match all";
    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that were/are on a driving path to the selected terminal node timeline.
    /// (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterDrivingPathSetting = "gantt built-in filter: driving path";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that were/are on a driving path to the selected terminal node timeline
    /// in the timeline's period. (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterDrivingPathPeriodSetting =
      "gantt built-in filter: any driving path in period";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that were/are on a driving path to the selected terminal node timeline
    /// in any period. (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterDrivingPathAllPeriodsSetting =
      "gantt built-in filter: any driving path in all periods";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities with critical float. (value: "0" = false, "1" = true,
    /// default value: false)
    /// </summary>
    public const string GanttBuiltInFilterCriticalSetting = "gantt built-in filter: critical";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities with near-critical float (weakly critical but not critical).
    /// (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterNearCriticalSetting = "gantt built-in filter: near-critical";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities with positive float. (value: "0" = false, "1" = true,
    /// default value: false)
    /// </summary>
    public const string GanttBuiltInFilterNonCriticalSetting = "gantt built-in filter: non-critical";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that have not started in the current schedule run.
    /// (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterUnstartedSetting = "gantt built-in filter: unstarted";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that have started but not finished in the current schedule run.
    /// (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterInProgressSetting = "gantt built-in filter: in-progress";

    /// <summary>
    /// This setting is used to store and retrieve a flag signifying whether to filter only
    /// on activities that have finished in the current schedule run.
    /// (value: "0" = false, "1" = true, default value: false)
    /// </summary>
    public const string GanttBuiltInFilterCompleteSetting = "gantt built-in filter: complete";
    /// <summary>
    /// This setting is used to store and retrieve a set of WBS ids, the WBS branches of
    /// which should remain collapsed.
    /// </summary>
    public const string GanttCollapsedWbsIdsSetting = "gantt collapsed wbs ids";

    /// <summary>
    /// This setting is used to store the most-recently used export directory
    /// in the Gantt tab. Value is path.
    /// </summary>
    public const string GanttLastSuccessfulExportDirectory = "gantt last export directory";

    /// <summary>
    /// This setting is used to store the visual display mode last used when a Gantt
    /// export was requested. If true, we're displaying activities up to the
    /// timeline selected when the export was ordered. If false, we're clipping
    /// the start of the timelines
    /// to the period start date. Value is 0 for false, 1 for true (default false)
    /// </summary>
    public const string GanttLastExportModeWasSelectedTimelineNode =
      "gantt export mode was selected timeline node";
    /// <summary>
    /// This setting is used to store the start date of the period containing
    /// the last export performed in the Gantt tab. Value is a Unix epoch tick value.
    /// </summary>
    public const string GanttLastExportContainedPeriodStart = "gantt export period start";
    /// <summary>
    /// This setting is used to store an indicator of whether the last export performed
    /// in the Gantt tab spanned multiple periods in which the selected timeline existed.
    /// </summary>
    public const string GanttLastExportContainedHalfStep = "gantt export halfstep";

    /// <summary>
    /// Contains all sorting options from which the user can choose.
    /// </summary>
    public static ActivitySortField[] orderedSortFields { get; } =
      new[] { ActivitySortField.Activity_ID };

    /// <summary>
    /// Calculates a hash code from the firmly typed fields of this
    /// GanttWbsActivityUnificationTree.
    /// </summary>
    /// <param name="comp">Hash comparer primarily used for actual member types
    /// supporting structural hashing, such as tuples, lists, records, and unions.</param>
    /// <param name="this">This instance.</param>
    internal static int hashUnificationTree(
      System.Collections.IEqualityComparer comp, GanttWbsActivityUnificationTree @this,
      Unit unitVar) {
      // Each field is folded into the running hash in turn, as num = C + (fieldHash + (num << 6) +
      // (num >> 2)). Reordering the fields changes every resulting hash, so any stored or compared
      // hashes must be recomputed together.
      var num = 0;
      // The first fold starts from num = 0, so its shift terms add nothing and the step reduces to
      // C + hash(cjm). Arithmetic wraps on overflow because the code runs unchecked by default.
      num = -1640531527
        + (LanguagePrimitives.HashCompare
          .GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<ValueTuple<int, int>>>
          (comp, @this.cjm)
        + ((num << 6)
        + (num >> 2)));
      // Each later step mixes in the previous value, so a field's contribution depends on where it
      // sits in the order.
      num = -1640531527 + (LanguagePrimitives.HashCompare
          .GenericHashWithComparerIntrinsic<int[]>
          (comp, @this.cjl)
        + ((num << 6) + (num >> 2)));
      // The comparer is passed through so that structural members such as arrays hash by their
      // contents.
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<WbsNodeStructureInfo[]>(comp, @this.wbsNodeStructures) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare
          .GenericHashWithComparerIntrinsic<int[]>
          (comp, @this.cjj)
        + ((num << 6) + (num >> 2)));
      // This field uses the same fold as the other fields.
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<bool>>(comp, @this.cji) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare
          .GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<int>>
          (comp, @this.cjh)
        + ((num << 6)
        + (num >> 2)));
      // The last field is folded here, and its result is returned unchanged.
      num = -1640531527
        + (LanguagePrimitives.HashCompare
          .GenericHashWithComparerIntrinsic<UtilFs.Collections.TypedIndexArray<ActivityOrWbsNode>>
          (comp, @this.nodes)
        + ((num << 6)
        + (num >> 2)));
      // The hash can be any int, including negative values.
      return num;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity to which we are drawing this line.</param>
    /// <param name="predActId">If this line leads into an activity, the id of a predecessor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle predecessorLinkStyle1(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int predActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // The row's activity counts as weakly critical when either its start or its finish is weakly
      // critical.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
      // Only the low three bits of this field hold the activity type. The upper bits are not read
      // here.
      var activityType = activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      // For type 1, a relationship that leaves the predecessor's finish is treated as leaving its
      // start. FS becomes SS and FF becomes SF. SS and SF pass through unchanged.
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        // For type 2, the mapping runs the other way. A start-based link is read from the finish,
        // so SS becomes FS and SF becomes FF.
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The first letter of the effective type picks which end of the predecessor is tested. F
      // types read the finish flag and S types read the start flag.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        // Any type outside the four known ones never counts as critical, so the link falls back to
        // Driving.
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // CriticalDriving needs both ends to be weakly critical. Otherwise the result is Driving,
      // because callers only reach this point for driving links.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity from which we are drawing this line.</param>
    /// <param name="succActId">If this line leads out a activity, the id of a successor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle successorLinkStyle1(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int succActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // Here the far end is the successor, and either of its flags is enough.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[succActId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[succActId];
      // The type is read from the row's own activity, because that is the link's origin.
      var activityType = activities.rawArrayUnsafe[actId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      // This is the same type 1 rewrite as on the predecessor side: finish-based becomes
      // start-based.
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        // This is the same type 2 rewrite: start-based becomes finish-based.
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The origin end is tested on the row's own activity: the finish for F types and the start
      // for S types.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        // An unrecognised type yields Driving.
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // Both ends must be weakly critical for CriticalDriving.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity to which we are drawing this line.</param>
    /// <param name="predActId">If this line leads into an activity, the id of a predecessor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle predecessorLinkStyle2(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int predActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // This is the same rule as predecessorLinkStyle1: either flag of the row's activity marks
      // the far end as weakly critical.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
      // The type comes from the predecessor, because the link leaves that activity.
      var activityType = activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      // Type 1 maps finish-based links to start-based. Type 2 below does the reverse.
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The effective type decides whether the predecessor's start or its finish is tested.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // The link is CriticalDriving only when both sides are weakly critical.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity from which we are drawing this line.</param>
    /// <param name="succActId">If this line leads out a activity, the id of a successor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle successorLinkStyle2(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int succActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // Either flag of the successor marks the far end.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[succActId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[succActId];
      // The type is read from the origin activity, actId.
      var activityType = activities.rawArrayUnsafe[actId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      // Type 1 rewrites FS to SS and FF to SF.
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The origin side is tested on actId, using the end named by the effective type's first
      // letter.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // The link is CriticalDriving only when both ends qualify. Otherwise it is Driving.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Rebuilds the incoming and outgoing link lists of an activity's row geometry from
    /// the activity's predecessor and successor relationships.
    /// </summary>
    /// <param name="schedule">The entire schedule input package.</param>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="remLags">Indicates, for each relationship, the remaining lag of the
    /// relationship for the run.</param>
    /// <param name="relDrivingDates">Indicates, for each relationship, the X-coordinate of
    /// the start of the driving segment for that relationship.</param>
    /// <param name="relDrivingDateIsActive">Indicates, for each relationship, whether the
    /// driving segment value for that relationship is active.</param>
    /// <param name="relIsDriving">Indicates, for each relationship, whether the relationship
    /// is driving.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="geom">The geometry we're computing.</param>
    /// <param name="actId">The id of the activity from which we are drawing this line.</param>
    /// <param name="activity">The activity itself, a pair with <paramref name="geom"/>.</param>
    internal static void updateRowLinks(
      Primavera.Scheduling.ScheduleInputs<Types.UnifiedCalendarVersion> schedule,
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<int> remLags,
      UtilFs.Collections.TypedIndexArray<int> relDrivingDates,
      UtilFs.Collections.TypedIndexArray<bool> relDrivingDateIsActive,
      UtilFs.Collections.TypedIndexArray<bool> relIsDriving,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      RowGeometry geom,
      int actId,
      Primavera.Scheduling.ActivityInputs activity, Unit unitVar) {
      // The lists are cleared before they are refilled, so calling this again for the same
      // geometry replaces its links rather than appending duplicates. An activity with no
      // predecessors ends up with an empty incoming list.
      geom.incomingLinks.Clear();
      foreach (var relationShip in Primavera.Helpers.getActivityPredecessorRelationships(
                 schedule, activity)
        )
      {
        // The packed word holds, from the top bit down, the existence flag in bit 31 and the
        // relationship type in bits 25 and 26. The relationship id sits in the low 25 bits.
        var bits = relationShip.exists_ignored_hasLag_unused_isFinal_relType_id;
        int otherId = relationShip.relatedId;
        // The mask is 2^25 - 1, so it keeps bits 0 to 24 as the relationship id. For example, bits
        // 0x82000007 gives relId 7, and relId is always below 33554432.
        var relId = bits & Primavera.Scheduling.ScheduleInputs.RelationshipIdMask;
        // Shift down by 25 and keep two bits, which gives a type ordinal from 0 to 3. For example,
        // 0x82000007 >> 25 is 0x41, and 0x41 & 3 is 1.
        var rel = (Primavera.RelationshipType)(bits >> 25 & 3);
        LinkStyle linkStyle;
        // The order of the checks matters. An inactive driving date wins over everything else, and
        // non-driving wins over the criticality test. Only links that are both active and driving
        // reach the weak-criticality style.
        if (!relDrivingDateIsActive.rawArrayUnsafe[relId])
          linkStyle = LinkStyle.None;
        else if (!relIsDriving.rawArrayUnsafe[relId])
          linkStyle = LinkStyle.DrivingDateOnly;
        else
          linkStyle = predecessorLinkStyle2(activities, actStartIsWeaklyCritical,
            actFinishIsWeaklyCritical, actId, otherId, rel, null);

        double drivingDate;
        // A zero remaining lag stores NaN instead of a coordinate. The raw driving date is still
        // passed as the fourth LinkData argument, so consumers can always see both values.
        if (remLags.rawArrayUnsafe[relId] == 0)
          drivingDate = double.NaN;
        else
          drivingDate = relDrivingDates.rawArrayUnsafe[relId];

        // ExistsBit (int.MinValue) has only bit 31 set, so this tests the top (exists) flag. The packed word
        // is negative exactly when that flag is on.
        var relExists = (bits & Primavera.Scheduling.ScheduleInputs.ExistsBit) != 0;
        geom.incomingLinks.Add(new LinkData(otherId, rel, drivingDate,
          relDrivingDates.rawArrayUnsafe[relId], relExists, linkStyle));
      }

      // The outgoing list is rebuilt the same way as the incoming list. The successor branch calls
      // successorLinkStyle2, which looks at the activity's own side instead of the predecessor's
      // side.
      geom.outgoingLinks.Clear();
      foreach (var relationShip in Primavera.Helpers.getActivitySuccessorRelationships(
                 schedule, activity)
        )
      {
        // This uses the same packed layout as the predecessor loop: existence in bit 31, type in
        // bits 25 and 26, id in bits 0 to 24.
        var bits = relationShip.exists_ignored_hasLag_unused_isFinal_relType_id;
        int otherId = relationShip.relatedId;
        // The mask keeps the low 25 bits as the relationship id, which indexes remLags,
        // relDrivingDates, relDrivingDateIsActive and relIsDriving.
        var relId = bits & Primavera.Scheduling.ScheduleInputs.RelationshipIdMask;
        var rel = (Primavera.RelationshipType)(bits >> 25 & 3);
        LinkStyle linkStyle;
        if (!relDrivingDateIsActive.rawArrayUnsafe[relId])
          linkStyle = LinkStyle.None;
        else if (!relIsDriving.rawArrayUnsafe[relId])
          linkStyle = LinkStyle.DrivingDateOnly;
        else
          linkStyle = successorLinkStyle2(activities, actStartIsWeaklyCritical,
            actFinishIsWeaklyCritical, actId, otherId, rel, null);

        // Zero remaining lag gives NaN, as for incoming links.
        double drivingDate;
        if (remLags.rawArrayUnsafe[relId] == 0)
          drivingDate = double.NaN;
        else
          drivingDate = relDrivingDates.rawArrayUnsafe[relId];

        // Bit 31 set means the relationship exists, in the same way as for incoming links.
        var relExists = (bits & Primavera.Scheduling.ScheduleInputs.ExistsBit) != 0;
        geom.outgoingLinks.Add(new LinkData(otherId, rel, drivingDate,
          relDrivingDates.rawArrayUnsafe[relId], relExists, linkStyle));
      }
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity to which we are drawing this line.</param>
    /// <param name="predActId">If this line leads into an activity, the id of a predecessor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle predecessorLinkStyle3(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int predActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // This is the same rule as the other predecessor variants: either flag of the row's activity
      // counts.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
      // The type comes from the predecessor's low three bits.
      var activityType = activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The predecessor end is chosen by the first letter of the effective type.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // Both sides must be weakly critical for CriticalDriving.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity from which we are drawing this line.</param>
    /// <param name="succActId">If this line leads out a activity, the id of a successor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle successorLinkStyle3(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int succActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // Either flag of the successor counts.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[succActId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[succActId];
      // The type is read from the origin activity.
      var activityType = activities.rawArrayUnsafe[actId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The origin end is tested on actId.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId];
          break;
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // Both sides must be weakly critical for CriticalDriving.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }

    /// <summary>
    /// Analyzes an activity-relationship pair, one of which is our subject, to find the
    /// appropriate style of interconnecting line.
    /// </summary>
    /// <param name="activities">The universe of activity inputs.</param>
    /// <param name="actStartIsWeaklyCritical">Indicates whether
    /// each activity's start is weakly critical.</param>
    /// <param name="actFinishIsWeaklyCritical">Indicates whether
    /// each activity's finish is weakly critical.</param>
    /// <param name="actId">The id of the activity to which we are drawing this line.</param>
    /// <param name="predActId">If this line leads into an activity, the id of a predecessor
    /// to <paramref name="actId"/> with which the line is associated.</param>
    /// <param name="relType">The relationship type.</param>
    internal static LinkStyle predecessorLinkStyle4(
      UtilFs.Collections.TypedIndexArray<Primavera.Scheduling.ActivityInputs> activities,
      UtilFs.Collections.TypedIndexArray<bool> actStartIsWeaklyCritical,
      UtilFs.Collections.TypedIndexArray<bool> actFinishIsWeaklyCritical,
      int actId,
      int predActId,
      Primavera.RelationshipType relType, Unit unitVar) {
      // Either flag of the row's activity counts.
      var otherIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[actId] ||
        actFinishIsWeaklyCritical.rawArrayUnsafe[actId];
      // The type comes from the predecessor.
      var activityType = activities.rawArrayUnsafe[predActId].predsOffset_activityType & 7;
      var effectiveRelType = relType;
      if (activityType == (int)Primavera.ActivityType.StartMilestone) {
        if (relType == Primavera.RelationshipType.FinishToStart)
          effectiveRelType = Primavera.RelationshipType.StartToStart;
        else if (relType == Primavera.RelationshipType.FinishToFinish)
          effectiveRelType = Primavera.RelationshipType.StartToFinish;
      } else if (activityType == (int)Primavera.ActivityType.FinishMilestone) {
        if (relType == Primavera.RelationshipType.StartToStart)
          effectiveRelType = Primavera.RelationshipType.FinishToStart;
        else if (relType == Primavera.RelationshipType.StartToFinish)
          effectiveRelType = Primavera.RelationshipType.FinishToFinish;
      }

      bool predSideIsWeaklyCritical;
      // The predecessor's start or finish is chosen by the effective type.
      switch (effectiveRelType) {
        case Primavera.RelationshipType.FinishToStart:
        case Primavera.RelationshipType.FinishToFinish:
          predSideIsWeaklyCritical = actFinishIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        case Primavera.RelationshipType.StartToStart:
        case Primavera.RelationshipType.StartToFinish:
          predSideIsWeaklyCritical = actStartIsWeaklyCritical.rawArrayUnsafe[predActId];
          break;
        default:
          predSideIsWeaklyCritical = false;
          break;
      }
      // Both sides must be weakly critical for CriticalDriving.
      return predSideIsWeaklyCritical && otherIsWeaklyCritical
        ? LinkStyle.DrivenAndWeaklyCriticalRelations
        : LinkStyle.DrivenRelations;
    }
  }
}
