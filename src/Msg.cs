/*
 * Defines several cases of the nested Msg type. Each case is a subclass that passes its own
 * integer tag (62, 63, 64, 69, 70) to the Msg base constructor and keeps its payload in readonly
 * fields behind read-only properties. The CompilationMapping attribute on each property repeats
 * that tag and gives the field's zero-based position within the case. Constructors are internal,
 * so only code in the same assembly can create cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da
{
    public static partial class Program
    {
        public partial class Msg : IEquatable<Msg>, IStructuralEquatable
        {
            public partial class GoToGanttActivity : Msg
            {
                /// <summary>
                /// The ValueOption argument lets this case carry no integer at all, and the focus
                /// behavior is stored beside it unchanged.
                /// </summary>
                internal GoToGanttActivity(FSharpValueOption<int> item1, ActivityFocusBehavior focusBehavior) : base(62)
                {
                    this.item1 = item1;
                    this._focusBehavior = focusBehavior;
                }

                /// <summary>
                /// Tag 62 matches the base-constructor argument, and positions 0 and 1 put Item1
                /// before focusBehavior.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 62, 0)]
                public FSharpValueOption<int> Item1 { get => item1; }

                [CompilationMapping(SourceConstructFlags.Field, 62, 1)]
                public ActivityFocusBehavior focusBehavior { get => _focusBehavior; }
            }

            public class ChangeRevisionSortKey : Msg
            {
                internal readonly SyntheticEventKind item1;

                internal readonly int _keyNumber;

                internal readonly RevisionKey item3;

                /// <summary>
                /// This case has the same leading (SyntheticEventKind, int) fields as
                /// ChangeRevisionSortKeyDirection, so only the third field's type and the tag (63
                /// versus 64) tell the two apart.
                /// </summary>
                internal ChangeRevisionSortKey(SyntheticEventKind item1, int keyNumber, RevisionKey item3) : base(63)
                {
                    this.item1 = item1;
                    this._keyNumber = keyNumber;
                    this.item3 = item3;
                }

                [CompilationMapping(SourceConstructFlags.Field, 63, 0)]
                public SyntheticEventKind Item1 { get => item1; }

                [CompilationMapping(SourceConstructFlags.Field, 63, 1)]
                public int keyNumber { get => _keyNumber; }

                /// <summary>
                /// Position 2 makes RevisionKey the last of the three fields, after Item1 at 0 and
                /// keyNumber at 1.
                /// </summary>
                [CompilationMapping(SourceConstructFlags.Field, 63, 2)]
                public RevisionKey Item3 { get => item3; }
            }

            public class ChangeRevisionSortKeyDirection : Msg
            {
                internal readonly SyntheticEventKind item1;

                internal readonly int _keyNumber;

                internal readonly RevisionKeyDirection item3;

                internal ChangeRevisionSortKeyDirection(SyntheticEventKind item1, int keyNumber, RevisionKeyDirection item3) : base(64)
                {
                    this.item1 = item1;
                    this._keyNumber = keyNumber;
                    this.item3 = item3;
                }

                [CompilationMapping(SourceConstructFlags.Field, 64, 0)]
                public SyntheticEventKind Item1 { get => item1; }

                [CompilationMapping(SourceConstructFlags.Field, 64, 1)]
                public int keyNumber { get => _keyNumber; }

                [CompilationMapping(SourceConstructFlags.Field, 64, 2)]
                public RevisionKeyDirection Item3 { get => item3; }
            }

            public class ErrorOccurred : Msg
            {
                internal readonly Exception item;

                /// <summary>
                /// The exception is held by reference exactly as it was passed, and tag 69
                /// identifies this case.
                /// </summary>
                internal ErrorOccurred(Exception item) : base(69)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 69, 0)]
                public Exception Item { get => item; }
            }

            public class CompoundMsg : Msg
            {
                internal readonly IEnumerable<Msg> item;

                /// <summary>
                /// The sequence reference is stored without being enumerated, so its messages are
                /// produced only when something iterates Item, and a lazily built sequence may
                /// repeat its work on each iteration.
                /// </summary>
                internal CompoundMsg(IEnumerable<Msg> item) : base(70)
                {
                    this.item = item;
                }

                [CompilationMapping(SourceConstructFlags.Field, 70, 0)]
                public IEnumerable<Msg> Item { get => item; }
            }
        }
    }
}
