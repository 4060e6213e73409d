/*
 * Models two tagged unions inside Program: RestorationStep, whose cases hold what to put back (a
 * previous title string, or a BackwardPassTarget paired with an ElementHandle), and Msg, the set
 * of messages the program passes around. Every value carries an integer tag fixed at construction,
 * and its fields are readonly, so a value does not change after it is built. RestorationStep
 * compares by tag first and then by the case's fields, either with a caller-supplied
 * IEqualityComparer or with each field's own Equals. Msg returns one shared instance per fieldless
 * case through static properties and builds data-carrying cases through New factory methods. Its
 * Is properties test Tag, and its CancelDatasetProcessing case carries a RestorationStep.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        public partial class RestorationStep : IEquatable<RestorationStep>, IStructuralEquatable, IComparable<RestorationStep>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Structural equality used through IStructuralEquatable. The comparer is passed down
            /// to the BackwardPassTarget and ElementHandle fields, but the title string is compared
            /// without it, and an argument of another type or null gives false.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                bool result;
                // The null-this branch matters only if the method runs on a null reference; then
                // only a null argument counts as equal.
                if (this != null)
                {
                    // The as cast yields null for any object that is not a RestorationStep, which
                    // leads to the false result in the else branch.
                    Program.RestorationStep restorationStep = obj as Program.RestorationStep;
                    if (restorationStep != null)
                    {
                        // Different tags mean different cases, so no fields are read; tag 1
                        // against tag 2 returns false at once.
                        if (this._tag != restorationStep._tag)
                        {
                            result = false;
                        }
                        else
                        {
                            // Both sides share a tag here, so each pair of casts below matches the
                            // other side's actual subclass and cannot throw.
                            switch (this.Tag)
                            {
                                // Tag 1 is RestorePrevTitle, whose constructor passes 1 to the
                                // base.
                                case 1:
                                {
                                    Program.RestorationStep.RestorePrevTitle restorePrevTitle = (Program.RestorationStep.RestorePrevTitle)this;
                                    Program.RestorationStep.RestorePrevTitle restorePrevTitle2 = (Program.RestorationStep.RestorePrevTitle)restorationStep;
                                    // string.Equals is ordinal and case-sensitive: titles "Plan"
                                    // and "plan" differ, while two null titles are equal.
                                    result = string.Equals(restorePrevTitle.item, restorePrevTitle2.item);
                                    break;
                                }
                                // Tag 2 is RestoreBackwardPassTarget, whose constructor passes 2
                                // to the base.
                                case 2:
                                {
                                    Program.RestorationStep.RestoreBackwardPassTarget restoreBackwardPassTarget = (Program.RestorationStep.RestoreBackwardPassTarget)this;
                                    Program.RestorationStep.RestoreBackwardPassTarget restoreBackwardPassTarget2 = (Program.RestorationStep.RestoreBackwardPassTarget)restorationStep;
                                    // Fields are checked in order and the comparer is used for
                                    // both; if the targets differ, the handles are never examined.
                                    if (restoreBackwardPassTarget.item1.Equals(restoreBackwardPassTarget2.item1, comp))
                                    {
                                        // Reached only when item1 matched, so this comparison
                                        // alone decides the result.
                                        result = restoreBackwardPassTarget.item2.Equals(restoreBackwardPassTarget2.item2, comp);
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                    break;
                                }
                                // Tags other than 1 and 2 have no fields to compare here, so a
                                // matching tag alone makes the values equal.
                                default:
                                    result = true;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }
            /// <summary>
            /// Typed equality behind IEquatable&lt;RestorationStep&gt;. It takes the same steps as
            /// the comparer overload, but each BackwardPassTarget and ElementHandle uses its own
            /// Equals, so the two overloads can give different answers when a passed comparer
            /// treats those fields differently.
            /// </summary>
            public bool Equals(Program.RestorationStep obj)
            {
                bool result;
                if (this != null)
                {
                    // A null argument is never equal to an existing instance.
                    if (obj != null)
                    {
                        // Mismatched tags end the comparison before any cast, as in the comparer
                        // overload.
                        if (this._tag != obj._tag)
                        {
                            result = false;
                        }
                        else
                        {
                            switch (this.Tag)
                            {
                                case 1:
                                {
                                    Program.RestorationStep.RestorePrevTitle restorePrevTitle = (Program.RestorationStep.RestorePrevTitle)this;
                                    Program.RestorationStep.RestorePrevTitle restorePrevTitle2 = (Program.RestorationStep.RestorePrevTitle)obj;
                                    // Same ordinal string comparison as the comparer overload, so
                                    // both overloads agree on the title case.
                                    result = string.Equals(restorePrevTitle.item, restorePrevTitle2.item);
                                    break;
                                }
                                case 2:
                                {
                                    Program.RestorationStep.RestoreBackwardPassTarget restoreBackwardPassTarget = (Program.RestorationStep.RestoreBackwardPassTarget)this;
                                    Program.RestorationStep.RestoreBackwardPassTarget restoreBackwardPassTarget2 = (Program.RestorationStep.RestoreBackwardPassTarget)obj;
                                    // Short-circuits: a mismatch on item1 decides the result
                                    // without calling item2.Equals.
                                    if (restoreBackwardPassTarget.item1.Equals(restoreBackwardPassTarget2.item1))
                                    {
                                        result = restoreBackwardPassTarget.item2.Equals(restoreBackwardPassTarget2.item2);
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                    break;
                                }
                                // Tags other than 1 and 2 carry no data here; equal tags alone
                                // return true.
                                default:
                                    result = true;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = (obj == null);
                }
                return result;
            }

            /// <summary>
            /// Sends object equality to the typed overload. A non-RestorationStep argument becomes
            /// null through as and therefore compares unequal.
            /// </summary>
            public sealed override bool Equals(object obj)
            {
                return this.Equals(obj as Program.RestorationStep);
            }

            /// <summary>
            /// Case with tag 1 holding one title string. Its constructor is internal, so code
            /// outside the assembly cannot create it directly.
            /// </summary>
            [Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Diagnostics.DebuggerTypeProxy(typeof(Program.RestorationStep.RestorePrevTitleDebugTypeProxy))]
            public class RestorePrevTitle : Program.RestorationStep
            {
                /// <summary>
                /// Backing field for Item, hidden from the debugger's field list because the
                /// debugger proxy shows it as Item instead.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly string item;
                /// <summary>
                /// Passes tag 1 to the base constructor; the equality methods rely on that tag to
                /// choose the string comparison for this case.
                /// </summary>
                [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RestorationStep))]
                [System.Diagnostics.DebuggerNonUserCode]
                internal RestorePrevTitle(string item)
                    : base(1)
                {
                    this.item = item;
                }
                /// <summary>
                /// Read-only access to the title stored at construction.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string Item => this.item;
            }
            /// <summary>
            /// Case with tag 2 pairing a BackwardPassTarget with an ElementHandle; the equality
            /// methods compare them in that order.
            /// </summary>
            [Serializable]
            [System.Runtime.CompilerServices.SpecialName]
            [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
            [System.Diagnostics.DebuggerTypeProxy(typeof(Program.RestorationStep.RestoreBackwardPassTargetDebugTypeProxy))]
            public class RestoreBackwardPassTarget : Program.RestorationStep
            {
                /// <summary>
                /// First field of the pair; equality checks it before item2.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly Primavera.Scheduling.Engine.BackwardPassTarget item1;
                /// <summary>
                /// Second field of the pair; compared only after item1 matches.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal readonly Da.Shared.ElementHandle item2;
                /// <summary>
                /// Passes tag 2 to the base; the arguments are stored in order, so Item1 and Item2
                /// return exactly what was passed.
                /// </summary>
                [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RestorationStep))]
                [System.Diagnostics.DebuggerNonUserCode]
                internal RestoreBackwardPassTarget(Primavera.Scheduling.Engine.BackwardPassTarget item1, Da.Shared.ElementHandle item2)
                    : base(2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
                /// <summary>
                /// Exposes item1 as field 0 of case 2.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Primavera.Scheduling.Engine.BackwardPassTarget Item1 => this.item1;
                /// <summary>
                /// Exposes item2 as field 1 of case 2.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                [System.Diagnostics.DebuggerNonUserCode]
                public Da.Shared.ElementHandle Item2 => this.item2;
            }
            /// <summary>
            /// Debugger view named by the DebuggerTypeProxy on RestorePrevTitle; it shows the title
            /// as Item in place of the hidden field.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class RestorePrevTitleDebugTypeProxy
            {
                /// <summary>
                /// The inspected instance, hidden so the view lists only Item.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal Program.RestorationStep.RestorePrevTitle _obj;
                /// <summary>
                /// Keeps a reference to the inspected value, so the view reads the live object's
                /// field each time.
                /// </summary>
                [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RestorationStep))]
                [System.Diagnostics.DebuggerNonUserCode]
                public RestorePrevTitleDebugTypeProxy(Program.RestorationStep.RestorePrevTitle obj)
                {
                    this._obj = obj;
                }
                [System.Diagnostics.DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
                public string Item => this._obj.item;
            }
            /// <summary>
            /// Debugger view named by the DebuggerTypeProxy on RestoreBackwardPassTarget; it shows
            /// both fields as Item1 and Item2.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            internal class RestoreBackwardPassTargetDebugTypeProxy
            {
                /// <summary>
                /// The inspected instance, hidden so the view lists only its two items.
                /// </summary>
                [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
                internal Program.RestorationStep.RestoreBackwardPassTarget _obj;
                /// <summary>
                /// Keeps a reference to the inspected value rather than copying its fields.
                /// </summary>
                [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(RestorationStep))]
                [System.Diagnostics.DebuggerNonUserCode]
                public RestoreBackwardPassTargetDebugTypeProxy(Program.RestorationStep.RestoreBackwardPassTarget obj)
                {
                    this._obj = obj;
                }
                /// <summary>
                /// Reads item1 straight from the viewed object.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Primavera.Scheduling.Engine.BackwardPassTarget Item1 => this._obj.item1;
                /// <summary>
                /// Reads item2 straight from the viewed object.
                /// </summary>
                [System.Diagnostics.DebuggerNonUserCode]
                [CompilationMapping(SourceConstructFlags.Field, 2, 1)]
                public Da.Shared.ElementHandle Item2 => this._obj.item2;
            }
        }
        [Serializable]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Diagnostics.DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class Msg : IEquatable<Msg>, IStructuralEquatable
        {
            /// <summary>
            /// Case number of this Msg, set once in the constructor; each fieldless singleton below
            /// gets its own value, and the Is properties compare Tag against these numbers.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal readonly int _tag;
            /// <summary>
            /// One shared instance per fieldless case, created once when the type initializes; the
            /// static properties return it, so each read of CheckLicense yields the same object.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CheckLicense = new Msg(0);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ManageLicense = new Msg(1);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ChangeReportingSetting = new Msg(2);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_OpenDataset = new Msg(3);
            /// <summary>
            /// Tags jump from 3 to 14 because tags 4 to 12 belong to data-carrying cases created by
            /// the New factories further down, which allocate a new object per call.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_LaunchReportExport = new Msg(14);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ExportReport = new Msg(15);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CancelReportExport = new Msg(17);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CloseReportExport = new Msg(18);
            /// <summary>
            /// Gantt selection moves carry no data, so each direction has one shared instance, tags
            /// 20 and 21.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_GanttMoveSelectionDown = new Msg(20);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_GanttMoveSelectionUp = new Msg(21);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_UpdateGanttStructure = new Msg(31);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_GanttCollapseAll = new Msg(32);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_GanttExpandAll = new Msg(33);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_LaunchGanttExport = new Msg(34);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ExportGantt = new Msg(35);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CancelGanttExport = new Msg(37);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CloseGanttExport = new Msg(38);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_StartNearCriticalEdit = new Msg(48);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_CancelNearCriticalEdit = new Msg(50);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_SubmitNearCriticalEdit = new Msg(51);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ClearNearCritical = new Msg(52);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_PrevAnnotationPage = new Msg(59);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_NextAnnotationPage = new Msg(60);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_FlushLogs = new Msg(65);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_FlushLogsCompleted = new Msg(66);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_Exit = new Msg(67);
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_ShutDown = new Msg(68);
            /// <summary>
            /// NoOp has the highest tag among the shared instances, 71.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            internal static readonly Msg _unique_NoOp = new Msg(71);
            /// <summary>
            /// Stores only the case number; the fieldless cases above need nothing else.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicFields | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicNestedTypes | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicProperties | System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
            [System.Diagnostics.DebuggerNonUserCode]
            internal Msg(int _tag)
            {
                this._tag = _tag;
            }
            /// <summary>
            /// Returns the shared tag-0 instance instead of allocating, so two reads are the same
            /// reference.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public static Msg CheckLicense
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
                get
                {
                    return _unique_CheckLicense;
                }
            }
            /// <summary>
            /// True for the tag-0 case; like the other Is properties it tests Tag rather than the
            /// object's runtime type.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsCheckLicense
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 0;
                }
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public static Msg ManageLicense
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
                get
                {
                    return _unique_ManageLicense;
                }
            }
            /// <summary>
            /// Tag 1 identifies ManageLicense.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsManageLicense
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 1;
                }
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public static Msg ChangeReportingSetting
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
                get
                {
                    return _unique_ChangeReportingSetting;
                }
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsChangeReportingSetting
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 2;
                }
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public static Msg OpenDataset
            {
                [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
                get
                {
                    return _unique_OpenDataset;
                }
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsOpenDataset
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 3;
                }
            }
            /// <summary>
            /// Builds case 4 by wrapping a DatasetManagement message, so that module's messages
            /// travel inside this Msg; each call returns a new object, unlike the fieldless cases.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
            public static Program.Msg NewDatasetManagement(Da.DatasetManagement.Msg item)
            {
                return new Msg.DatasetManagement(item);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsDatasetManagement
            {
                // Tag 4 marks DatasetManagement whichever nested message it wraps.
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 4;
                }
            }
            /// <summary>
            /// Builds case 5 from five values in fixed order: a TimeSpan, a Guid, a string, the
            /// schedule inputs and outputs cache and the partitioned dataset. Each parameter has a
            /// distinct type, so misordered arguments are a type error.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
            public static Msg NewDatasetInitialized(TimeSpan item1, Guid item2, string item3, DelayCalculation.ScheduleInputsOutputsCache item4, DelayCalculation.PartitionedDataset item5)
            {
                return new Msg.DatasetInitialized(item1, item2, item3, item4, item5);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsDatasetInitialized
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 5;
                }
            }
            /// <summary>
            /// Case 6 carries a RestorationStep, the link between the two unions in this file.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
            public static Msg NewCancelDatasetProcessing(RestorationStep item)
            {
                return new Msg.CancelDatasetProcessing(item);
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsCancelDatasetProcessing
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 6;
                }
            }
            /// <summary>
            /// Case 7 wraps a value option, so ValueNone is accepted as well as a filled
            /// SelectTimelineNodeArgs. Its type arguments fix an optional int, a bool, an int and a
            /// selection offset mode.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
            public static Msg NewSelectTimelineNode(FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> item)
            {
                return new Msg.SelectTimelineNode(item);
            }
            [System.Diagnostics.DebuggerNonUserCode]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public bool IsSelectTimelineNode
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 7;
                }
            }
            /// <summary>
            /// Case 8 wraps a SelectActivityArgs unchanged.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 8)]
            public static Msg NewSelectActivity(Da.Shared.SelectActivityArgs item)
            {
                return new Msg.SelectActivity(item);
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsSelectActivity
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 8;
                }
            }
            /// <summary>
            /// Case 9 wraps a FindActivityArgs unchanged.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 9)]
            public static Msg NewFindActivity(Da.Shared.FindActivityArgs item)
            {
                return new Msg.FindActivity(item);
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsFindActivity
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 9;
                }
            }
            /// <summary>
            /// Case 10 carries the Screen to select.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 10)]
            public static Msg NewSelectScreen(Da.Shared.Screen item)
            {
                return new Msg.SelectScreen(item);
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsSelectScreen
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 10;
                }
            }
            /// <summary>
            /// Case 11 holds a plain int section id; this factory does not check its range.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 11)]
            public static Msg NewGoToReportSection(int _sectionId)
            {
                return new Msg.GoToReportSection(_sectionId);
            }
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            [System.Diagnostics.DebuggerNonUserCode]
            public bool IsGoToReportSection
            {
                [System.Diagnostics.DebuggerNonUserCode]
                get
                {
                    return this.Tag == 11;
                }
            }
            /// <summary>
            /// Case 12 carries a CurCumChartSeriesMode for the overall chart series.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 12)]
            public static Msg NewSetOverallCurCumChartSeriesMode(Da.Shared.CurCumChartSeriesMode item)
            {
                return new Msg.SetOverallCurCumChartSeriesMode(item);
            }
        }
    }
}
