/*
 * Holds the report data for one schedule period and a two-case key that identifies a loaded report
 * section. Both give value-based equality, hashing and text formatting built on the F# core
 * library. PeriodData takes every value through its constructor and exposes only getters. Its
 * equality overloads compare all twenty-six fields, and its hash folds the same fields through one
 * mixing step. LoadedReportSection is either the shared ProjectOverview instance or a Period
 * carrying an int, and it orders, hashes and compares by a numeric tag first and then by that int.
 */
namespace Da.Report;

using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Da.Shared;
using Microsoft.FSharp.Core;

public static partial class Core {

    [Serializable]
    public sealed partial class PeriodData : IEquatable<PeriodData>, IStructuralEquatable {

        /// <summary>
        /// Takes every field value in one call and stores each argument unchanged, with no null or
        /// range checks. Arrays such as rangeFragments and drivingPaths are kept by reference, so
        /// later changes to the caller's arrays show through this instance and change its
        /// structural hash and equality.
        /// </summary>
        public PeriodData(
            int diffId,
            int reportSectionId,
            int periodNumber,
            DateTime periodStart,
            DateTime periodFinish,
            TextFragment[] rangeFragments,
            FSharpValueOption<string> targetActivityId,
            FSharpValueOption<string> nearCriticalThreshold,
            PushPullSummary progressPushPullSummary,
            PushPullSummary revisionPushPullSummary,
            PushPullSummary netPushPullSummary,
            double pushPullSummaryScalar,
            double progressImpactDays,
            double revisionImpactDays,
            double netImpactDays,
            DateTime targetFinishAtStart,
            DateTime targetFinishAtHalfStep,
            DateTime targetFinishAtFinish,
            int numScheduleRevisions,
            ProgressTableEntry[] progressTableEntries,
            int[] progressTableActivities,
            FullProgressTableEntry[] fullProgressTableEntries,
            PeriodSummaryDrivingPaths summaryDrivingPaths,
            DrivingPathInfo[] drivingPaths,
            ImpactChartData impactChartData,
            ReportDataVM vm
            ) {
            this.diffId = diffId;
            this.reportSectionId = reportSectionId;
            this.periodNumber = periodNumber;
            this.periodStart = periodStart;
            this.periodFinish = periodFinish;
            this.rangeFragments = rangeFragments;
            this.targetActivityId = targetActivityId;
            this.nearCriticalThreshold = nearCriticalThreshold;
            this.progressPushPullSummary = progressPushPullSummary;
            this.revisionPushPullSummary = revisionPushPullSummary;
            this.netPushPullSummary = netPushPullSummary;
            this.pushPullSummaryScalar = pushPullSummaryScalar;
            this.progressImpactDays = progressImpactDays;
            this.revisionImpactDays = revisionImpactDays;
            this.netImpactDays = netImpactDays;
            this.targetFinishAtStart = targetFinishAtStart;
            this.targetFinishAtHalfStep = targetFinishAtHalfStep;
            this.targetFinishAtFinish = targetFinishAtFinish;
            this.numScheduleRevisions = numScheduleRevisions;
            this.progressTableEntries = progressTableEntries;
            this.progressTableActivities = progressTableActivities;
            this.fullProgressTableEntries = fullProgressTableEntries;
            this.summaryDrivingPaths = summaryDrivingPaths;
            this.drivingPaths = drivingPaths;
            this.impactChartData = impactChartData;
            this.vm = vm;
        }

        /// <summary>
        /// Get-only and set once by the constructor, like the other members here, so the hash
        /// computed from it stays stable as long as callers leave the array contents alone.
        /// </summary>
        public FullProgressTableEntry[] fullProgressTableEntries {
            get;
        }

        public PeriodSummaryDrivingPaths summaryDrivingPaths {
            get;
        }

        public DrivingPathInfo[] drivingPaths {
            get;
        }

        public ImpactChartData impactChartData {
            get;
        }

        public ReportDataVM vm {
            get;
        }

        /// <summary>
        /// Renders the whole record through F# structured "%+A" formatting, so nested arrays and
        /// records are printed field by field rather than as a bare type name.
        /// </summary>
        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<PeriodData, string>>(
                new PrintfFormat<FSharpFunc<PeriodData, string>, Unit, string, string, PeriodData>("%+A")).Invoke(this);

