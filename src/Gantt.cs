/*
 * Defines Gantt option and error types as F# union and record classes that compare by their
 * contents, not by reference. BuiltInActivityFilter is a set of payload-free cases told apart only
 * by an integer tag, and that tag alone drives its ordering, hashing and equality.
 * FilterGroupSortOptions bundles a sort field and direction, a WBS grouping flag, filtering
 * switches and a set of active filters. HasCustomGroupOrSort reports whether those settings depart
 * from the default layout. ExportError lists export failures: three cases are shared instances,
 * and one, built through a factory, carries a schedule export error.
 */
#pragma warning disable 1182

namespace Da
{
  using System;
  using System.Collections;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Runtime.InteropServices;
  using Microsoft.FSharp.Core;
  using Da.Shared;
  using UtilFs.Collections;

  public static partial class Gantt
  {
    [CompilationMapping(SourceConstructFlags.SumType)]
    public sealed partial class BuiltInActivityFilter : IEquatable<BuiltInActivityFilter>, IStructuralEquatable, IComparable<BuiltInActivityFilter>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Returns the instance held in _unique_DrivingPathFromPeriod. The UnionCase number in the
      /// attribute is the number IsDrivingPathFromPeriod tests Tag against, so the two must change
      /// together.
      /// </summary>
      public static BuiltInActivityFilter DrivingPathFromPeriod
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
        get
        {
          return _unique_DrivingPathFromPeriod;
        }
      }

