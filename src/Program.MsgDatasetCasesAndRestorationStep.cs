/*
 * Declares several cases of the main Msg union with their payloads, structural equality for Msg,
 * and the RestorationStep union that a CancelDatasetProcessing message carries. Each Msg case
 * passes its own tag to the base constructor. Equals compares tags first and then, by reflection,
 * the fields declared on the case's class, so fields added to a case take part without further
 * code. RestorationStep builds its cases through static factories, hashes from its tag and fields,
 * and orders first by tag and then by the case's contents.
 */
using System;
using System.Collections;
using System.Reflection;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        public partial class Msg
        {
            /// <summary>
            /// Tag 4: carries a message of the dataset management dialog inside the main Msg.
            /// </summary>
            public class DatasetManagement : Msg
            {
                internal readonly Da.DatasetManagement.Msg item;

                internal DatasetManagement(Da.DatasetManagement.Msg item) : base(4)
                {
                    this.item = item;
                }

                // No Field mapping: the dialog's Msg formats itself with %+A without a union's
                // CompilationMapping attributes, so printing it would recurse; this case prints as its name.
                public Da.DatasetManagement.Msg Item => item;
            }

            /// <summary>
            /// The analysis of a loaded dataset finished: how long it took, the stored set's id and
            /// name, the schedules the simulation computed and the partitioned dataset.
            /// </summary>
            public class DatasetInitialized : Msg
            {
                /// <summary>
                /// The CompilationMapping attributes below give each field's case tag (5) and its
                /// position, which F# reflection and %A printing use to read the fields in order.
                /// </summary>
                internal readonly TimeSpan item1;
                internal readonly Guid item2;
                internal readonly string item3;
                internal readonly DelayCalculation.ScheduleInputsOutputsCache item4;
                internal readonly DelayCalculation.PartitionedDataset item5;

                internal DatasetInitialized(TimeSpan item1, Guid item2, string item3, DelayCalculation.ScheduleInputsOutputsCache item4,
                    DelayCalculation.PartitionedDataset item5) : base(5)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                    this.item4 = item4;
                    this.item5 = item5;
                }

                [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
                public TimeSpan Item1 => item1;
                [CompilationMapping(SourceConstructFlags.Field, 5, 1)]
                public Guid Item2 => item2;
                [CompilationMapping(SourceConstructFlags.Field, 5, 2)]
                public string Item3 => item3;
                [CompilationMapping(SourceConstructFlags.Field, 5, 3)]
                public DelayCalculation.ScheduleInputsOutputsCache Item4 => item4;
                [CompilationMapping(SourceConstructFlags.Field, 5, 4)]
                public DelayCalculation.PartitionedDataset Item5 => item5;
            }

            public class CancelDatasetProcessing : Msg
            {
                /// <summary>
                /// Tag 6: the RestorationStep carried here takes part in Equals like any other
                /// declared field.
                /// </summary>
                internal readonly RestorationStep item;

                internal CancelDatasetProcessing(RestorationStep item) : base(6)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
                public RestorationStep Item => item;
            }

            public class SelectTimelineNode : Msg
            {
                /// <summary>
                /// Tag 7: ValueNone is a value of its own and is compared like any other field
                /// value.
                /// </summary>
                internal readonly FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> item;

                internal SelectTimelineNode(FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> item)
                    : base(7)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
                public FSharpValueOption<SelectTimelineNodeArgs<FSharpValueOption<int>, bool, int, Controls.SuperListBoxSelectionOffsetMode>> Item => item;
            }

            public partial class SelectActivity
            {
                /// <summary>
                /// Tag 8: its one field takes part in Equals through the reflection over declared
                /// fields.
                /// </summary>
                internal readonly Da.Shared.SelectActivityArgs item;

                internal SelectActivity(Da.Shared.SelectActivityArgs item) : base(8)
                {
                    this.item = item;
                }
            }

            public bool Equals(Msg obj)
            {
                // Uses F#'s ER comparer, under which NaN equals NaN, so a message holding NaN
                // still equals itself.
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            /// <summary>
            /// Equal when the tags are the same and each field of the case is equal under comp; a
            /// field-less case has no fields of its own, so its tag decides.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                // A null or non-Msg obj fails the type test, so comparing with null gives false
                // rather than an exception.
                if (!(obj is Msg other) || other._tag != _tag)
                {
                    return false;
                }
                // DeclaredOnly limits the walk to the runtime case class's own fields, and
                // NonPublic is needed because the case fields are internal. For example, two
                // DatasetInitialized values with equal item1 to item4 but different item5 reach
                // the fifth field and return false.
                foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!comp.Equals(field.GetValue(this), field.GetValue(other)))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// What cancelling a dataset's processing puts back: nothing, the previous title, or the
        /// previous backward-pass target with the activity it was on.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.SumType)]
        public partial class RestorationStep
        {
            /// <summary>
            /// 0 is NoRestoration, 1 RestorePrevTitle and 2 RestoreBackwardPassTarget, matching the
            /// UnionCase indexes below; GetHashCode and CompareTo both rely on this numbering.
            /// </summary>
            internal readonly int _tag;

            internal RestorationStep(int _tag)
            {
                this._tag = _tag;
            }

            public int Tag => _tag;

            /// <summary>
            /// One instance is created once and shared, so every NoRestoration is the same object.
            /// </summary>
            public static RestorationStep NoRestoration { [CompilationMapping(SourceConstructFlags.UnionCase, 0)] get; } = new RestorationStep(0);

            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            public static RestorationStep NewRestorePrevTitle(string item)
            {
                return new RestorePrevTitle(item);
            }

            [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
            public static RestorationStep NewRestoreBackwardPassTarget(Primavera.Scheduling.Engine.BackwardPassTarget item1, Da.Shared.ElementHandle item2)
            {
                return new RestoreBackwardPassTarget(item1, item2);
            }

            /// <summary>
            /// Mixes the case's fields into a fixed constant. The title uses its own string hash,
            /// while the target's two parts go through comp.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                switch (this)
                {
                    case RestorePrevTitle title:
                        // A null title counts as 0, so RestorePrevTitle(null) hashes to
                        // -1640531527 + 0 + 64 = -1640531463.
                        return -1640531527 + (title.item == null ? 0 : title.item.GetHashCode()) + (1 << 6);
                    case RestoreBackwardPassTarget target:
                        return -1640531527 + target.item2.GetHashCode(comp) + ((target.item1.GetHashCode(comp) << 6) + 2);
                    default:
                        // NoRestoration has no fields, so its tag (0) is its hash.
                        return _tag;
                }
            }

            /// <summary>
            /// Orders by tag, then by the title (ordinal), or by the target (the activity target
            /// before the project finish, activities by id) and then the handle's id.
            /// </summary>
            public int CompareTo(RestorationStep obj)
            {
                // A null argument sorts first, so any step is greater than null.
                if (obj == null)
                {
                    return 1;
                }
                if (_tag != obj._tag)
                {
                    // Different cases order by tag alone: NoRestoration comes before a title, and
                    // a title before a target, whatever their contents.
                    return _tag.CompareTo(obj._tag);
                }
                switch (this)
                {
                    case RestorePrevTitle title:
                        // CompareOrdinal compares UTF-16 code units and puts a null title before
                        // any string.
                        return string.CompareOrdinal(title.item, ((RestorePrevTitle)obj).item);
                    case RestoreBackwardPassTarget target:
                        var other = (RestoreBackwardPassTarget)obj;
                        // Example: two Activity targets holding 3 and 7 give -1 here. Two targets
                        // of the same non-activity case give 0 and fall through to the handle ids.
                        int byTarget = target.item1.Tag != other.item1.Tag
                            ? target.item1.Tag.CompareTo(other.item1.Tag)
                            : target.item1 is Primavera.Scheduling.Engine.BackwardPassTarget.Activity activity
                                ? activity.Item.CompareTo(((Primavera.Scheduling.Engine.BackwardPassTarget.Activity)other.item1).Item)
                                : 0;
                        return byTarget != 0 ? byTarget : target.item2.id.CompareTo(other.item2.id);
                    default:
                        // Both are NoRestoration, which carry nothing to tell them apart.
                        return 0;
                }
            }

            public int CompareTo(object obj)
            {
                // A non-RestorationStep obj throws InvalidCastException, while null passes the
                // cast and compares as greater-than-null above.
                return CompareTo((RestorationStep)obj);
            }

            public int CompareTo(object obj, IComparer comp)
            {
                // Orders exactly as the typed overload, with the same null and cast behaviour.
                return CompareTo((RestorationStep)obj);
            }
        }
    }
}
