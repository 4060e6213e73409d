using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace UtilFs.Collections {
    /// <summary>
    /// An array indexed by an id type; the raw array is exposed for the hot loops that index it
    /// directly. Equality and hashing are structural over the elements.
    /// </summary>
    [Serializable]
    public sealed class TypedIndexArray<T> : IStructuralEquatable, IEquatable<TypedIndexArray<T>> {
        public T[] rawArrayUnsafe;

        public TypedIndexArray(T[] rawArray) {
            rawArrayUnsafe = rawArray;
        }

        public bool Equals(TypedIndexArray<T> other) => Equals(other, LanguagePrimitives.GenericEqualityComparer);

        public override bool Equals(object obj) => Equals(obj, LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(object other, IEqualityComparer comp) =>
            other is TypedIndexArray<T> that
            && ((IStructuralEquatable)rawArrayUnsafe).Equals(that.rawArrayUnsafe, comp);

        public int GetHashCode(IEqualityComparer comp) => ((IStructuralEquatable)rawArrayUnsafe).GetHashCode(comp);

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// A set that cannot be changed after it is built; two sets are equal when they hold the same
    /// elements.
    /// </summary>
    [Serializable]
    public sealed class ReadOnlyHashSet<T> : IReadOnlyCollection<T>, IStructuralEquatable, IEquatable<ReadOnlyHashSet<T>> {
        readonly HashSet<T> items;

        public ReadOnlyHashSet(IEnumerable<T> items) {
            this.items = new HashSet<T>(items);
        }

        public int Count => items.Count;

        public bool Contains(T item) => items.Contains(item);

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        public bool Equals(ReadOnlyHashSet<T> other) => other != null && items.SetEquals(other.items);

        public override bool Equals(object obj) => Equals(obj as ReadOnlyHashSet<T>);

        public bool Equals(object other, IEqualityComparer comp) => Equals(other as ReadOnlyHashSet<T>);

        public int GetHashCode(IEqualityComparer comp) {
            // Order-independent: the sum of the element hashes.
            var hash = 0;
            foreach (var item in items) {
                hash += comp.GetHashCode(item);
            }
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    public static class Array {
        /// <summary>
        /// Splits the array into runs of consecutive elements; a new run starts wherever
        /// sameChunk(previous, next) is false.
        /// </summary>
        public static T[][] chunk<T>(FSharpFunc<T, FSharpFunc<T, bool>> sameChunk, T[] xs) {
            var chunks = new List<T[]>();
            var start = 0;
            for (var i = 1; i <= xs.Length; i++) {
                if (i == xs.Length || !FSharpFunc<T, T>.InvokeFast(sameChunk, xs[i - 1], xs[i])) {
                    chunks.Add(xs[start..i]);
                    start = i;
                }
            }
            return chunks.ToArray();
        }
    }

    public static class ResizeArray {
        public static FSharpOption<int> tryFindIndex<T>(FSharpFunc<T, bool> predicate, List<T> xs) {
            var idx = xs.FindIndex(x => predicate.Invoke(x));
            return idx < 0 ? FSharpOption<int>.None : FSharpOption<int>.Some(idx);
        }

        /// <summary>Sorts the list in place by the key, keeping the order of equal keys.</summary>
        public static void sortBy<T, K>(FSharpFunc<T, K> projection, List<T> xs) {
            var sorted = SeqModule.ToArray(SeqModule.SortBy(projection, xs));
            xs.Clear();
            xs.AddRange(sorted);
        }
    }
}
