/*
 * Three unrelated helpers: the least of ten ints, an F# value option turned into a reference
 * option, and a value tuple with only its second item mapped.
 */
using System;
using Microsoft.FSharp.Core;

namespace UtilFs {
    public static class General {
        /// <summary>
        /// Takes minima pairwise in a balanced tree of Math.Min calls.
        /// </summary>
        public static int min10(int a, int b, int c, int d, int e, int f, int g, int h, int i, int j) =>
            Math.Min(Math.Min(Math.Min(Math.Min(a, b), Math.Min(c, d)), Math.Min(Math.Min(e, f), Math.Min(g, h))), Math.Min(i, j));
    }

    public static class ValueOption {
        public static FSharpOption<T> toOption<T>(FSharpValueOption<T> option) =>
            option.IsSome ? FSharpOption<T>.Some(option.Value) : FSharpOption<T>.None;
    }

    public static class VTuple2 {
        public static ValueTuple<A, C> mapSnd<A, B, C>(FSharpFunc<B, C> mapping, ValueTuple<A, B> tuple) =>
            (tuple.Item1, mapping.Invoke(tuple.Item2));
    }
}
