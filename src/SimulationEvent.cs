/*
 * Gives four simulation record types value semantics: SimulationEvent,
 * DurationConsumptionInterval, OutOfSequenceDurationConsumptionInstant and DrivingPathsInterval
 * each order, compare and hash their fields, while PostprocessedDrivingPathsInterval holds
 * readonly fields, four of them behind getters. Every CompareTo walks the fields in declaration
 * order and returns at the first one that differs. Numbers are compared with the sign form (a > b)
 * - (a < b); arrays, options and event details go through FSharp.Core's generic comparer or the
 * caller's comparer. Hashes fold the same fields in reverse through a shared add-and-shift step,
 * and each Equals tests the same fields its hash folds. The comparer-taking overloads serve
 * structural collections, and the parameterless ones plug in FSharp.Core defaults.
 */
using Da.Shared;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using System;
namespace Da{
public static partial class Simulation{
public sealed partial class SimulationEvent : System.IEquatable<SimulationEvent>, System.Collections.IStructuralEquatable, System.IComparable<SimulationEvent>, System.IComparable, System.Collections.IStructuralComparable{
  /// <summary>
  /// Casts and hands off to the typed CompareTo overload; a non-null argument of another type
  /// throws InvalidCastException before any field is read.
  /// </summary>
  public int CompareTo(object obj) {
    return this.CompareTo((Simulation.SimulationEvent) obj);
  }

  /// <summary>
  /// Orders by idx, then start, finish and targetFinishDelta, and only when all four ints tie, by detail with the
  /// supplied comparer. Reordering these steps changes how sorted event lists come out. A non-null
  /// argument of another type throws InvalidCastException.
  /// </summary>
  public int CompareTo(object obj, System.Collections.IComparer comp) {
    var o = (Simulation.SimulationEvent) obj;
    if (this != null) {
      if ((Simulation.SimulationEvent)obj != null) {
        int num1;
        int num2 = this.idx;
        int num3 = o.idx;
        // Gives -1, 0 or 1 from two comparisons instead of subtracting, which could overflow: idx
        // 3 against 7 gives 0 - 1 = -1, while int.MinValue - 1 would wrap to a large positive
        // number and invert the order.
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        // Any non-zero sign ends the walk, so start is only consulted when idx ties.
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        // The num locals are reused from step to step: num3 now holds this.start and num2 receives
        // the start sign, so each step's result lands in a different variable.
        num3 = this.start;
        int num4 = o.start;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        // finish breaks ties on idx and start: two events at idx 1 and start 10 with finishes 12
        // and 15 give -1.
        num4 = this.finish;
        int num5 = o.finish;
        num3 = (num4 > num5 ? 1 : 0) - (num4 < num5 ? 1 : 0);
        if (num3 < 0) {
          return num3;
        }
        if (num3 > 0) {
          return num3;
        }
        // targetFinishDelta is the last int key; events equal on idx, start and finish but with
        // deltas 2 and 5 order by delta, giving -1.
        num5 = this.targetFinishDelta;
        int num6 = o.targetFinishDelta;
        num4 = (num5 > num6 ? 1 : 0) - (num5 < num6 ? 1 : 0);
        if (num4 < 0) {
          return num4;
        }
        if (num4 > 0) {
          return num4;
        }
        Simulation.SimulationEventDetail detail = this.detail;
        Simulation.SimulationEventDetail obj1 = o.detail;
        // Only here, after all four ints tie, is detail compared, and through the caller's
        // comparer rather than a fixed one, so the comparer passed in decides how details order.
        return detail.CompareTo((object) obj1, comp);
      }
      // Reached when obj is null while the receiver is not, so any event sorts after null.
      return 1;
    }
    // With a null receiver, a non-null argument ranks higher (-1) and two nulls tie at 0.
    if ((Simulation.SimulationEvent)obj != null) {
      return -1;
    }
    return 0;
  }