      public static BuiltInActivityFilter DrivingPathFromAllPeriods
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        get
        {
          return _unique_DrivingPathFromAllPeriods;
        }
      }

      public static BuiltInActivityFilter Critical
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        get
        {
          return _unique_Critical;
        }
      }

      public static BuiltInActivityFilter NearCritical
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        get
        {
          return _unique_NearCritical;
        }
      }

      public static BuiltInActivityFilter NonCritical
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
        get
        {
          return _unique_NonCritical;
        }
      }

      public static BuiltInActivityFilter Unstarted
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
        get
        {
          return _unique_Unstarted;
        }
      }

      public static BuiltInActivityFilter InProgress
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
        get
        {
          return _unique_InProgress;
        }
      }

      public static BuiltInActivityFilter Complete
      {
        [DebuggerNonUserCode]
        [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
        get
        {
          return _unique_Complete;
        }
      }

      /// <summary>
      /// Each Is property compares Tag to a fixed number that matches its case's UnionCase
      /// attribute. For example, a Critical value answers true only to IsCritical, because only
      /// that property tests Tag == 3.
      /// </summary>
      public bool IsDrivingPathFromPeriod
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      public bool IsDrivingPathFromAllPeriods
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      public bool IsCritical
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 3;
        }
      }

      public bool IsNearCritical
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 4;
        }
      }

      public bool IsNonCritical
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 5;
        }
      }

      public bool IsUnstarted
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 6;
        }
      }

      public bool IsInProgress
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 7;
        }
      }

      public bool IsComplete
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 8;
        }
      }

      /// <summary>
      /// The tag is the only data the shown members read for ordering, hashing and equality, so two
      /// values with the same tag are interchangeable.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      /// <summary>
      /// Text shown by the debugger, built with F#'s structured %A format and capped by the 0.8
      /// precision.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Formats with F#'s %+A, which prints the case name, for example "Critical".
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<BuiltInActivityFilter, string>, Unit, string, string>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Orders by tag and collapses any gap to -1 or 1. For example, Critical (3) against
      /// NearCritical (4) gives -1, and Complete (8) against Critical (3) gives 1. A non-null value
      /// against null gives 1, and equal tags fall through to 0.
      /// </summary>
      public int CompareTo(BuiltInActivityFilter obj)
      {
        int num = 0;
        if (this == null)
        {
          if (obj != null)
          {
            return -1;
          }
        }
        else
        {
          if (obj == null)
          {
            return 1;
          }
          int num2 = _tag;
          int num3 = obj._tag;
          if (num2 != num3)
          {
            return ((num2 >= num3) ? 1 : (-1));
          }
        }
        return num;
      }

      /// <summary>
      /// The explicit cast throws InvalidCastException when obj is some other type. Null passes
      /// through the cast as null and yields 1.
      /// </summary>
      public int CompareTo(object obj)
      {
        return CompareTo((BuiltInActivityFilter)obj);
      }

      /// <summary>
      /// Unlike the typed overload, this returns the raw tag difference instead of -1 or 1. For
      /// example, DrivingPathFromPeriod (1) against Complete (8) gives -7, so callers must test
      /// only the sign. The comparer argument is not used.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        var builtInActivityFilter = (BuiltInActivityFilter)obj;
        int num = 0;
        if (this == null)
        {
          if (builtInActivityFilter != null)
          {
            return -1;
          }
        }
        else
        {
          if (builtInActivityFilter == null)
          {
            return 1;
          }
          int num2 = _tag;
          int num3 = builtInActivityFilter._tag;
          if (num2 != num3)
          {
            return num2 - num3;
          }
        }
        return num;
      }

      /// <summary>
      /// The hash is the tag itself, and comp is ignored. For example, NonCritical hashes to 5.
      /// This keeps the hash consistent with the tag-only equality below.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int result = 0;
        if (this != null)
        {
          result = _tag;
        }
        return result;
      }

      /// <summary>
      /// Delegates with F#'s generic comparer, so both hash overloads give the same number.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Any obj that is not a BuiltInActivityFilter, null included, fails the type test and
      /// returns false. Otherwise the result is plain tag equality.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        if (!(obj is BuiltInActivityFilter))
        {
          return false;
        }
        int num = _tag;
        int num2 = ((BuiltInActivityFilter)obj)._tag;
        return num == num2;
      }

      public bool Equals(BuiltInActivityFilter obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        if (obj == null)
        {
          return false;
        }
        int num = _tag;
        int num2 = obj._tag;
        return num == num2;
      }

      /// <summary>
      /// The as cast turns objects of other types into null, which the typed Equals answers with
      /// false.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        return Equals(obj as BuiltInActivityFilter);
      }
    }

    /// <summary>
    /// Immutable options record: the six values are fixed by the constructor and have getters only.
    /// Equality and hashing each cover all six.
    /// </summary>
    [Serializable]
    public sealed class FilterGroupSortOptions : IEquatable<FilterGroupSortOptions>, IStructuralEquatable
    {
      /// <summary>
      /// Returns false only for the exact combination of WBS grouping, Activity_ID sort field and
      /// ascending order. For example, changing only sortAscending to false gives true. The three
      /// filter values play no part in this result.
      /// </summary>
      public bool HasCustomGroupOrSort
      {
        get
        {
          if (groupByWbs && sortField.Equals(ActivitySortField.Activity_ID) && sortAscending)
          {
            return false;
          }
          return true;
        }
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ActivitySortField sortField
      {
        [DebuggerNonUserCode]
        get;
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool sortAscending
      {
        [DebuggerNonUserCode]
        get;
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool groupByWbs
      {
        [DebuggerNonUserCode]
        get;
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool enableFiltering
      {
        [DebuggerNonUserCode]
        get;
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public bool mustMatchAllFilters
      {
        [DebuggerNonUserCode]
        get;
      }

      [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public ReadOnlyHashSet<BuiltInActivityFilter> activeFilters
      {
        [DebuggerNonUserCode]
        get;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FilterGroupSortOptions, string>, Unit, string, string>("%+A")).Invoke(this);
      }

      public int GetHashCode(IEqualityComparer comp)
      {
        int num = 0;
        if (this != null)
        {
          // Folds the fields into one hash in a fixed order, starting with activeFilters and
          // ending with sortField. Each step adds the constant, the field's hash and shifted
          // copies of the running value. On the first step num is 0, so the result is the constant
          // plus the hash of activeFilters. Reordering these lines changes every stored hash, and
          // any field added to Equals must be added here too.
          num = -1640531527 + LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, activeFilters) + ((num << 6) + (num >> 2));
          num = -1640531527 + (mustMatchAllFilters ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + (enableFiltering ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + (groupByWbs ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + (sortAscending ? 1 : 0) + ((num << 6) + (num >> 2));
          num = -1640531527 + sortField.GetHashCode(comp) + ((num << 6) + (num >> 2));
        }
        return num;
      }

      public sealed override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Checks the fields in turn and returns false at the first mismatch. sortField and
      /// activeFilters are compared through the supplied comparer, and the booleans with ==. An obj
      /// of another type returns false.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        if (obj is FilterGroupSortOptions)
        {
          ActivitySortField activitySortField = sortField;
          ActivitySortField activitySortField2 = ((FilterGroupSortOptions)obj).sortField;
          if (activitySortField.Equals(activitySortField2, comp))
          {
            if (sortAscending == ((FilterGroupSortOptions)obj).sortAscending)
            {
              if (groupByWbs == ((FilterGroupSortOptions)obj).groupByWbs)
              {
                if (enableFiltering == ((FilterGroupSortOptions)obj).enableFiltering)
                {
                  if (mustMatchAllFilters == ((FilterGroupSortOptions)obj).mustMatchAllFilters)
                  {
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, activeFilters, ((FilterGroupSortOptions)obj).activeFilters);
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }

      /// <summary>
      /// Compares the same five scalar fields as the comparer overload. It then compares
      /// activeFilters with F#'s ER generic equality instead of a caller-supplied comparer.
      /// </summary>
      public bool Equals(FilterGroupSortOptions obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        if (obj == null)
        {
          return false;
        }
        if (sortField.Equals(obj.sortField) && sortAscending == obj.sortAscending && groupByWbs == obj.groupByWbs && enableFiltering == obj.enableFiltering && mustMatchAllFilters == obj.mustMatchAllFilters)
        {
          return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(activeFilters, obj.activeFilters);
        }
        return false;
      }

      /// <summary>
      /// The as cast makes a non-FilterGroupSortOptions argument null, and the typed Equals returns
      /// false for that.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        return Equals(obj as FilterGroupSortOptions);
      }

      /// <summary>
      /// Stores each argument unchanged with no validation, so a null activeFilters is accepted
      /// here. It would only surface later, in hashing or equality.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(FilterGroupSortOptions))]
      public FilterGroupSortOptions(ActivitySortField sortField, bool sortAscending, bool groupByWbs, bool enableFiltering, bool mustMatchAllFilters, ReadOnlyHashSet<BuiltInActivityFilter> activeFilters)
      {
        this.sortField = sortField;
        this.sortAscending = sortAscending;
        this.groupByWbs = groupByWbs;
        this.enableFiltering = enableFiltering;
        this.mustMatchAllFilters = mustMatchAllFilters;
        this.activeFilters = activeFilters;
      }
    }

    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public partial class ExportError : IEquatable<ExportError>, IStructuralEquatable
    {
      /// <summary>
      /// Cases 0, 1 and 3 are created once in static initializers. Code that reads
      /// CouldNotCreateDirectory, DirectoryOverwriteScanFailed or Unknown gets the same object each
      /// time.
      /// </summary>
      public static ExportError CouldNotCreateDirectory { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get; } = new ExportError(0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// The constructor is internal and only records the tag. Code outside the assembly obtains
      /// values through the static case properties and NewScheduleExportFailed.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicNestedTypes | DynamicallyAccessedMemberTypes.NonPublicNestedTypes | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(ExportError))]
      [DebuggerNonUserCode]
      internal ExportError(int _tag)
      {
        this._tag = _tag;
      }

      public bool IsCouldNotCreateDirectory
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 0;
        }
      }

      public static ExportError DirectoryOverwriteScanFailed { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get; } = new ExportError(1);

      public bool IsDirectoryOverwriteScanFailed
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 1;
        }
      }

      /// <summary>
      /// Case 2 is the only case with a payload. Each call builds a new ScheduleExportFailed that
      /// wraps the given ExportScheduleError, rather than returning a shared instance.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static ExportError NewScheduleExportFailed(Primavera.XerOutput.ExportScheduleError item)
      {
        return new ScheduleExportFailed(item);
      }

      /// <summary>
      /// Depends on the ScheduleExportFailed object reporting tag 2, the number in the factory's
      /// UnionCase attribute.
      /// </summary>
      public bool IsScheduleExportFailed
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 2;
        }
      }

      public static ExportError Unknown { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get; } = new ExportError(3);

      public bool IsUnknown
      {
        [DebuggerNonUserCode]
        get
        {
          return Tag == 3;
        }
      }

      /// <summary>
      /// The Is properties test this tag, and it matches the numbers in the UnionCase attributes.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public int Tag
      {
        [DebuggerNonUserCode]
        get
        {
          return _tag;
        }
      }

      /// <summary>
      /// Debugger text for an ExportError, named by the DebuggerDisplay attribute on the class,
      /// using the %A format capped at 0.8.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExportError, string>, Unit, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Uses F#'s %+A layout, which prints the case name and, for ScheduleExportFailed, its
      /// wrapped error.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<ExportError, string>, Unit, string, string>("%+A")).Invoke(this);
      }
    }
  }
}

#pragma warning restore 1182
