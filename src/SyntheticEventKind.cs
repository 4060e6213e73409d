/*
 * Defines a closed set of eighteen fieldless cases as a value type whose only stored state is the
 * integer case number in _tag, from 0 through 17. Each static case property builds a fresh value
 * through an internal constructor that keeps the tag and drops its other arguments. Each Is
 * property tests the tag against that same number. Equality, hashing and ordering read nothing but
 * _tag, so two values of the same case are interchangeable and sort in declaration order. Text
 * output goes through F# structured formatting, which uses the SumType and UnionCase attributes to
 * identify the case.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Da {
  /// <summary>
  /// A default-initialized value, such as an array element or new SyntheticEventKind(), has _tag 0
  /// and therefore equals StructureChangedKind; there is no separate empty state to test for.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential, Size = 1, CharSet = CharSet.Auto)]
  [Struct]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public struct SyntheticEventKind : IEquatable<SyntheticEventKind>, IComparable<SyntheticEventKind>, IComparable, IStructuralEquatable, IStructuralComparable {
    
    /// <summary>
    /// Case number from 0 to 17, matching the UnionCase index on the matching static property, so a
    /// switch on Tag is equivalent to chaining the Is checks.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public int Tag => _tag;
    
    /// <summary>
    /// Each case getter returns a new value instead of a cached one; because only the tag is
    /// compared, every call still yields a value equal to every other call for the same case.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind StructureChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get { return new SyntheticEventKind(0, false); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsStructureChangedKind { [DebuggerNonUserCode] get { return _tag == 0; } }
    
    
    /// <summary>
    /// The second constructor argument is a zero of a different type for each case, so that each
    /// case reaches its own constructor overload; the value itself is discarded.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind StructureInvertedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 1)] get { return new SyntheticEventKind(1, (byte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsStructureInvertedKind { [DebuggerNonUserCode] get { return _tag == 1; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind CalendarEditedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 2)] get { return new SyntheticEventKind(2, (sbyte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsCalendarEditedKind { [DebuggerNonUserCode] get { return _tag == 2; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind CalendarReassignedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 3)] get { return new SyntheticEventKind(3, '\0'); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsCalendarReassignedKind { [DebuggerNonUserCode] get { return _tag == 3; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActivityTypeChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 4)] get { return new SyntheticEventKind(4, (short)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActivityTypeChangedKind { [DebuggerNonUserCode] get { return _tag == 4; } }
    
    
    /// <summary>
    /// The bare literal 0 binds to the (int, int) overload here, so this case shares no overload
    /// with the others.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ConstraintChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 5)] get { return new SyntheticEventKind(5, 0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsConstraintChangedKind { [DebuggerNonUserCode] get { return _tag == 5; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActualStartImproperlyChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 6)] get { return new SyntheticEventKind(6, (ushort)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActualStartImproperlyChangedKind { [DebuggerNonUserCode] get { return _tag == 6; } }
    
    
    /// <summary>
    /// From case 7 on, the single-filler overloads are all taken, so a uint filler is added and the
    /// last argument type cycles again; for example, (7, 0u, false) selects the (int, uint, bool)
    /// overload.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActualFinishImproperlyChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 7)] get { return new SyntheticEventKind(7, 0u, false); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActualFinishImproperlyChangedKind { [DebuggerNonUserCode] get { return _tag == 7; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ForecastDurationChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 8)] get { return new SyntheticEventKind(8, 0u, (byte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsForecastDurationChangedKind { [DebuggerNonUserCode] get { return _tag == 8; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind SuspendResumeChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 9)] get { return new SyntheticEventKind(9, 0u, (sbyte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsSuspendResumeChangedKind { [DebuggerNonUserCode] get { return _tag == 9; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActivityWbsNodeChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 10)] get { return new SyntheticEventKind(10, 0u, '\0'); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActivityWbsNodeChangedKind { [DebuggerNonUserCode] get { return _tag == 10; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActivityNameChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 11)] get { return new SyntheticEventKind(11, 0u, (short)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActivityNameChangedKind { [DebuggerNonUserCode] get { return _tag == 11; } }
    
    
    /// <summary>
    /// The plain 0 here resolves to the (int, uint, int) overload, in the same way that case 5
    /// resolved to (int, int).
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActivityExternalEarlyStartChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 12)] get { return new SyntheticEventKind(12, 0u, 0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActivityExternalEarlyStartChangedKind { [DebuggerNonUserCode] get { return _tag == 12; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind ActivityExternalPredecessorModifiedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 13)] get { return new SyntheticEventKind(13, 0u, (ushort)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsActivityExternalPredecessorModifiedKind { [DebuggerNonUserCode] get { return _tag == 13; } }
    
    
    /// <summary>
    /// Case 14 starts the two-uint series, (int, uint, uint, bool), once the one-uint overloads are
    /// used up.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind LagChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 14)] get { return new SyntheticEventKind(14, 0u, 0u, false); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsLagChangedKind { [DebuggerNonUserCode] get { return _tag == 14; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind WbsNodeAddedOrRemovedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 15)] get { return new SyntheticEventKind(15, 0u, 0u, (byte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsWbsNodeAddedOrRemovedKind { [DebuggerNonUserCode] get { return _tag == 15; } }
    
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind WbsNodeNameChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 16)] get { return new SyntheticEventKind(16, 0u, 0u, (sbyte)0); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsWbsNodeNameChangedKind { [DebuggerNonUserCode] get { return _tag == 16; } }
    
    
    /// <summary>
    /// Highest tag in use; no static property produces a Tag above 17.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public static  SyntheticEventKind SchedulingOptionChangedKind { [CompilationMapping(SourceConstructFlags.UnionCase, 17)] get { return new SyntheticEventKind(17, 0u, 0u, '\0'); } }
    [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
    public  bool IsSchedulingOptionChangedKind { [DebuggerNonUserCode] get { return _tag == 17; } }
    /// <summary>
    /// The constructors differ only in parameter types, and each one stores _tag and ignores the
    /// rest, so no filler value can affect equality, hashing or ordering. DynamicDependency keeps
    /// this type's fields and properties when a trimmer keeps the constructor, which the
    /// reflection-based formatting below relies on.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, bool a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, byte a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, sbyte a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, char a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, short a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, int a) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, ushort a) { this._tag = _tag; }
    
    /// <summary>
    /// First of the overloads with one uint filler followed by a second filler; these serve tags 7
    /// to 13.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, bool b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, byte b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, sbyte b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, char b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, short b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, int b) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, ushort b) { this._tag = _tag; }
    
    /// <summary>
    /// Overloads with two uint fillers, serving tags 14 to 17; the (int, uint, uint, short) shape
    /// and beyond are not declared.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, uint b, bool c) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, uint b, byte c) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, uint b, sbyte c) { this._tag = _tag; }
    
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SyntheticEventKind)), DebuggerNonUserCode]
    internal SyntheticEventKind(int _tag, uint a, uint b, char c) { this._tag = _tag; }
    /// <summary>
    /// Backs the DebuggerDisplay attribute on the type, where the nq specifier shows the returned
    /// string without surrounding quotes. It uses the same F# %A structured printing as ToString,
    /// but with extra format flags.
    /// </summary>
    [DebuggerNonUserCode]
    internal object __DebugDisplay() {
      
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SyntheticEventKind, string>>(new PrintfFormat<FSharpFunc<SyntheticEventKind, string>, Unit, string, string>("%+0.8A")).Invoke(this);
    }
    
    /// <summary>
    /// Renders the value through F# %+A formatting, so the text shows the case rather than the raw
    /// tag number.
    /// </summary>
    public override string ToString() {
      
      return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SyntheticEventKind, string>>(new PrintfFormat<FSharpFunc<SyntheticEventKind, string>, Unit, string, string, SyntheticEventKind>("%+A")).Invoke(this);
    }
    
    /// <summary>
    /// Orders by tag alone, so cases sort in declaration order. For example, StructureChangedKind
    /// (0) against LagChangedKind (14) gives -1, the reverse gives 1, and equal tags give 0.
    /// </summary>
    public int CompareTo(SyntheticEventKind obj) {
      
      {  int _tagThis = _tag;
         int _tagObj = obj._tag;
         if (_tagThis == _tagObj) {
         return 0;
         }
         
          else {
         return (_tagThis < _tagObj) ? -1 : 1;
         }
         }
    }
    
    /// <summary>
    /// Unboxing the argument throws NullReferenceException for null and InvalidCastException for
    /// any other type, instead of returning a sign.
    /// </summary>
    public int CompareTo(object obj) {
      
      return CompareTo((SyntheticEventKind)obj);
    }
    
    /// <summary>
    /// The comparer is not consulted; the result matches CompareTo(SyntheticEventKind), with the
    /// same exceptions for null or foreign types.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp) {
      
      {  int _tagThis = _tag;
         int _tagObj = ((SyntheticEventKind)obj)._tag;
         if (_tagThis == _tagObj) {
         return 0;
         }
         
          else {
         return (_tagThis < _tagObj) ? -1 : 1;
         }
         }
    }
    
    /// <summary>
    /// The hash is the tag itself, so equal values hash alike and the comparer is ignored; for
    /// example, LagChangedKind hashes to 14 and StructureChangedKind to 0.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
      return _tag;
    }
    
    /// <summary>
    /// Routes through the structural overload so that both hashing paths return the same number.
    /// </summary>
    public override int GetHashCode() {
      var comp = StructuralComparisons.StructuralEqualityComparer;
      return GetHashCode(comp);
    }
    
    /// <summary>
    /// Returns false for null or any non-SyntheticEventKind object instead of throwing, unlike the
    /// CompareTo overloads.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
      if (obj is SyntheticEventKind) {
         {  int _tagThis = _tag;
            int _tagObj = ((SyntheticEventKind)obj)._tag;
            return _tagThis == _tagObj;
            }
         } 
      
       else {
         return false;
      }
    }
    
    /// <summary>
    /// Typed equality without boxing; it is true exactly when the two tags match.
    /// </summary>
    public bool Equals(SyntheticEventKind obj) {
      {  int _tagThis = _tag;
         int _tagObj = obj._tag;
         return _tagThis == _tagObj;
         }
    }
    
    /// <summary>
    /// Keeps object equality consistent with the typed Equals and with GetHashCode, which also
    /// depend only on _tag.
    /// </summary>
    public override bool Equals(object obj) {
      if (obj is SyntheticEventKind) {
         return Equals((SyntheticEventKind)obj);
      } 
      
       else {
         return false;
      }
    }
    
    /// <summary>
    /// Only state carried by a value. Valid cases are 0 to 17, and a value outside that range would
    /// report false for every Is property while still comparing and hashing by its number.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal int _tag;
  }
  
}
