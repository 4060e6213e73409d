/*
 * Holds pieces of the delay simulation: a value type that equals, orders and hashes purely by its
 * integer tag, a record of per-node integer arrays with critical-interval lists, and a set of
 * small F# function objects passed around as callbacks. The collector and the four recorders
 * append to a list handed to their constructor, so the caller owns that list and reads it after
 * the callbacks have run, with entries in call order. Each selector returns one column of a
 * ScheduleSnapshot through a shared static Instance. The filter screens WBS name events, while the
 * updater and the topological lookups read a dataset or structure captured when they are
 * constructed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using Microsoft.FSharp.Core;

using Primavera;
using Primavera.Scheduling.Calendars;

using UtilFs.Collections;

using Da.Shared;

namespace Da
{
	/// <summary>
	/// A simulation of delays' effect(s) on a schedule project.
	/// </summary>
	public static partial class DelayCalculation
	{
		internal partial struct SnapshotFacet : IEquatable<SnapshotFacet>, IStructuralEquatable, IComparable<SnapshotFacet>, IComparable, IStructuralComparable
		{
			/// <summary>
			/// Every constructor of this struct stores only the tag and keeps none of its other
			/// arguments. Two values built with the same tag through different overloads are
			/// therefore equal, compare as 0 and hash alike.
			/// </summary>
			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, bool a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, byte a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, sbyte a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, char a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, short a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, int a)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, ushort a)
			{
				this._tag = _tag;
			}

			/// <summary>
			/// The two-argument overloads below follow the same rule: whatever uint and trailing
			/// value are passed, only _tag reaches the instance.
			/// </summary>
			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, bool b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, byte b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, sbyte b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, char b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, short b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, int b)
			{
				this._tag = _tag;
			}

			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, ushort b)
			{
				this._tag = _tag;
			}

			/// <summary>
			/// The widest overload drops its uint, uint and bool arguments in the same way.
			/// </summary>
			[DebuggerNonUserCode]
			[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SnapshotFacet))]
			internal SnapshotFacet(int _tag, uint a, uint b, bool c)
			{
				this._tag = _tag;
			}

			/// <summary>
			/// Read-only view of _tag, the one piece of state that equality, ordering and hashing
			/// use. It is hidden from debugger variable displays.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			[DebuggerNonUserCode]
			internal int Tag
			{
				[DebuggerNonUserCode]
				get
				{
					return _tag;
				}
			}

			[SpecialName]
			[DebuggerNonUserCode]
			internal object __DebugDisplay()
			{
				// Formats the value with F# structured printf formatting through
				// PrintFormatToString, giving the text the debugger shows for this struct.
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SnapshotFacet, string>>(new PrintfFormat<FSharpFunc<SnapshotFacet, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
			}

			public override string ToString()
			{
				// Produces the same kind of structured text as __DebugDisplay, but with the plain
				// %+A format, which has none of the 0.8 flags.
				return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SnapshotFacet, string>>(new PrintfFormat<FSharpFunc<SnapshotFacet, string>, Unit, string, string, SnapshotFacet>("%+A")).Invoke(this);
			}

			public int CompareTo(SnapshotFacet obj)
			{
				// Orders by tag alone and returns the raw difference rather than -1, 0 or 1, so
				// callers must test only the sign. For tags 5 and 2 the result is 3, and for 2 and
				// 5 it is -3.
				int tag = _tag;
				int tag2 = obj._tag;
				if (tag == tag2)
				{
					return 0;
				}
				return tag - tag2;
			}

			public int CompareTo(object obj)
			{
				// Unboxes the argument. A boxed value of another type throws InvalidCastException,
				// and null throws NullReferenceException instead of being ordered.
				return CompareTo((SnapshotFacet)obj);
			}

			public int CompareTo(object obj, IComparer comp)
			{
				// The comparer argument is not consulted. The ordering is the same tag difference
				// as the typed overload, with the same cast failures on foreign or null arguments.
				SnapshotFacet snapshotFacet = (SnapshotFacet)obj;
				int tag = _tag;
				int tag2 = snapshotFacet._tag;
				if (tag == tag2)
				{
					return 0;
				}
				return tag - tag2;
			}

			public int GetHashCode(IEqualityComparer comp)
			{
				// The hash is the tag itself and ignores the comparer, which keeps it consistent
				// with equality: equal tags always give equal hashes. For example, tag 4 hashes to
				// 4.
				return _tag;
			}

			public override int GetHashCode()
			{
				// Delegates to the comparer overload, so the result is again just the tag.
				return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
			}

			public bool Equals(object obj, IEqualityComparer comp)
			{
				// Any argument that is not a boxed SnapshotFacet, null included, counts as unequal
				// rather than raising an error. The comparer is not used.
				if (obj is SnapshotFacet)
				{
					SnapshotFacet snapshotFacet = (SnapshotFacet)obj;
					int tag = _tag;
					int tag2 = snapshotFacet._tag;
					return tag == tag2;
				}
				return false;
			}

			public bool Equals(SnapshotFacet obj)
			{
				int tag = _tag;
				int tag2 = obj._tag;
				// Two values are equal exactly when their tags match.
				return tag == tag2;
			}

			public override bool Equals(object obj)
			{
				// Untyped entry point: null or a different type gives false, and otherwise the
				// typed Equals decides.
				if (obj is SnapshotFacet)
				{
					return Equals((SnapshotFacet)obj);
				}
				return false;
			}
		}

		[Serializable]
		[CompilationMapping(SourceConstructFlags.RecordType)]
		public sealed partial class WbsOutputs : IEquatable<WbsOutputs>, IStructuralEquatable
		{
			/// <summary>
			/// Returns nodeRemStartsValues as stored, with no copy made here.
			/// </summary>
			[CompilationMapping(SourceConstructFlags.Field, 0)]
			public TypedIndexArray<int> nodeRemStarts
			{
				[DebuggerNonUserCode]
				get
				{
					return this.nodeRemStartsValues;
				}
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TypedIndexArray<int> nodeRemStartsValues;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TypedIndexArray<int> nodeValuesB;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TypedIndexArray<int> nodeValuesC;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TypedIndexArray<int> nodeValuesD;

			/// <summary>
			/// Holds a list of critical intervals per entry, next to criticalIntervals below, which
			/// is one list of the same CriticalInterval type.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal TypedIndexArray<List<CriticalInterval>> nodeCriticalIntervals;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			internal List<CriticalInterval> criticalIntervals;
		}

		/// <summary>
		/// Callback that wraps each WBS node name-change event in a SyntheticEvent and appends it
		/// to the list it was given.
		/// </summary>
		[Serializable]
		internal sealed class WbsNodeNameChangedCollector : FSharpFunc<WbsNodeNameChangedEvent, Unit>
		{
			/// <summary>
			/// Shared with the constructor's caller. Events build up here in invocation order, and
			/// this class never removes any.
			/// </summary>
			public List<SyntheticEvent> defaultBatchEvents;

			[DebuggerNonUserCode]
			internal WbsNodeNameChangedCollector(List<SyntheticEvent> defaultBatchEvents)
			{
				this.defaultBatchEvents = defaultBatchEvents;
			}

			public override Unit Invoke(WbsNodeNameChangedEvent evt)
			{
				this.defaultBatchEvents.Add(SyntheticEvent.NewWbsNodeNameChanged(evt));
				// Returns null, the runtime value of F# unit, so the object fits wherever a
				// unit-returning function is expected.
				return null;
			}
		}

		[Serializable]
		internal sealed class WbsNodeNameChangedFilter : FSharpFunc<WbsNodeNameChangedEvent, bool>
		{
			/// <summary>
			/// The schedule whose wbsNodes.rootId is compared against each event. It is captured
			/// once at construction and reused for every event.
			/// </summary>
			public Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule;

			[DebuggerNonUserCode]
			internal WbsNodeNameChangedFilter(Types.UnifiedSchedule<ProcessedCalendar> unifiedSchedule)
			{
				this.unifiedSchedule = unifiedSchedule;
			}

			public override bool Invoke(WbsNodeNameChangedEvent evt)
			{
				// Passes only the events whose WBS node is not the schedule's root (project) node.
				// Name changes of the root node are dropped before they reach the collector.
				return evt.wbsNodeId != this.unifiedSchedule.wbsNodes.rootId;
			}
		}

		/// <summary>
		/// Logs (actId, true) for each call. When it shares one list with RemovedActivityRecorder,
		/// which logs (actId, false), the list becomes an ordered log of existence changes.
		/// </summary>
		[Serializable]
		internal sealed class AddedActivityRecorder : FSharpFunc<int, Unit>
		{
			public List<ValueTuple<int, bool>> actExistenceChanges;

			[DebuggerNonUserCode]
			internal AddedActivityRecorder(List<ValueTuple<int, bool>> actExistenceChanges)
			{
				this.actExistenceChanges = actExistenceChanges;
			}

			public override Unit Invoke(int actId)
			{
				this.actExistenceChanges.Add(new ValueTuple<int, bool>(actId, true));
				return null;
			}
		}

		/// <summary>
		/// Mirror of AddedActivityRecorder with false as the flag. Duplicate ids are not merged, so
		/// removing an activity twice logs two entries.
		/// </summary>
		[Serializable]
		internal sealed class RemovedActivityRecorder : FSharpFunc<int, Unit>
		{
			public List<ValueTuple<int, bool>> actExistenceChanges;

			[DebuggerNonUserCode]
			internal RemovedActivityRecorder(List<ValueTuple<int, bool>> actExistenceChanges)
			{
				this.actExistenceChanges = actExistenceChanges;
			}

			public override Unit Invoke(int actId)
			{
				this.actExistenceChanges.Add(new ValueTuple<int, bool>(actId, false));
				return null;
			}
		}

		/// <summary>
		/// Same pattern for relationships: true marks an added relationship id, and
		/// RemovedRelationshipRecorder below logs false. Neither checks the id against any
		/// snapshot.
		/// </summary>
		[Serializable]
		internal sealed class AddedRelationshipRecorder : FSharpFunc<int, Unit>
		{
			public List<ValueTuple<int, bool>> relExistenceChanges;

			[DebuggerNonUserCode]
			internal AddedRelationshipRecorder(List<ValueTuple<int, bool>> relExistenceChanges)
			{
				this.relExistenceChanges = relExistenceChanges;
			}

			public override Unit Invoke(int relId)
			{
				this.relExistenceChanges.Add(new ValueTuple<int, bool>(relId, true));
				return null;
			}
		}

		/// <summary>
		/// Appends (relId, false) for each call, keeping call order and any duplicates.
		/// </summary>
		[Serializable]
		internal sealed class RemovedRelationshipRecorder : FSharpFunc<int, Unit>
		{
			public List<ValueTuple<int, bool>> relExistenceChanges;

			[DebuggerNonUserCode]
			internal RemovedRelationshipRecorder(List<ValueTuple<int, bool>> relExistenceChanges)
			{
				this.relExistenceChanges = relExistenceChanges;
			}

			public override Unit Invoke(int relId)
			{
				this.relExistenceChanges.Add(new ValueTuple<int, bool>(relId, false));
				return null;
			}
		}

		/// <summary>
		/// Stateless selector, so a single static Instance serves every caller. The same pattern
		/// repeats in each selector below, each returning one snapshot column as it is.
		/// </summary>
		[Serializable]
		internal sealed class WbsNodeExistsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<bool>>
		{
			internal static readonly WbsNodeExistsSelector Instance = new WbsNodeExistsSelector();

			[DebuggerNonUserCode]
			internal WbsNodeExistsSelector()
			{
			}

			/// <summary>
			/// Returns the snapshot's own wbsNodeExists array without copying it.
			/// </summary>
			public override TypedIndexArray<bool> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.wbsNodeExists;
			}
		}

		/// <summary>
		/// Returns the WBS node name column, which the snapshot holds as ints rather than strings.
		/// </summary>
		[Serializable]
		internal sealed class WbsNodeNamesSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly WbsNodeNamesSelector Instance = new WbsNodeNamesSelector();

			[DebuggerNonUserCode]
			internal WbsNodeNamesSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.wbsNodeName;
			}
		}

		[Serializable]
		internal sealed class CalendarVersionsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<Types.UnifiedCalendarVersion>>
		{
			internal static readonly CalendarVersionsSelector Instance = new CalendarVersionsSelector();

			[DebuggerNonUserCode]
			internal CalendarVersionsSelector()
			{
			}

			public override TypedIndexArray<Types.UnifiedCalendarVersion> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.calendarVersion;
			}
		}

		[Serializable]
		internal sealed class ActivityExistsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<bool>>
		{
			internal static readonly ActivityExistsSelector Instance = new ActivityExistsSelector();

			[DebuggerNonUserCode]
			internal ActivityExistsSelector()
			{
			}

			public override TypedIndexArray<bool> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityExists;
			}
		}

		/// <summary>
		/// Returns activity calendar ids as stored. Nothing here checks that each id has an entry
		/// in calendarVersion.
		/// </summary>
		[Serializable]
		internal sealed class ActivityCalendarIdsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityCalendarIdsSelector Instance = new ActivityCalendarIdsSelector();

			[DebuggerNonUserCode]
			internal ActivityCalendarIdsSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityCalendarId;
			}
		}

		[Serializable]
		internal sealed class ActivityTypesSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<ActivityType>>
		{
			internal static readonly ActivityTypesSelector Instance = new ActivityTypesSelector();

			[DebuggerNonUserCode]
			internal ActivityTypesSelector()
			{
			}

			public override TypedIndexArray<ActivityType> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityType;
			}
		}

		[Serializable]
		internal sealed class ActivityConstraintsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<ActivityConstraint>>
		{
			internal static readonly ActivityConstraintsSelector Instance = new ActivityConstraintsSelector();

			[DebuggerNonUserCode]
			internal ActivityConstraintsSelector()
			{
			}

			public override TypedIndexArray<ActivityConstraint> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityConstraint;
			}
		}

		[Serializable]
		internal sealed class ActivityCalculationConstraintsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityCalculationConstraintsSelector Instance = new ActivityCalculationConstraintsSelector();

			[DebuggerNonUserCode]
			internal ActivityCalculationConstraintsSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityCalculationConstraint;
			}
		}

		/// <summary>
		/// The updater below treats int.MaxValue in this column, and in the actual finish column,
		/// as "no recorded value".
		/// </summary>
		[Serializable]
		internal sealed class ActivityActualStartsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityActualStartsSelector Instance = new ActivityActualStartsSelector();

			[DebuggerNonUserCode]
			internal ActivityActualStartsSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityActualStart;
			}
		}

		[Serializable]
		internal sealed class ActivityActualFinishesSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityActualFinishesSelector Instance = new ActivityActualFinishesSelector();

			[DebuggerNonUserCode]
			internal ActivityActualFinishesSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityActualFinish;
			}
		}

		[Serializable]
		internal sealed class ActivityWbsNodesSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityWbsNodesSelector Instance = new ActivityWbsNodesSelector();

			[DebuggerNonUserCode]
			internal ActivityWbsNodesSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityWbsNode;
			}
		}

		/// <summary>
		/// Activity names, like WBS node names, are an int column.
		/// </summary>
		[Serializable]
		internal sealed class ActivityNamesSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly ActivityNamesSelector Instance = new ActivityNamesSelector();

			[DebuggerNonUserCode]
			internal ActivityNamesSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.activityName;
			}
		}

		/// <summary>
		/// Relationship existence flags, the relationship counterpart of activityExists.
		/// </summary>
		[Serializable]
		internal sealed class RelationshipExistsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<bool>>
		{
			internal static readonly RelationshipExistsSelector Instance = new RelationshipExistsSelector();

			[DebuggerNonUserCode]
			internal RelationshipExistsSelector()
			{
			}

			public override TypedIndexArray<bool> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.relationshipExists;
			}
		}

		/// <summary>
		/// Lags come back as the stored int column, with no conversion.
		/// </summary>
		[Serializable]
		internal sealed class RelationshipLagsSelector : FSharpFunc<Types.ScheduleSnapshot, TypedIndexArray<int>>
		{
			internal static readonly RelationshipLagsSelector Instance = new RelationshipLagsSelector();

			[DebuggerNonUserCode]
			internal RelationshipLagsSelector()
			{
			}

			public override TypedIndexArray<int> Invoke(Types.ScheduleSnapshot snapshot)
			{
				return snapshot.relationshipLag;
			}
		}

		[Serializable]
		internal sealed class ImproperStartKeySelector : FSharpFunc<ActualStartImproperlyChangedEvent, int>
		{
			internal static readonly ImproperStartKeySelector Instance = new ImproperStartKeySelector();

			[DebuggerNonUserCode]
			internal ImproperStartKeySelector()
			{
			}

			/// <summary>
			/// Groups or orders improperly changed starts by activity id.
			/// </summary>
			public override int Invoke(ActualStartImproperlyChangedEvent evt)
			{
				return evt.activityId;
			}
		}

		/// <summary>
		/// Rebuilds a CustomizedDiff with a freshly computed array of positions that have an actual
		/// start but no actual finish. Every other field of the diff stays as it was.
		/// </summary>
		[Serializable]
		internal sealed class StartedUnfinishedActivitiesUpdater : FSharpFunc<Customization.CustomizedDiff, Customization.CustomizedDiff>
		{
			/// <summary>
			/// Source of the loaded snapshots, read again on every Invoke, so each call sees
			/// whatever the dataset holds at that moment.
			/// </summary>
			public StructureAnalyzedDataset dataset;

			[DebuggerNonUserCode]
			internal StartedUnfinishedActivitiesUpdater(StructureAnalyzedDataset dataset)
			{
				this.dataset = dataset;
			}

			public override Customization.CustomizedDiff Invoke(Customization.CustomizedDiff diff)
			{
				// Collects indices in ascending order, because i only increases. An empty column
				// leaves the list empty and yields an empty array.
				List<int> list = new List<int>();
				// The snapshot scanned here comes from the dataset, indexed by the old snapshot's
				// projectId, not from diff.snapshotBefore or diff.snapshotAfter. Changing which source is read changes which
				// activities are reported.
				Types.ScheduleSnapshot projectData = this.dataset.loaded.snapshots.rawArrayUnsafe[diff.snapshotBefore.projectId];
				// Scans every index of the actual start column and reads actual finish at the same index, so actual finish must
				// be at least as long as actual start.
				for (int i = 0; i <= projectData.activityActualStart.rawArrayUnsafe.Length - 1; i++)
				{
					// Keeps index i only when the actual start entry is below int.MaxValue and the actual finish
					// entry equals int.MaxValue, so int.MaxValue acts as the "no value" marker in
					// both columns. For example, actual start = 120 with actual finish = int.MaxValue is kept, but
					// actual start = 120 with actual finish = 140 is not, and neither is actual start = int.MaxValue.
					if (projectData.activityActualStart.rawArrayUnsafe[i] < int.MaxValue && projectData.activityActualFinish.rawArrayUnsafe[i] == int.MaxValue)
					{
						list.Add(i);
					}
				}
				// Passes every original field through unchanged except the argument after
				// actualFinishes, which receives the new indices. Any earlier value in that slot
				// is discarded.
				return new Customization.CustomizedDiff(diff.periodIdx, diff.snapshotBefore, diff.snapshotAfter, diff.structure, diff.actualStarts, diff.actualFinishes, list.ToArray(), diff.stallSettings, diff.activities);
			}
		}

		/// <summary>
		/// Maps an id to its topological position. FinishTopoPositionLookup reads the same array,
		/// so start and finish lookups give identical results for the same id.
		/// </summary>
		[Serializable]
		internal sealed class StartTopoPositionLookup : FSharpFunc<int, int>
		{
			/// <summary>
			/// Read on each call, so the lookup sees this structure's topoPositions as they are at
			/// call time.
			/// </summary>
			public ScheduleStructure.StructuredProject structure;

			[DebuggerNonUserCode]
			internal StartTopoPositionLookup(ScheduleStructure.StructuredProject structure)
			{
				this.structure = structure;
			}

			/// <summary>
			/// Maps an id through topoPositions. The id must be a valid index into topoPositions, or the array access
			/// throws.
			/// </summary>
			public override int Invoke(int id)
			{
				return this.structure.topoPositions.rawArrayUnsafe[id];
			}
		}

		/// <summary>
		/// Counterpart of StartTopoPositionLookup with identical behaviour. For example, an id of 7
		/// maps to topoPositions[7] in both.
		/// </summary>
		[Serializable]
		internal sealed class FinishTopoPositionLookup : FSharpFunc<int, int>
		{
			public ScheduleStructure.StructuredProject structure;

			[DebuggerNonUserCode]
			internal FinishTopoPositionLookup(ScheduleStructure.StructuredProject structure)
			{
				this.structure = structure;
			}

			/// <summary>
			/// Performs the same topoPositions lookup, with the same requirement that the id is within topoPositions'
			/// range.
			/// </summary>
			public override int Invoke(int id)
			{
				return this.structure.topoPositions.rawArrayUnsafe[id];
			}
		}
	}
}
