/*
 * Defines the payload-carrying cases of the Msg message type in the shape F# gives a discriminated
 * union. Each nested class derives from Msg and passes a fixed number to Msg's constructor. It
 * keeps its payload in readonly fields, which an internal constructor sets once, and exposes them
 * through get-only properties. On each property, CompilationMappingAttribute with
 * SourceConstructFlags.Field records the variant number (the same number the constructor passes to
 * Msg) and the field's position within the case. F# tooling and reflection use that to read the
 * class back as a union case. Because nothing here can change a field after construction, a
 * message keeps the values it was built with.
 */
using Da.Shared;
using System;
using System.Collections;
using D = System.Diagnostics;
using DG = System.Diagnostics.CodeAnalysis;
using R = System.Runtime.CompilerServices;
using C = Microsoft.FSharp.Core.CompilationMappingAttribute;
using SF = Microsoft.FSharp.Core.SourceConstructFlags;
namespace Da
{
    using DD = DelayCalculation;

    public static partial class Program
    {
        public partial class Msg : IEquatable<Msg>, IStructuralEquatable
        {
            public new partial class SetColorsMode : Msg
            {
                /// <summary>
                /// DebuggerNonUserCode lets the debugger step over this constructor. The
                /// DynamicDependency tells the IL trimmer to keep the public and non-public fields
                /// and properties of Msg whenever this constructor survives trimming, so reflection
                /// over Msg still finds them in a trimmed build.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependency(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetColorsMode(Da.Shared.ColorsMode item) : base(40) => this.item = item;
                /// <summary>
                /// Variant 40, sequence 0 marks Item as the first field of the case whose
                /// constructor passes 40 to Msg; the two numbers must stay in step.
                /// </summary>
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 40, 0) ]
                public Da.Shared.ColorsMode Item => item;
            }
            /// <summary>
            /// Serializable allows runtime serialization of the instance fields. The
            /// DebuggerDisplay text shows the value returned by __DebugDisplay(), and the nq
            /// specifier drops the surrounding quotes.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetIsLegendPaneExpanded : Msg
            {
                /// <summary>
                /// Hidden from debugger windows so the value is shown once, through Item, rather
                /// than as both field and property.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool item;
                /// <summary>
                /// Internal, so only code in this assembly can create the case; 41 is handed to Msg
                /// and matches the variant number on Item.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependency(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetIsLegendPaneExpanded(bool item) : base(41) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 41, 0) ]
                public bool Item => item;
            }
            /// <summary>
            /// Carries a TimelinePartitionScheme value chosen in Da.Shared; it is stored as given
            /// with no validation.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetPartitionScheme : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Da.Shared.TimelinePartitionScheme item;
                /// <summary>
                /// Passes 42 to Msg, matching the mapping attribute on Item below.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetPartitionScheme(Da.Shared.TimelinePartitionScheme item) : base(42) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 42, 0) ]
                public Da.Shared.TimelinePartitionScheme Item => item;
            }
            /// <summary>
            /// A single-flag case whose payload is read back through Item.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetShowDelayAnnotations : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool item;
                /// <summary>
                /// Passes 43 to Msg; any bool is accepted as it stands.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetShowDelayAnnotations(bool item) : base(43) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 43, 0) ]
                public bool Item => item;
            }
            /// <summary>
            /// Two-field case, so its properties are Item1 and Item2 and their mapping sequence
            /// numbers are 0 and 1.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetNodeExpansion : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly int item1;
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool item2;
                /// <summary>
                /// Parameter order sets field order: item1 must be the int and item2 the bool, as
                /// the sequence numbers on the properties record.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetNodeExpansion(int item1, bool item2) : base(44)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                /// <summary>
                /// Sequence 0 under variant 44: first field of the case. The int is stored
                /// unchecked, so zero or negative values reach the handler unchanged.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 44, 0) ] public int Item1 => item1;
                /// <summary>
                /// Sequence 1 under variant 44: second field, after Item1.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 44, 1) ] public bool Item2 => item2;
            }
            /// <summary>
            /// Its fields carry names, so the properties are isActive and openSearchAutomatically
            /// instead of Item1 and Item2, and the backing fields add a leading underscore.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetIsFindActive : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool _isActive;
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool _openSearchAutomatically;
                /// <summary>
                /// Both flags are independent inputs; this constructor does not enforce any
                /// relation between them, such as requiring isActive when openSearchAutomatically
                /// is true.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetIsFindActive(bool _isActive, bool _openSearchAutomatically) : base(45)
                {
                    this._isActive = _isActive;
                    this._openSearchAutomatically = _openSearchAutomatically;
                }
                /// <summary>
                /// Sequence 0 under variant 45; the lowercase name comes from the named field, not
                /// from a C# convention.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 45, 0) ] public bool isActive => _isActive;
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 45, 1) ] public bool openSearchAutomatically => _openSearchAutomatically;
            }
            /// <summary>
            /// Mixes an unnamed first field (exposed as Item1) with a named second field (exposed
            /// as focusOnActivity).
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetActivityToFind : Msg
            {
                /// <summary>
                /// FSharpValueOption is a struct, so this field itself is never null. ValueNone
                /// stands for no element, and ValueSome wraps an ElementHandle.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Microsoft.FSharp.Core.FSharpValueOption<ElementHandle> item1;
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly bool _focusOnActivity;
                /// <summary>
                /// Passes 46 to Msg. A caller can build the case with ValueNone and either focus
                /// flag.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetActivityToFind(Microsoft.FSharp.Core.FSharpValueOption<ElementHandle> item1, bool _focusOnActivity) : base(46)
                {
                    this.item1 = item1;
                    this._focusOnActivity = _focusOnActivity;
                }
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 46, 0) ] public Microsoft.FSharp.Core.FSharpValueOption<ElementHandle> Item1 => item1;
                /// <summary>
                /// Sequence 1 under variant 46, after Item1.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 46, 1) ] public bool focusOnActivity => _focusOnActivity;
            }
            /// <summary>
            /// Holds one ElementHandle; unlike SetActivityToFind, it has no optional wrapper.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetTargetActivityView : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly ElementHandle item;
                /// <summary>
                /// Passes 47 to Msg, matching variant 47 on Item.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetTargetActivityView(ElementHandle item) : base(47) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 47, 0) ]
                public ElementHandle Item => item;
            }
            /// <summary>
            /// Carries a double exactly as supplied. Nothing here rejects NaN, infinities or
            /// negative numbers, so any range rule must be applied by whoever creates or handles
            /// the message.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class EditNearCritical : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly double item;
                /// <summary>
                /// Passes 49 to Msg, matching variant 49 on Item.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal EditNearCritical(double item) : base(49) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 49, 0) ]
                public double Item => item;
            }
            /// <summary>
            /// Three-field case: an unnamed PaneStates (Item1) followed by the named fields setting
            /// and state.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class UpdatePanes : Msg
            {
                /// <summary>
                /// Sequence 0 of variant 53; its value comes from the constructor's first argument.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly PaneStates item1;
                /// <summary>
                /// Not null-checked, so a null string is stored and returned by setting as is.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly string _setting;
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly ScreenPaneState _state;
                /// <summary>
                /// Argument order must match sequence numbers 0, 1 and 2 on the three properties
                /// below; reordering parameters without updating the attributes would misdescribe
                /// the case.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal UpdatePanes(PaneStates item1, string _setting, ScreenPaneState _state) : base(53)
                {
                    this.item1 = item1;
                    this._setting = _setting;
                    this._state = _state;
                }
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 53, 0) ] public PaneStates Item1 => item1;
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 53, 1) ] public string setting => _setting;
                /// <summary>
                /// Sequence 2, the last field of variant 53.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 53, 2) ] public ScreenPaneState state => _state;
            }
            /// <summary>
            /// Carries an array of GanttColumn.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class UpdateGanttColumns : Msg
            {
                /// <summary>
                /// The constructor stores the array reference it receives and Item returns that
                /// same reference. Element changes made after construction are therefore visible
                /// through the message; null is also accepted.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Da.Shared.GanttColumn[] item;
                /// <summary>
                /// Passes 54 to Msg.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal UpdateGanttColumns(Da.Shared.GanttColumn[] item) : base(54) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 54, 0) ]
                public Da.Shared.GanttColumn[] Item => item;
            }
            /// <summary>
            /// Same payload type as ReanalysisCompletedAfterNearCriticalEdit. Only the case itself,
            /// with its number 55, tells the two apart, so handlers must match on the case rather
            /// than inspect the dataset.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class ReanalysisCompletedAfterTargetChanged : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly DD.PartitionedDataset item;
                /// <summary>
                /// Passes 55 to Msg; the PartitionedDataset comes from DelayCalculation through the
                /// DD alias.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal ReanalysisCompletedAfterTargetChanged(DD.PartitionedDataset item) : base(55) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 55, 0) ]
                public DD.PartitionedDataset Item => item;
            }
            /// <summary>
            /// Twin of the previous case with number 56; keep the two numbers distinct or matching
            /// on them becomes ambiguous.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class ReanalysisCompletedAfterNearCriticalEdit : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly DD.PartitionedDataset item;
                /// <summary>
                /// Passes 56 to Msg, matching variant 56 on Item.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal ReanalysisCompletedAfterNearCriticalEdit(DD.PartitionedDataset item) : base(56) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 56, 0) ]
                public DD.PartitionedDataset Item => item;
            }
            /// <summary>
            /// Pairs a NodeClickType with an int; the click type is field 0 and the int is field 1.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SelectNetworkNode : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Da.Shared.NodeClickType item1;
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly int item2;
                /// <summary>
                /// Passes 57 to Msg; neither argument is validated here.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SelectNetworkNode(Da.Shared.NodeClickType item1, int item2) : base(57)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                /// <summary>
                /// Sequence 0 under variant 57.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 57, 0) ] public Da.Shared.NodeClickType Item1 => item1;
                /// <summary>
                /// Sequence 1 under variant 57; any int, including negatives, is kept as given.
                /// </summary>
                [ D.DebuggerNonUserCode() ] [ C(SF.Field, 57, 1) ] public int Item2 => item2;
            }
            /// <summary>
            /// Like UpdateGanttColumns, holds an array reference without copying, so Item returns
            /// the caller's array.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class SetAnnotationPages : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Da.Shared.AnnotationPage[] item;
                /// <summary>
                /// Passes 58 to Msg.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal SetAnnotationPages(Da.Shared.AnnotationPage[] item) : base(58) => this.item = item;
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 58, 0) ]
                public Da.Shared.AnnotationPage[] Item => item;
            }
            /// <summary>
            /// Its payload is optional: ValueNone carries no int, and ValueSome n carries n.
            /// </summary>
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new class GoToNetworkActivity : Msg
            {
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> item;
                /// <summary>
                /// Passes 61 to Msg, matching variant 61 on Item.
                /// </summary>
                [ D.DebuggerNonUserCode ]
                [ DG.DynamicDependencyAttribute(DG.DynamicallyAccessedMemberTypes.PublicFields | DG.DynamicallyAccessedMemberTypes.NonPublicFields | DG.DynamicallyAccessedMemberTypes.PublicProperties | DG.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg)) ]
                internal GoToNetworkActivity(Microsoft.FSharp.Core.FSharpValueOption<int> item) : base(61) => this.item = item;
                /// <summary>
                /// Being a struct option, Item is never null; test for ValueSome before reading its
                /// value.
                /// </summary>
                [ D.DebuggerNonUserCode() ]
                [ C(SF.Field, 61, 0) ]
                public Microsoft.FSharp.Core.FSharpValueOption<int> Item => item;
            }
            [ Serializable ]
            [ R.SpecialName ]
            [ D.DebuggerDisplay("{__DebugDisplay(),nq}") ]
            public new partial class GoToGanttActivity : Msg
            {
                /// <summary>
                /// First field of GoToGanttActivity, optional in the same way as
                /// GoToNetworkActivity's payload.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly Microsoft.FSharp.Core.FSharpValueOption<int> item1;
                /// <summary>
                /// Named field; the underscore prefix follows the same pattern as the other named
                /// fields in this file.
                /// </summary>
                [ D.DebuggerBrowsable(D.DebuggerBrowsableState.Never) ]
                internal readonly ActivityFocusBehavior _focusBehavior;
            }
        }
    }
}