        /// <summary>
        /// Mixes one value into a running hash: the previous hash shifted left by 6, plus the
        /// previous hash shifted right by 2, plus the value, plus a fixed constant. All of it wraps
        /// on overflow under C#'s default unchecked arithmetic. For example, hashed 0 and value 7
        /// give -1640531527 + 7 = -1640531520.
        /// </summary>
        private static int CombineHash(int hashed, int value) =>
            -1640531527 + (value + ((hashed << 6) + (hashed >> 2)));

        /// <summary>
        /// Folds the fields in reverse constructor order, from vm down to diffId, and because each
        /// step feeds the next, reordering any line changes every resulting hash. Nested records
        /// use their own comparer overload, while arrays, dates and doubles go through the F#
        /// generic hash with the same comparer, so arrays are hashed by their elements rather than
        /// by reference.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            var hashed = 0;
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, vm));
            hashed = CombineHash(hashed, impactChartData.GetHashCode(comp));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, drivingPaths));
            hashed = CombineHash(hashed, summaryDrivingPaths.GetHashCode(comp));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, fullProgressTableEntries));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, progressTableActivities));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, progressTableEntries));
            // Ints are mixed in directly as their own hash value, with no extra hashing call.
            hashed = CombineHash(hashed, numScheduleRevisions);
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, targetFinishAtFinish));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, targetFinishAtHalfStep));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, targetFinishAtStart));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, netImpactDays));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, revisionImpactDays));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, progressImpactDays));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, pushPullSummaryScalar));
            hashed = CombineHash(hashed, netPushPullSummary.GetHashCode(comp));
            hashed = CombineHash(hashed, revisionPushPullSummary.GetHashCode(comp));
            hashed = CombineHash(hashed, progressPushPullSummary.GetHashCode(comp));
            // nearCriticalThreshold and targetActivityId are value options, so they hash through
            // their own comparer overload with no null reference to guard against.
            hashed = CombineHash(hashed, nearCriticalThreshold.GetHashCode(comp));
            hashed = CombineHash(hashed, targetActivityId.GetHashCode(comp));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, rangeFragments));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, periodFinish));
            hashed = CombineHash(hashed, LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, periodStart));
            hashed = CombineHash(hashed, periodNumber);
            hashed = CombineHash(hashed, reportSectionId);
            hashed = CombineHash(hashed, diffId);
            return hashed;
        }

        /// <summary>
        /// Uses the F# generic equality comparer, which hashes array elements structurally, so two
        /// instances built from equal but distinct arrays hash alike, in step with Equals.
        /// </summary>
        public sealed override int GetHashCode() =>
            GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Comparer-aware equality reached through IStructuralEquatable, where any argument that is
        /// not a PeriodData, including null, returns false. The ints come first in the &amp;&amp;
        /// chain, so a differing id stops the check before any array is walked. Doubles here use
        /// ==, so a NaN in any impact field makes an instance unequal even to itself under this
        /// overload.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            if (obj is not PeriodData y)
                return false;
            // DateTime.Equals compares tick counts only, so two dates with the same ticks but a
            // different Kind count as equal.
            return diffId == y.diffId
                && reportSectionId == y.reportSectionId
                && periodNumber == y.periodNumber
                && DateTime.Equals(periodStart, y.periodStart)
                && DateTime.Equals(periodFinish, y.periodFinish)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, rangeFragments, y.rangeFragments)
                && targetActivityId.Equals(y.targetActivityId, comp)
                && nearCriticalThreshold.Equals(y.nearCriticalThreshold, comp)
                && progressPushPullSummary.Equals(y.progressPushPullSummary, comp)
                && revisionPushPullSummary.Equals(y.revisionPushPullSummary, comp)
                && netPushPullSummary.Equals(y.netPushPullSummary, comp)
                && pushPullSummaryScalar == y.pushPullSummaryScalar
                && progressImpactDays == y.progressImpactDays
                && revisionImpactDays == y.revisionImpactDays
                && netImpactDays == y.netImpactDays
                && DateTime.Equals(targetFinishAtStart, y.targetFinishAtStart)
                && DateTime.Equals(targetFinishAtHalfStep, y.targetFinishAtHalfStep)
                && DateTime.Equals(targetFinishAtFinish, y.targetFinishAtFinish)
                && numScheduleRevisions == y.numScheduleRevisions
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, progressTableEntries, y.progressTableEntries)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, progressTableActivities, y.progressTableActivities)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, fullProgressTableEntries, y.fullProgressTableEntries)
                && summaryDrivingPaths.Equals(y.summaryDrivingPaths, comp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, drivingPaths, y.drivingPaths)
                && impactChartData.Equals(y.impactChartData, comp)
                && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, vm, y.vm);
        }

        /// <summary>
        /// The four Has… properties split on whether progressImpactDays and revisionImpactDays are
        /// zero, so exactly one of them is true for any instance, and netImpactDays plays no part.
        /// For example, progress 3 and revision 0 make only HasOnlyProgressImpact true. A NaN
        /// counts as nonzero, since NaN != 0 is true.
        /// </summary>
        public bool HasOnlyProgressImpact =>
            this.progressImpactDays != 0 && this.revisionImpactDays == 0;

        public bool HasOnlyRevisionImpact =>
            this.progressImpactDays == 0 && this.revisionImpactDays != 0;

        public bool HasBothProgressAndRevisionImpact =>
            this.progressImpactDays != 0 && this.revisionImpactDays != 0;

        public bool HasNeitherProgressNorRevisionImpact =>
            this.progressImpactDays == 0 && this.revisionImpactDays == 0;

        /// <summary>
        /// Typed equality behind IEquatable, checking the same fields in the same order as the
        /// comparer overload. It uses F# ER equality for arrays and options and double.Equals for
        /// doubles, so NaN equals NaN here, unlike under the comparer overload.
        /// </summary>
        public bool Equals(PeriodData obj) {
            if (obj is null)
                return false;
            return diffId == obj.diffId
                && reportSectionId == obj.reportSectionId
                && periodNumber == obj.periodNumber
                && DateTime.Equals(periodStart, obj.periodStart)
                && DateTime.Equals(periodFinish, obj.periodFinish)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(rangeFragments, obj.rangeFragments)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(targetActivityId, obj.targetActivityId)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(nearCriticalThreshold, obj.nearCriticalThreshold)
                && progressPushPullSummary.Equals(obj.progressPushPullSummary)
                && revisionPushPullSummary.Equals(obj.revisionPushPullSummary)
                && netPushPullSummary.Equals(obj.netPushPullSummary)
                && pushPullSummaryScalar.Equals(obj.pushPullSummaryScalar)
                && progressImpactDays.Equals(obj.progressImpactDays)
                && revisionImpactDays.Equals(obj.revisionImpactDays)
                && netImpactDays.Equals(obj.netImpactDays)
                && DateTime.Equals(targetFinishAtStart, obj.targetFinishAtStart)
                && DateTime.Equals(targetFinishAtHalfStep, obj.targetFinishAtHalfStep)
                && DateTime.Equals(targetFinishAtFinish, obj.targetFinishAtFinish)
                && numScheduleRevisions == obj.numScheduleRevisions
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(progressTableEntries, obj.progressTableEntries)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(progressTableActivities, obj.progressTableActivities)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(fullProgressTableEntries, obj.fullProgressTableEntries)
                && summaryDrivingPaths.Equals(obj.summaryDrivingPaths)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(drivingPaths, obj.drivingPaths)
                && impactChartData.Equals(obj.impactChartData)
                && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(vm, obj.vm);
        }

        /// <summary>
        /// Routes object equality to the typed overload, so a null or differently typed argument
        /// fails the pattern and yields false.
        /// </summary>
        public sealed override bool Equals(object obj) =>
            obj is PeriodData data && Equals(data);
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract partial class LoadedReportSection : IEquatable<LoadedReportSection>, IStructuralEquatable, IComparable<LoadedReportSection>, IComparable, IStructuralComparable {
        /// <summary>
        /// The single ProjectOverview instance, created once when the type initialises and returned
        /// on every ProjectOverview read, so all overview values share one reference.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly LoadedReportSection _unique_ProjectOverview = new _ProjectOverview();

        /// <summary>
        /// Internal, so code in other assemblies cannot add cases and obtains values only through
        /// ProjectOverview and NewPeriod.
        /// </summary>
        [DebuggerNonUserCode]
        internal LoadedReportSection() {
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static LoadedReportSection ProjectOverview {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            get {
                return _unique_ProjectOverview;
            }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsProjectOverview {
            [DebuggerNonUserCode]
            get {
                return this is LoadedReportSection._ProjectOverview;
            }
        }

        /// <summary>
        /// Builds a fresh Period on each call. Two calls with the same int give distinct objects
        /// that are still equal and hash alike, because equality and hashing go by the item.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        public static LoadedReportSection NewPeriod(
            int item
        ) =>
            new LoadedReportSection.Period(item);

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsPeriod {
            [DebuggerNonUserCode]
            get {
                return this is LoadedReportSection.Period;
            }
        }

        /// <summary>
        /// Numbers the cases for ordering: Period is 1 and any non-Period instance is 0, so
        /// ProjectOverview sorts before every Period.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag {
            [DebuggerNonUserCode]
            get {
                return this is LoadedReportSection.Period ? 1 : 0;
            }
        }

        /// <summary>
        /// Supplies the text that the DebuggerDisplay attribute on the class shows, and the nq
        /// option there drops the surrounding quotes.
        /// </summary>
        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LoadedReportSection, string>>(
                new PrintfFormat<FSharpFunc<LoadedReportSection, string>, Unit, string, string, LoadedReportSection>("%+0.8A")).Invoke(this);

        public override string ToString() =>
            ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<LoadedReportSection, string>>(
                new PrintfFormat<FSharpFunc<LoadedReportSection, string>, Unit, string, string, LoadedReportSection>("%+A")).Invoke(this);

        /// <summary>
        /// A null argument returns 1, so null sorts first. Otherwise values order by Tag, and two
        /// Periods order by item. A tag difference of overview against Period gives 0 - 1 = -1.
        /// Items are compared as (a &gt; b) - (a &lt; b), which yields only -1, 0 or 1 and avoids
        /// the overflow that a subtraction such as int.MinValue - 1 would hit; items 3 and 7 give 0
        /// - 1 = -1.
        /// </summary>
        public int CompareTo(LoadedReportSection obj) {
            if (obj is null)
                return 1;
            var tag = this.Tag;
            var tag1 = obj.Tag;
            if (tag != tag1)
                return tag - tag1;
            if (this is LoadedReportSection.Period period) {
                // The cast cannot fail, because only a Period has tag 1, so equal tags mean obj is
                // also a Period.
                var objTyped = (LoadedReportSection.Period)obj;
                var index = period.item;
                var x = objTyped.item;
                return (index > x ? 1 : 0) - (index < x ? 1 : 0);
            }
            return 0;
        }

        /// <summary>
        /// A non-null argument of another type throws InvalidCastException from the cast, while
        /// null casts through and returns 1.
        /// </summary>
        public int CompareTo(object obj) =>
            CompareTo((LoadedReportSection)obj);

        /// <summary>
        /// Gives the same ordering as the typed overload, with the same cast rule for the argument.
        /// </summary>
        public int CompareTo(object obj, IComparer comp) {
            var objTyped = (LoadedReportSection)obj;
            if (objTyped is null)
                return 1;
            var tag = this.Tag;
            var tag1 = objTyped.Tag;
            if (tag != tag1)
                return tag - tag1;
            if (this is LoadedReportSection.Period period) {
                var x = (LoadedReportSection.Period)objTyped;
                var index = period.item;
                var x1 = x.item;
                return (index > x1 ? 1 : 0) - (index < x1 ? 1 : 0);
            }
            return 0;
        }

        /// <summary>
        /// The overview hashes to 0. A Period mixes its item into a starting value of 1 the same
        /// way PeriodData.CombineHash does, giving -1640531527 + item + 64; for item 5 that is
        /// -1640531458.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp) {
            if (this is LoadedReportSection.Period period) {
                var index = period.item;
                var num = 1;
                return -1640531527 + (index + ((num << 6) + (num >> 2)));
            }
            return 0;
        }

        public sealed override int GetHashCode() =>
            GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        /// <summary>
        /// Two values are equal when their tags match and, for Periods, their items match. A null
        /// argument or any other type gives false.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp) {
            if (obj is LoadedReportSection objTyped) {
                var tag = this.Tag;
                var tag1 = objTyped.Tag;
                return tag == tag1
                   && (this is not LoadedReportSection.Period period || period.item ==
                       ((LoadedReportSection.Period)objTyped).item);
            }
            return false;
        }
    }
}