  /// <summary>
  /// Hashes the same five fields that Equals compares, so equal events always hash alike; a field
  /// added to one must be added to the other. Fields fold in reverse: detail first, idx last.
  /// </summary>
  public int GetHashCode(System.Collections.IEqualityComparer comp) {
    if (this != null) {
      int num = 0;
      // Starting from 0 the shift terms vanish, so this first step is just the constant plus the
      // hash of detail. Each later step adds the running value shifted left 6 and right 2 to the next
      // field.
      num = -1640531527 + ((this.detail).GetHashCode(comp) + ((num << 6) + (num >> 2)));
      // Worked step: if num were 4 after detail, the shift terms give 4 << 6 = 256 plus 4 >> 2 =
      // 1, so this line yields the constant plus targetFinishDelta plus 257.
      num = -1640531527 + (this.targetFinishDelta + ((num << 6) + (num >> 2)));
      num = -1640531527 + (this.finish + ((num << 6) + (num >> 2)));
      num = -1640531527 + (this.start + ((num << 6) + (num >> 2)));
      // idx folds last and so gets the least mixing; changing the fold order changes every hash
      // value while leaving equality as it is.
      num = -1640531527 + (this.idx + ((num << 6) + (num >> 2)));
      return num;
    }
    return 0;
  }

  public sealed override int GetHashCode() {
    // Supplies FSharp.Core's generic equality comparer, so the plain hash matches the comparer
    // overload whenever callers pass that same comparer.
    return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
  }

  /// <summary>
  /// Arguments that are not a SimulationEvent, null included, give false. The ints are tested first
  /// and detail last, through comp.
  /// </summary>
  public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
    if (this != null) {
      Simulation.SimulationEvent simulationEvent;
      // The as-cast yields null for a null argument and for any other type, so both reach the
      // false return at the end of this branch.
      if ((object) (simulationEvent = obj as Simulation.SimulationEvent) != null) {
        if (this.idx == simulationEvent.idx) {
          if (this.start == simulationEvent.start) {
            if (this.finish == simulationEvent.finish) {
              if (this.targetFinishDelta == simulationEvent.targetFinishDelta) {
                Simulation.SimulationEventDetail detail = this.detail;
                Simulation.SimulationEventDetail obj1 = simulationEvent.detail;
                // The four int checks run first and stop at the first mismatch; detail is tested
                // last and through comp, just as the comparer hash overload hashes detail with
                // comp.
                return detail.Equals((object) obj1, comp);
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
    // Reached only with a null receiver: the result is true just when obj is null as well.
    return !((object) obj != null);
  }

  /// <summary>
  /// Tags 4 and 5 of detail are not progress related. Every other tag falls to the default, so a newly
  /// added case counts as progress related unless listed here.
  /// </summary>
  public bool IsProgressRelated{
    get {
      switch (this.detail.Tag) {
        case 4:
        case 5: return false;
        default: return true;
      }
    }
  }

  /// <summary>
  /// Same field order as the comparer overload, but detail uses its own Equals rather than a passed
  /// comparer. A null argument gives false.
  /// </summary>
  public bool Equals(Simulation.SimulationEvent obj) {
    if (this != null) {
      if (obj != null) {
        if (this.idx == obj.idx) {
          if (this.start == obj.start) {
            if (this.finish == obj.finish) {
              if (this.targetFinishDelta == obj.targetFinishDelta) {
                // Here the detail's own Equals decides, with no comparer handed to it.
                return this.detail.Equals(obj.detail);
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
    // Same null rule as the comparer overload: a null receiver equals only null.
    return !((object) obj != null);
  }

  public sealed override bool Equals(object obj) {
    Simulation.SimulationEvent simulationEvent;
    if ((object) (simulationEvent = obj as Simulation.SimulationEvent) != null) {
      // A boxed SimulationEvent goes on to the typed overload; null and other types give false
      // without calling it.
      return this.Equals(simulationEvent);
    }
    return false;
  }
}


/// <summary>
/// Readonly struct of a start, a finish and an array of activity ids; only the array reference is
/// held, so whoever holds that array can change its contents and with them this value's equality,
/// ordering and hash.
/// </summary>
[Serializable]
[Microsoft.FSharp.Core.Struct]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public readonly struct DurationConsumptionInterval : System.IEquatable<Simulation.DurationConsumptionInterval>, System.Collections.IStructuralEquatable, System.IComparable<Simulation.DurationConsumptionInterval>, System.IComparable, System.Collections.IStructuralComparable{
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.DurationConsumptionInterval))]
    public DurationConsumptionInterval(int start, int finish, int[] activityIds){
          this._start = start;
          this._finish = finish;
          this._activityIds = activityIds;
    }
    
    /// <summary>Start of the interval.</summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int start{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._start;
      }
    }
    
    
    /// <summary>End of the interval.</summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public int finish{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._finish;
      }
    }
    
    
    /// <summary>
    /// Returns the stored array itself rather than a copy.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public int[] activityIds{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._activityIds;
      }
    }
    
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _start;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _finish;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int[] _activityIds;
    public override string ToString() {
        // Formats the whole struct with FSharp.Core's "%+A" structured printing, so the text
        // follows the record's fields rather than a hand-written layout.
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Simulation.DurationConsumptionInterval,string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Simulation.DurationConsumptionInterval,string>,Microsoft.FSharp.Core.Unit,string,string>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders by start, then finish, and only when both tie compares the arrays by content through
    /// FSharp.Core's generic comparer; two distinct arrays holding the same ids compare as 0.
    /// </summary>
    public int CompareTo(Simulation.DurationConsumptionInterval obj) {
        int num1;
        int num2 = this._start;
        int num3 = obj._start;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num3 = this._finish;
        int num4 = obj._finish;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this._activityIds, obj._activityIds);
    }


    /// <summary>
    /// Unboxes and repeats the typed ordering; a null argument throws NullReferenceException and a
    /// boxed value of another type throws InvalidCastException.
    /// </summary>
    public int CompareTo(object obj) {
        var other = (Simulation.DurationConsumptionInterval) obj;
        int num1;
        int num2 = this._start;
        int num3 = other._start;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num3 = this._finish;
        int num4 = other._finish;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, this._activityIds, other._activityIds);
    }

    /// <summary>
    /// Same start, finish and array order as the typed overload, but the array step uses the
    /// caller's comparer, so a structural collection's comparer decides how the id lists compare.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp) {
        var other = (Simulation.DurationConsumptionInterval) obj;
        int num1;
        int num2 = this._start;
        int num3 = other._start;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num3 = this._finish;
        int num4 = other._finish;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        // The caller's comparer is used for the array only; start and finish are always plain int
        // comparisons.
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<int[]>(comp, this._activityIds, other._activityIds);
    }


