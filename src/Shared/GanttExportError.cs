/*
 * Adds the ScheduleExportFailed case, which carries the exporter's error, to the export error
 * union, along with the union's structural equality and hashing. Cases match by tag, and
 * ScheduleExportFailed also compares its error.
 */
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Gantt
    {
        public partial class ExportError
        {
            /// <summary>The schedule export failed with the exporter's error.</summary>
            public sealed class ScheduleExportFailed : ExportError
            {
                /// <summary>
                /// Marks Item as field 0 of union case 2 for F# reflection.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
                public Primavera.XerOutput.ExportScheduleError Item { get; }

                /// <summary>
                /// Passes tag 2 to the base; Equals compares this tag before it looks at Item.
                /// </summary>
                internal ScheduleExportFailed(Primavera.XerOutput.ExportScheduleError item) : base(2)
                {
                    Item = item;
                }
            }

            /// <summary>
            /// Uses F#'s ER comparer, under which NaN equals NaN, so a value always equals itself.
            /// </summary>
            public bool Equals(ExportError obj)
            {
                return Equals(obj, LanguagePrimitives.GenericEqualityERComparer);
            }

            /// <summary>
            /// Equal when the cases are the same and, for ScheduleExportFailed, the errors are equal.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (!(obj is ExportError other) || other._tag != _tag)
                {
                    return false;
                }
                // The tags match at this point, so other is also ScheduleExportFailed and the cast
                // holds; for any other case, equal tags are enough.
                return !(this is ScheduleExportFailed failed) || comp.Equals(failed.Item, ((ScheduleExportFailed)other).Item);
            }

            public int GetHashCode(IEqualityComparer comp)
            {
                // ScheduleExportFailed hashes by its error and other cases hash by their tag,
                // matching Equals.
                return this is ScheduleExportFailed failed ? comp.GetHashCode(failed.Item) : _tag;
            }
        }
    }
}
