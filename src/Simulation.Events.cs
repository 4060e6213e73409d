/*
 * Models simulation events as F#-style records and unions. SimulationEvent stores an index, start,
 * finish and targetFinishDelta, plus one SimulationEventDetail case. SimulationEventDetail has six
 * nested subclasses: StartJumps, FinishJumps, Recovery, Interval, Revision and
 * ForwardPassModeChangedTo. Each wraps a single payload and passes a fixed tag from 0 to 5 to the
 * base constructor. Equality matches tags first, then casts both sides to that case and compares
 * the payloads. SimulationEvent ordering compares its fields one by one in declaration order and
 * finishes with the detail.
 */
namespace Da
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;

  public static partial class Simulation
  {
    public abstract partial class SimulationEventDetail : IEquatable<SimulationEventDetail>, IStructuralEquatable, IComparable<SimulationEventDetail>, IComparable, IStructuralComparable
    {
      [Serializable]
      public class StartJumps : SimulationEventDetail
      {
        /// <summary>
        /// Payload of the StartJumps case; the constructor stores the caller's array reference as
        /// given.
        /// </summary>
        internal readonly Simulation.StartJump[] item;
        /// <summary>
        /// The constructor is internal, so the shown cases can only be built inside this assembly.
        /// Passing 0 to base sets the tag that Equals checks. DynamicDependency keeps
        /// SimulationEventDetail's fields and properties from being trimmed whenever this
        /// constructor is kept.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal StartJumps(Simulation.StartJump[] item) : base(0)
        {
          this.item = item;
        }
        /// <summary>
        /// Marks Item as field 0 of union case 0, which is the metadata F# reflection and printing
        /// read to rebuild the union shape.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
        public Simulation.StartJump[] Item { [DebuggerNonUserCode] get { return this.item; } }
      }
      [Serializable]
      public class FinishJumps : SimulationEventDetail
      {
        internal readonly Simulation.FinishJump[] item;
        /// <summary>
        /// Tag 1 identifies FinishJumps; Equals routes this tag to the FinishJump array comparison.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal FinishJumps(Simulation.FinishJump[] item) : base(1)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
        public Simulation.FinishJump[] Item { [DebuggerNonUserCode] get { return this.item; } }
      }
      [Serializable]
      public class Recovery : SimulationEventDetail
      {
        internal readonly Simulation.RecoveryDetails item;
        /// <summary>
        /// Tag 2 identifies Recovery; its payload is compared through its own comparer-aware
        /// Equals.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal Recovery(Simulation.RecoveryDetails item) : base(2)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
        public Simulation.RecoveryDetails Item { [DebuggerNonUserCode] get { return this.item; } }
      }
      [Serializable]
      public class Interval : SimulationEventDetail
      {
        internal readonly Simulation.ActivityInterval[] item;
        /// <summary>
        /// Tag 3 identifies Interval, whose ActivityInterval array is compared element by element.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal Interval(Simulation.ActivityInterval[] item) : base(3)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
        public Simulation.ActivityInterval[] Item { [DebuggerNonUserCode] get { return this.item; } }
      }
      [Serializable]
      public class Revision : SimulationEventDetail
      {
        internal readonly Simulation.ScheduleRevisionBatch item;
        /// <summary>
        /// Tag 4 identifies Revision, which carries one ScheduleRevisionBatch rather than an array.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal Revision(Simulation.ScheduleRevisionBatch item) : base(4)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
        public Simulation.ScheduleRevisionBatch Item { [DebuggerNonUserCode] get { return this.item; } }
      }
      [Serializable]
      public class ForwardPassModeChangedTo : SimulationEventDetail
      {
        internal readonly Primavera.Scheduling.ForwardPassMode item;
        /// <summary>
        /// Tag 5 identifies ForwardPassModeChangedTo, which holds a single ForwardPassMode value.
        /// </summary>
        [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEventDetail))]
        internal ForwardPassModeChangedTo(Primavera.Scheduling.ForwardPassMode item) : base(5)
        {
          this.item = item;
        }
        [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
        public Primavera.Scheduling.ForwardPassMode Item { [DebuggerNonUserCode] get { return this.item; } }
      }

      /// <summary>
      /// Structural equality that uses the supplied comparer. Returning false on a null or a
      /// differing tag before the switch guarantees that both casts in the chosen branch target the
      /// same subclass and cannot throw.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        SimulationEventDetail other = obj as SimulationEventDetail;
        if (other is null || this._tag != other._tag)
        {
          return false;
        }
        // Array payloads go through F# generic equality with comp, which compares lengths and then
        // elements. The other payloads delegate to their own Equals(object, comp).
        switch (this.Tag)
        {
          case 1:
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Simulation.FinishJump[]>(comp, ((FinishJumps)this).item, ((FinishJumps)other).item);
          case 2:
            return ((Recovery)this).item.Equals((object)((Recovery)other).item, comp);
          case 3:
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Simulation.ActivityInterval[]>(comp, ((Interval)this).item, ((Interval)other).item);
          case 4:
            return ((Revision)this).item.Equals((object)((Revision)other).item, comp);
          case 5:
            return ((ForwardPassModeChangedTo)this).item.Equals((object)((ForwardPassModeChangedTo)other).item, comp);
          // Tag 0 (StartJumps) has no explicit case and is reached through default; this is
          // correct only because the tag check above has already ruled out every other subclass.
          default:
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Simulation.StartJump[]>(comp, ((StartJumps)this).item, ((StartJumps)other).item);
        }
      }

      /// <summary>
      /// Typed equality follows the same tag-then-cast route but without a comparer. Arrays use the
      /// equivalence-relation form of F# generic equality, under which a NaN element equals itself.
      /// </summary>
      public bool Equals(Simulation.SimulationEventDetail obj)
      {
        if (obj is null || this._tag != obj._tag)
        {
          return false;
        }
        switch (this.Tag)
        {
          case 1:
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Simulation.FinishJump[]>(((FinishJumps)this).item, ((FinishJumps)obj).item);
          case 2:
            return ((Recovery)this).item.Equals(((Recovery)obj).item);
          case 3:
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Simulation.ActivityInterval[]>(((Interval)this).item, ((Interval)obj).item);
          case 4:
            return ((Revision)this).item.Equals(((Revision)obj).item);
          case 5:
            return ((ForwardPassModeChangedTo)this).item.Equals(((ForwardPassModeChangedTo)obj).item);
          default:
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Simulation.StartJump[]>(((StartJumps)this).item, ((StartJumps)obj).item);
        }
      }

      /// <summary>
      /// A non-SimulationEventDetail argument, null included, gives false; any other argument is
      /// forwarded to the typed Equals, so both entry points always agree.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        SimulationEventDetail other = obj as SimulationEventDetail;
        if (other is null)
        {
          return false;
        }
        return this.Equals(other);
      }
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed partial class SimulationEvent : IEquatable<SimulationEvent>, IStructuralEquatable, IComparable<SimulationEvent>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// The backing fields are internal and not readonly, so code in this assembly can change an
      /// event after construction, and that change affects its comparisons.
      /// </summary>
      internal int _idx;
      internal int _start;
      internal int _finish;
      internal int _targetFinishDelta;
      internal SimulationEventDetail _detail;
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public int idx { [DebuggerNonUserCode] get { return this._idx; } }
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public int start { [DebuggerNonUserCode] get { return this._start; } }
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public int finish { [DebuggerNonUserCode] get { return this._finish; } }
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public int targetFinishDelta { [DebuggerNonUserCode] get { return this._targetFinishDelta; } }
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public SimulationEventDetail detail { [DebuggerNonUserCode] get { return this._detail; } }
      /// <summary>
      /// Stores all five arguments exactly as given, with no range or null checks; the order of
      /// parameters matches the field indices 0 to 4 in CompilationMapping.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Simulation.SimulationEvent))]
      public SimulationEvent(int idx, int start, int finish, int targetFinishDelta, Simulation.SimulationEventDetail detail)
      {
        this._idx = idx;
        this._start = start;
        this._finish = finish;
        this._targetFinishDelta = targetFinishDelta;
        this._detail = detail;
      }
      public sealed override string ToString()
      {
        // "%+A" is F# structured formatting, so the output shows the record's fields and the
        // nested union case together with its payload.
        var format = new PrintfFormat<FSharpFunc<Simulation.SimulationEvent, string>, Unit, string, string, Simulation.SimulationEvent>("%+A");
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Simulation.SimulationEvent, string>>(format).Invoke(this);
      }
      /// <summary>
      /// Orders events lexicographically. A null argument sorts before this event and returns 1.
      /// Example: (idx 2, start 5) against (idx 2, start 7) ties on idx, then start gives
      /// 5.CompareTo(7) = -1, so the first event sorts earlier and finish is never examined.
      /// </summary>
      public int CompareTo(Simulation.SimulationEvent obj)
      {
        if (obj is null)
        {
          return 1;
        }
        int result = this._idx.CompareTo(obj._idx);
        if (result != 0)
        {
          return result;
        }
        result = this._start.CompareTo(obj._start);
        if (result != 0)
        {
          return result;
        }
        result = this._finish.CompareTo(obj._finish);
        if (result != 0)
        {
          return result;
        }
        result = this._targetFinishDelta.CompareTo(obj._targetFinishDelta);
        if (result != 0)
        {
          return result;
        }
        // Reached only when all four ints are equal. The detail comparison goes through its
        // IStructuralComparable method with F#'s GenericComparer, so the case and payload break
        // the final tie.
        return this._detail.CompareTo((object)obj._detail, LanguagePrimitives.GenericComparer);
      }
    }
  }
}