    public int GetHashCode(System.Collections.IEqualityComparer comp) {
        int num = 0;
        // The array is hashed by content through comp, so equal id lists held in separate arrays
        // hash alike, as Equals needs; start folds last.
        num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int[]>(comp, this._activityIds) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._finish + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._start + ((num << 6) + (num >> 2)));
        return num;
    }

    
    /// <summary>
    /// Passes FSharp.Core's generic equality comparer on, so the array is hashed by its elements.
    /// </summary>
    public override int GetHashCode() {
        return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }


    

    /// <summary>
    /// A null or non-interval argument gives false before unboxing, so this overload does not throw
    /// on type.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (!(obj is Simulation.DurationConsumptionInterval))
          return false;
        Simulation.DurationConsumptionInterval durationConsumptionInterval = (Simulation.DurationConsumptionInterval) obj;
        if (this._start != durationConsumptionInterval._start)
          return false;
        if (this._finish != durationConsumptionInterval._finish)
          return false;
        // The arrays count as equal when comp judges them so; under FSharp.Core's structural
        // comparer that means the same length and equal elements.
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int[]>(comp, this._activityIds, durationConsumptionInterval._activityIds);
    }

    public bool Equals(Simulation.DurationConsumptionInterval obj) {
        if (this._start != obj._start)
          return false;
        if (this._finish != obj._finish)
          return false;
        // Structural equality on the arrays: [1, 2] and a separate [1, 2] are equal, so which
        // array instance is held does not matter.
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int[]>(this._activityIds, obj._activityIds);
    }


    
    /// <summary>
    /// Unboxes only after the type test, so null and other types give false.
    /// </summary>
    public override bool Equals(object obj) {
        if (!(obj is Simulation.DurationConsumptionInterval))
          return false;
        return this.Equals((Simulation.DurationConsumptionInterval) obj);
    }

}


