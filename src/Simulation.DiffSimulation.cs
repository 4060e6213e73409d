/*
 * Holds the finished result of one simulation run as an immutable snapshot inside the partial
 * Simulation class. Its constructor takes every piece of the result at once: the customized diff,
 * the parameters, the event table, the driving-path data, the synthetic actual starts and
 * finishes, the target-finish milestones and the consumption data. It stores each value in the
 * get-only property of the same name, and nothing changes after construction. ToString hands the
 * whole object to F#'s structured printf formatting, which makes it readable in logs and
 * debugging.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Da
{
	public static partial class Simulation
	{
		/// <summary>
		/// Binary serialization also needs every stored member type to be serializable, so any new
		/// property must use a serializable type.
		/// </summary>
		[Serializable]
		public sealed class DiffSimulation
		{
			/// <summary>
			/// Does no validation or copying. Each argument is kept exactly as passed, so null or
			/// empty collections pass through unchanged.
			/// </summary>
			public DiffSimulation
			(
				Customization.CustomizedDiff diff,
				SimulationParameters parameters,
				UtilFs.Collections.TypedIndexArray<SimulationEvent> events,
				int firstGoEventIdx,
				int numGoEvents,
				ValueTuple<int, ScheduleRevisionBatch>[] scheduleRevisionEvents,
				UtilFs.Collections.TypedIndexArray<int[]> drivingPaths,
				DrivingPathsInterval[] drivingPathsSequence,
				PostprocessedDrivingPathsInterval[] postprocessedDrivingPathsSequence,
				HashSet<int> allDrivingPathActivities,
				ActivityStartedEvent[] syntheticActualStarts,
				ActivityFinishedEvent[] syntheticActualFinishes,
				int switchToSDAModeEventIdx,
				int switchToP6ModeEventIdx,
				int initialTargetFinish,
				int targetFinishAfterGo,
				int targetFinishAfterReturningToP6,
				int finalTargetFinish,
				int totalNumRevisions,
				int revisionImpact,
				int maxProjectFinish,
				int maxActivityFloat,
				DurationConsumptionInterval[] consumptionIntervals,
				OutOfSequenceDurationConsumptionInstant[] oosConsumptionInstants,
				Primavera.Scheduling.StableOnFinishMinuteSwitchback[] oosSwitchbackInstants
			)
			{
				this.diff = diff;
				this.parameters = parameters;
				this.events = events;
				this.firstGoEventIdx = firstGoEventIdx;
				this.numGoEvents = numGoEvents;
				this.scheduleRevisionEvents = scheduleRevisionEvents;
				this.drivingPaths = drivingPaths;
				this.drivingPathsSequence = drivingPathsSequence;
				this.postprocessedDrivingPathsSequence = postprocessedDrivingPathsSequence;
				this.allDrivingPathActivities = allDrivingPathActivities;
				this.syntheticActualStarts = syntheticActualStarts;
				this.syntheticActualFinishes = syntheticActualFinishes;
				this.switchToSDAModeEventIdx = switchToSDAModeEventIdx;
				this.switchToP6ModeEventIdx = switchToP6ModeEventIdx;
				this.initialTargetFinish = initialTargetFinish;
				this.targetFinishAfterGo = targetFinishAfterGo;
				this.targetFinishAfterReturningToP6 = targetFinishAfterReturningToP6;
				this.finalTargetFinish = finalTargetFinish;
				this.totalNumRevisions = totalNumRevisions;
				this.revisionImpact = revisionImpact;
				this.maxProjectFinish = maxProjectFinish;
				this.maxActivityFloat = maxActivityFloat;
				this.consumptionIntervals = consumptionIntervals;
				this.oosConsumptionInstants = oosConsumptionInstants;
				this.oosSwitchbackInstants = oosSwitchbackInstants;
			}

			/// <summary>
			/// The properties have no setters, but the arrays, typed index arrays and the HashSet
			/// are shared references. Any code holding one of them can still change its contents,
			/// and the snapshot will see that change.
			/// </summary>
			public Customization.CustomizedDiff diff { get; }
			public SimulationParameters parameters { get; }
			public UtilFs.Collections.TypedIndexArray<SimulationEvent> events { get; }
			public int firstGoEventIdx { get; }
			public int numGoEvents { get; }
			public ValueTuple<int, ScheduleRevisionBatch>[] scheduleRevisionEvents { get; }
			public UtilFs.Collections.TypedIndexArray<int[]> drivingPaths { get; }
			public DrivingPathsInterval[] drivingPathsSequence { get; }
			public PostprocessedDrivingPathsInterval[] postprocessedDrivingPathsSequence { get; }
			public HashSet<int> allDrivingPathActivities { get; }
			public ActivityStartedEvent[] syntheticActualStarts { get; }
			public ActivityFinishedEvent[] syntheticActualFinishes { get; }
			public int switchToSDAModeEventIdx { get; }
			public int switchToP6ModeEventIdx { get; }
			public int initialTargetFinish { get; }
			public int targetFinishAfterGo { get; }
			public int targetFinishAfterReturningToP6 { get; }
			public int finalTargetFinish { get; }
			public int totalNumRevisions { get; }
			public int revisionImpact { get; }
			public int maxProjectFinish { get; }
			public int maxActivityFloat { get; }
			public DurationConsumptionInterval[] consumptionIntervals { get; }
			public OutOfSequenceDurationConsumptionInstant[] oosConsumptionInstants { get; }
			public Primavera.Scheduling.StableOnFinishMinuteSwitchback[] oosSwitchbackInstants { get; }

			/// <summary>
			/// Returns the F# "%+A" rendering of this instance instead of the default type name.
			/// </summary>
			public override string ToString()
			{
				// The type arguments make the format take one DiffSimulation and return a string,
				// matching the single %+A placeholder.
				var format =
					new PrintfFormat<FSharpFunc<DiffSimulation, string>, Unit, string, string, DiffSimulation>("%+A");
				// PrintFormatToString turns the format into a function, and Invoke applies it to
				// this instance.
				return ExtraTopLevelOperators.PrintFormatToString(format).Invoke(this);
			}
		}
	}
}