/// <summary>
/// Readonly struct of an instant, an activity id and a short progressAmount, ordered by instant,
/// then activity, then progressAmount; every field is numeric, so each comparer overload gives the
/// same order.
/// </summary>
[Serializable]
[Microsoft.FSharp.Core.Struct]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public readonly struct OutOfSequenceDurationConsumptionInstant : System.IEquatable<Simulation.OutOfSequenceDurationConsumptionInstant>, System.Collections.IStructuralEquatable, System.IComparable<Simulation.OutOfSequenceDurationConsumptionInstant>, System.IComparable, System.Collections.IStructuralComparable{
    /// <summary>
    /// Stores all three arguments unchecked; progressAmount is a short, so callers must narrow
    /// larger amounts before constructing.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.OutOfSequenceDurationConsumptionInstant))]
    public OutOfSequenceDurationConsumptionInstant(int instant, int activity, short progressAmount){
          this._instant = instant;
          this._activity = activity;
          this._progressAmount = progressAmount;
    }
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int instant{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._instant;
      }
    }
    
    
    /// <summary>Id of the activity.</summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public int activity{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._activity;
      }
    }
    
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public short progressAmount{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._progressAmount;
      }
    }
    
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _instant;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _activity;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly short _progressAmount;
    public override string ToString() {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Simulation.OutOfSequenceDurationConsumptionInstant,string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Simulation.OutOfSequenceDurationConsumptionInstant,string>,Microsoft.FSharp.Core.Unit,string,string>("%+A")).Invoke(this);
    }
    public int CompareTo(Simulation.OutOfSequenceDurationConsumptionInstant obj) {
        int num1;
        int num2 = this._instant;
        int num3 = obj._instant;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        // activity only matters among entries whose instants tie: two entries at instant 5 with
        // activities 2 and 9 give -1.
        num3 = this._activity;
        int num4 = obj._activity;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        short num5 = this._progressAmount;
        short num6 = obj._progressAmount;
        // progressAmount is compared as a short with the same sign form: 3 against -2 gives 1 - 0
        // = 1.
        return (num5 > num6 ? 1 : 0) - (num5 < num6 ? 1 : 0);
    }


    /// <summary>
    /// Unboxing throws NullReferenceException on null and InvalidCastException on another type; the
    /// ordering then matches the typed overload.
    /// </summary>
    public int CompareTo(object obj) {
        var other = (Simulation.OutOfSequenceDurationConsumptionInstant) obj;
        int num1;
        int num2 = this._instant;
        int num3 = other._instant;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num3 = this._activity;
        int num4 = other._activity;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        short num5 = this._progressAmount;
        short num6 = other._progressAmount;
        return (num5 > num6 ? 1 : 0) - (num5 < num6 ? 1 : 0);
    }

    public int CompareTo(object obj, System.Collections.IComparer comp) {
        var other = (Simulation.OutOfSequenceDurationConsumptionInstant) obj;
        int num1;
        int num2 = this._instant;
        int num3 = other._instant;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num3 = this._activity;
        int num4 = other._activity;
        num2 = (num3 > num4 ? 1 : 0) - (num3 < num4 ? 1 : 0);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        short num5 = this._progressAmount;
        short num6 = other._progressAmount;
        return (num5 > num6 ? 1 : 0) - (num5 < num6 ? 1 : 0);
    }


    public int GetHashCode(System.Collections.IEqualityComparer comp) {
        int num = 0;
        int x = -1640531527;
        short y = this._progressAmount;
        // The short fills both halves of an int: its 16 bits go unsigned into the low half and
        // shifted into the high half, so 1 becomes 1 | 65536 = 65537, and -1 becomes 0xFFFF |
        // 0xFFFF0000, all bits set, which is -1.
        num = x + (((int) (ushort) y | (int) y << 16) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._activity + ((num << 6) + (num >> 2)));
        // instant folds last, after activity, reversing the compare order.
        num = -1640531527 + (this._instant + ((num << 6) + (num >> 2)));
        return num;
    }

    
    public override int GetHashCode() {
        return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }


    

    /// <summary>
    /// The type test comes first, so null or another type gives false; the three numeric fields are
    /// then checked with ==.
    /// </summary>
    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (!(obj is Simulation.OutOfSequenceDurationConsumptionInstant))
          return false;
        Simulation.OutOfSequenceDurationConsumptionInstant consumptionInstant = (Simulation.OutOfSequenceDurationConsumptionInstant) obj;
        if (this._instant != consumptionInstant._instant)
          return false;
        if (this._activity != consumptionInstant._activity)
          return false;
        return this._progressAmount == consumptionInstant._progressAmount;
    }

    public bool Equals(Simulation.OutOfSequenceDurationConsumptionInstant obj) {
        if (this._instant != obj._instant)
          return false;
        if (this._activity != obj._activity)
          return false;
        return this._progressAmount == obj._progressAmount;
    }


    public override bool Equals(object obj) {
        if (!(obj is Simulation.OutOfSequenceDurationConsumptionInstant))
          return false;
        return this.Equals((Simulation.OutOfSequenceDurationConsumptionInstant) obj);
    }

}


/// <summary>
/// Readonly struct of a paths id and two optional event indexes; the getters rename the fields,
/// with pathsId reading _paths, lowerBoundEventId_dataDate reading _firstEventIdx and
/// upperBoundEventId_dataDate reading _lastEventIdx, while the constructor and every comparison use
/// the field names.
/// </summary>
[Serializable]
[Microsoft.FSharp.Core.Struct]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public readonly struct DrivingPathsInterval : System.IEquatable<Simulation.DrivingPathsInterval>, System.Collections.IStructuralEquatable, System.IComparable<Simulation.DrivingPathsInterval>, System.IComparable, System.Collections.IStructuralComparable{
    /// <summary>
    /// ValueNone for either index is stored as is, and no relation between the two indexes is
    /// enforced.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties|System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.DrivingPathsInterval))]
    public DrivingPathsInterval(int paths, Microsoft.FSharp.Core.FSharpValueOption<int> firstEventIdx, Microsoft.FSharp.Core.FSharpValueOption<int> lastEventIdx){
          this._paths = paths;
          this._firstEventIdx = firstEventIdx;
          this._lastEventIdx = lastEventIdx;
    }
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int pathsId{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._paths;
      }
    }
    
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public Microsoft.FSharp.Core.FSharpValueOption<int> lowerBoundEventId_dataDate{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._firstEventIdx;
      }
    }
    
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public Microsoft.FSharp.Core.FSharpValueOption<int> upperBoundEventId_dataDate{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._lastEventIdx;
      }
    }
    
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _paths;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> _firstEventIdx;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> _lastEventIdx;
    public override string ToString() {
        return Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Simulation.DrivingPathsInterval,string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<Simulation.DrivingPathsInterval,string>,Microsoft.FSharp.Core.Unit,string,string>("%+A")).Invoke(this);
    }
    /// <summary>
    /// Orders by paths, then firstEventIdx, then lastEventIdx; the options compare through
    /// FSharp.Core's generic comparer, where ValueNone sorts before any ValueSome and two ValueSome
    /// values compare by their ints.
    /// </summary>
    public int CompareTo(Simulation.DrivingPathsInterval obj) {
        int num1;
        System.Collections.IComparer comp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        int num2 = this._paths;
        int num3 = obj._paths;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        comp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        Microsoft.FSharp.Core.FSharpValueOption<int> n = this._firstEventIdx;
        Microsoft.FSharp.Core.FSharpValueOption<int> obj1 = obj._firstEventIdx;
        num2 = n.CompareTo((object) obj1, comp);
        if (num2 < 0) {
          return num2;
        }
        if (num2 > 0) {
          return num2;
        }
        comp = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
        n = this._lastEventIdx;
        Microsoft.FSharp.Core.FSharpValueOption<int> obj2 = obj._lastEventIdx;
        return n.CompareTo((object) obj2, comp);
    }


    /// <summary>
    /// Same ordering as the typed overload, always through FSharp.Core's generic comparer; unboxing
    /// throws on null or on a boxed value of another type.
    /// </summary>
    public int CompareTo(object obj) {
        var other = (Simulation.DrivingPathsInterval) obj;
        int num1;
        int num2 = this._paths;
        int num3 = other._paths;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        num1 = this._firstEventIdx.CompareTo((object) other._firstEventIdx, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        return this._lastEventIdx.CompareTo((object) other._lastEventIdx, Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer);
    }

    /// <summary>
    /// paths is compared as a plain int, while both option comparisons below use the caller's
    /// comparer.
    /// </summary>
    public int CompareTo(object obj, System.Collections.IComparer comp) {
        var other = (Simulation.DrivingPathsInterval) obj;
        int num1;
        int num2 = this._paths;
        int num3 = other._paths;
        num1 = (num2 > num3 ? 1 : 0) - (num2 < num3 ? 1 : 0);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        // Unlike the other two overloads, the options here go through comp, so a custom comparer
        // can change how option values order.
        num1 = this._firstEventIdx.CompareTo((object) other._firstEventIdx, comp);
        if (num1 < 0) {
          return num1;
        }
        if (num1 > 0) {
          return num1;
        }
        return this._lastEventIdx.CompareTo((object) other._lastEventIdx, comp);
    }


    /// <summary>
    /// Folds lastEventIdx, firstEventIdx and paths in that order, the same mixing as the other
    /// types. Equal values always hash alike.
    /// </summary>
    public int GetHashCode(System.Collections.IEqualityComparer comp) {
        int num = 0;
        num = -1640531527 + (this._lastEventIdx.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._firstEventIdx.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this._paths + ((num << 6) + (num >> 2)));
        return num;
    }

    
    /// <summary>
    /// Uses FSharp.Core's generic equality comparer for both options.
    /// </summary>
    public override int GetHashCode() {
        return this.GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
    }


    

    public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        if (!(obj is Simulation.DrivingPathsInterval))
          return false;
        Simulation.DrivingPathsInterval drivingPathsInterval = (Simulation.DrivingPathsInterval) obj;
        if (this._paths != drivingPathsInterval._paths)
          return false;
        Microsoft.FSharp.Core.FSharpValueOption<int> fsharpValueOption1 = this._firstEventIdx;
        Microsoft.FSharp.Core.FSharpValueOption<int> fsharpValueOption2 = drivingPathsInterval._firstEventIdx;
        // The options are checked through comp only after paths matches; a paths mismatch returns
        // before they are touched.
        if (!fsharpValueOption1.Equals((object) fsharpValueOption2, comp))
          return false;
        fsharpValueOption1 = this._lastEventIdx;
        fsharpValueOption2 = drivingPathsInterval._lastEventIdx;
        return fsharpValueOption1.Equals((object) fsharpValueOption2, comp);
    }

    public bool Equals(Simulation.DrivingPathsInterval obj) {
        if (this._paths != obj._paths)
          return false;
        // Options are equal when both are ValueNone, or both are ValueSome with the same int;
        // ValueNone against ValueSome 0 is unequal.
        if (!Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(this._firstEventIdx, obj._firstEventIdx))
          return false;
        return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Microsoft.FSharp.Core.FSharpValueOption<int>>(this._lastEventIdx, obj._lastEventIdx);
    }


    
    /// <summary>
    /// Type test before unboxing, so null and other types give false.
    /// </summary>
    public override bool Equals(object obj) {
        if (!(obj is Simulation.DrivingPathsInterval))
          return false;
        return this.Equals((Simulation.DrivingPathsInterval) obj);
    }

}


[Serializable]
[Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
public sealed partial class PostprocessedDrivingPathsInterval : System.IEquatable<Simulation.PostprocessedDrivingPathsInterval>, System.Collections.IStructuralEquatable, System.IComparable<Simulation.PostprocessedDrivingPathsInterval>, System.IComparable, System.Collections.IStructuralComparable{
    /// <summary>
    /// drivingPathId reads the _paths field; the two index getters keep their field names.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public int drivingPathId{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._paths;
      }
    }
    
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public Microsoft.FSharp.Core.FSharpValueOption<int> firstEventIdx{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._firstEventIdx;
      }
    }
    
    
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public Microsoft.FSharp.Core.FSharpValueOption<int> lastEventIdx{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._lastEventIdx;
      }
    }
    
    
    /// <summary>
    /// startMinute reads _start, so a search for one name will not find the other.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public int startMinute{
      [System.Diagnostics.DebuggerNonUserCode]
      get{
            return this._start;
      }
    }
    
    /// <summary>
    /// All six backing fields are readonly, so once an instance is constructed its values never
    /// change.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _paths;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> _firstEventIdx;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> _lastEventIdx;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _start;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly int _finish;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal readonly bool _isFrozen;
}
}
}
