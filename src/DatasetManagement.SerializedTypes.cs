/*
 * Defines the immutable records that dataset persistence reads and writes: dataset info,
 * per-project snapshots, and a dataset that holds arrays of file tuples, each with its own
 * snapshot array. Each record gets structural equality and hashing from F# LanguagePrimitives, and
 * an IsMissing flag marked JsonIgnore that reports absent required values.
 * SerializedDataset.IsMissingData walks its nested arrays and calls
 * SerializedSnapshot.IsMissingData on every snapshot it holds, so one incomplete snapshot marks
 * the whole dataset incomplete. Equals(object) overloads cast and then delegate to the typed
 * Equals. A small reference holder for an application context closes the file.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.FSharp.Core;
using Newtonsoft.Json;

namespace Da;

public static partial class DatasetManagement
{
  public static partial class Persistence
  {
    public sealed partial class SerializedDatasetInfo : IEquatable<SerializedDatasetInfo>, IStructuralEquatable
    {
      /// <summary>
      /// Comparer-aware equality: a non-SerializedDatasetInfo or null argument fails the cast and
      /// returns false. The nullable fields go through comp, while name uses ordinal,
      /// case-sensitive string.Equals regardless of comp. &amp;&amp; stops at the first mismatch,
      /// so the field order only affects speed, not the result.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        SerializedDatasetInfo a = obj as SerializedDatasetInfo;

        if (a == null)
        {
          return false;
        }

        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid?>(comp, id, a.id)
          && string.Equals(name, a.name)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int?>(comp, encodingIdx, a.encodingIdx)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime?>(comp, created, a.created)
          && LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime?>(comp, modified, a.modified);
      }

      /// <summary>
      /// JsonIgnore keeps this computed flag out of the serialized JSON, so it is never written and
      /// never expected on read.
      /// </summary>
      [JsonIgnore]
      public bool IsMissingRequiredData
      {
        // encodingIdx is deliberately not required here. An empty name counts as present; only
        // null fails.
        get => !id.HasValue || name is null || !created.HasValue || !modified.HasValue;
      }

      /// <summary>
      /// Same field order as the comparer overload, but the nullable fields use F#'s built-in
      /// generic equality instead of a caller-supplied comparer. A null argument returns false.
      /// </summary>
      public bool Equals(SerializedDatasetInfo obj)
      {
        if (obj == null)
        {
          return false;
        }

        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid?>(id, obj.id)
          && string.Equals(name, obj.name)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<int?>(encodingIdx, obj.encodingIdx)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime?>(created, obj.created)
          && LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime?>(modified, obj.modified);
      }

      /// <summary>
      /// Routes any object to the typed overload after the cast; other types and null return false.
      /// </summary>
      public override bool Equals(object obj)
      {
        SerializedDatasetInfo a = obj as SerializedDatasetInfo;

        if (a != null)
        {
          return Equals(a);
        }

        return false;
      }
    }

    /// <summary>
    /// Snapshot record: all values are set once in the constructor and exposed only through
    /// getters. The internal backing fields can still be assigned from inside the assembly.
    /// </summary>
    [Serializable]
    public sealed class SerializedSnapshot : IEquatable<SerializedSnapshot>, IStructuralEquatable
    {
      public string projectId
      {
        [DebuggerNonUserCode]
        get => this._projectId;
      }

      public string projectName
      {
        [DebuggerNonUserCode]
        get => this._projectName;
      }

      public DateTime? dataDate
      {
        [DebuggerNonUserCode]
        get => this._dataDate;
      }

      public bool? isActive
      {
        [DebuggerNonUserCode]
        get => this._isActive;
      }

      public DateTime? lastSuccessfulLoadTime
      {
        [DebuggerNonUserCode]
        get => this._lastSuccessfulLoadTime;
      }

      public DateTime? rdaConversionTime
      {
        [DebuggerNonUserCode]
        get => this._rdaConversionTime;
      }

      /// <summary>
      /// Backing fields are hidden from the debugger, so the inspector shows only the getter
      /// properties.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _projectId;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string _projectName;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DateTime? _dataDate;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool? _isActive;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DateTime? _lastSuccessfulLoadTime;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal DateTime? _rdaConversionTime;

      /// <summary>
      /// DynamicDependency tells the trimmer to keep every public and non-public field and property
      /// of this type, so reflection-based code such as the JSON serializer can still reach them
      /// after trimming.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SerializedSnapshot))]
      public SerializedSnapshot(string projectId, string projectName, DateTime? dataDate, bool? isActive, DateTime? lastSuccessfulLoadTime, DateTime? rdaConversionTime)
      {
        this._projectId = projectId;
        this._projectName = projectName;
        this._dataDate = dataDate;
        this._isActive = isActive;
        this._lastSuccessfulLoadTime = lastSuccessfulLoadTime;
        this._rdaConversionTime = rdaConversionTime;
      }

      /// <summary>
      /// Uses F#'s "%+A" structured format, which prints the record with its field names and
      /// values.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SerializedSnapshot, string>>(
          new PrintfFormat<FSharpFunc<SerializedSnapshot, string>, Unit, string, string, SerializedSnapshot>("%+A")
          ).Invoke(this);
      }

      /// <summary>
      /// Folds the six fields from last (rdaConversionTime) back to first (projectId), starting
      /// from 0. Each step computes a = constant + (fieldHash + (a &lt;&lt; 6) + (a &gt;&gt; 2)).
      /// For example, if a is 4 before a step, the mixing term adds (4&lt;&lt;6)+(4&gt;&gt;2) =
      /// 256+1 = 257 to the field hash. Because of this mixing, swapping two field values changes
      /// the result.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int a = 0;
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime?>(comp, this._rdaConversionTime) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime?>(comp, this._lastSuccessfulLoadTime) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<bool?>(comp, this._isActive) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime?>(comp, this._dataDate) + ((a << 6) + (a >> 2)));
        int num = -1640531527;
        string text = this._projectName;
        int num2;

        // A null string contributes 0. The two strings use string.GetHashCode directly, not comp,
        // which matches the ordinal string.Equals used in both Equals overloads.
        if (text == null)
        {
          num2 = 0;
        }
        else
        {
          num2 = text.GetHashCode();
        }

        a = num + (num2 + ((a << 6) + (a >> 2)));
        int num3 = -1640531527;
        text = this._projectId;
        int num4;

        if (text == null)
        {
          num4 = 0;
        }
        else
        {
          num4 = text.GetHashCode();
        }

        a = num3 + (num4 + ((a << 6) + (a >> 2)));
        return a;
      }

      /// <summary>
      /// Compares the fields in declaration order and returns false at the first mismatch. The
      /// nested ifs are equivalent to one chain of &amp;&amp;.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        SerializedSnapshot a = obj as SerializedSnapshot;

        if (a == null)
        {
          return false;
        }

        // String fields use ordinal, case-sensitive comparison and ignore comp. Two nulls compare
        // equal.
        if (string.Equals(this._projectId, a._projectId))
        {
          if (string.Equals(this._projectName, a._projectName))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime?>(comp, this._dataDate, a._dataDate))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<bool?>(comp, this._isActive, a._isActive))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime?>(comp, this._lastSuccessfulLoadTime, a._lastSuccessfulLoadTime))
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime?>(comp, this._rdaConversionTime, a._rdaConversionTime);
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

      /// <summary>
      /// Excluded from JSON like the other computed flags. It must stay in step with the fields
      /// that loaders treat as required.
      /// </summary>
      [JsonIgnore]
      public bool IsMissingData
      {
        // lastSuccessfulLoadTime and rdaConversionTime may be null without making the snapshot
        // incomplete. The other four fields may not.
        get => this._projectId is null || this._projectName is null || !this._dataDate.HasValue || !this._isActive.HasValue;
      }

      /// <summary>
      /// Typed equality over the same six fields, using F#'s default generic equality for the
      /// nullable values.
      /// </summary>
      public bool Equals(SerializedSnapshot obj)
      {
        if (obj == null)
        {
          return false;
        }

        if (string.Equals(this._projectId, obj._projectId))
        {
          if (string.Equals(this._projectName, obj._projectName))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime?>(this._dataDate, obj._dataDate))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<bool?>(this._isActive, obj._isActive))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime?>(this._lastSuccessfulLoadTime, obj._lastSuccessfulLoadTime))
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime?>(this._rdaConversionTime, obj._rdaConversionTime);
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

      /// <summary>
      /// Delegates to the typed overload when the cast succeeds, otherwise returns false.
      /// </summary>
      public override bool Equals(object obj)
      {
        SerializedSnapshot a = obj as SerializedSnapshot;

        if (a != null)
        {
          return Equals(a);
        }

        return false;
      }

      /// <summary>
      /// Uses F#'s default generic comparer, so the hash is consistent with the typed Equals above.
      /// </summary>
      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }
    }

    /// <summary>
    /// Dataset record: an optional id, folder lists, and file tuples. Each root file pairs a path
    /// with snapshots; each nested file adds a nullable flag between the path and the snapshots.
    /// </summary>
    [Serializable]
    public sealed class SerializedDataset : IEquatable<SerializedDataset>, IStructuralEquatable
    {
      public Guid? id
      {
        [DebuggerNonUserCode]
        get => this._id;
      }

      public string[] rootFolders
      {
        [DebuggerNonUserCode]
        get => this._rootFolders;
      }

      public (string, SerializedSnapshot[])[] rootXerFiles
      {
        [DebuggerNonUserCode]
        get => this._rootXerFiles;
      }

      public (string, bool?, SerializedSnapshot[])[] nestedXerFiles
      {
        [DebuggerNonUserCode]
        get => this._nestedXerFiles;
      }

      public bool alignActivities
      {
        [DebuggerNonUserCode]
        get => this._alignActivities;
      }

      public string[] inactiveNestedFolders
      {
        [DebuggerNonUserCode]
        get => this._inactiveNestedFolders;
      }

      /// <summary>
      /// Arrays are stored by reference as passed to the constructor. Changes made to the caller's
      /// array show up here and alter hashing and equality.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Guid? _id;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string[] _rootFolders;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal (string, SerializedSnapshot[])[] _rootXerFiles;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal (string, bool?, SerializedSnapshot[])[] _nestedXerFiles;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool _alignActivities;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal string[] _inactiveNestedFolders;

      /// <summary>
      /// Same trimming protection as SerializedSnapshot, keeping all fields and properties
      /// reachable by reflection.
      /// </summary>
      [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(SerializedDataset))]
      public SerializedDataset(Guid? id, string[] rootFolders, (string, SerializedSnapshot[])[] rootXerFiles, (string, bool?, SerializedSnapshot[])[] nestedXerFiles, bool alignActivities, string[] inactiveNestedFolders)
      {
        this._id = id;
        this._rootFolders = rootFolders;
        this._rootXerFiles = rootXerFiles;
        this._nestedXerFiles = nestedXerFiles;
        this._alignActivities = alignActivities;
        this._inactiveNestedFolders = inactiveNestedFolders;
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<SerializedDataset, string>>(
          new PrintfFormat<FSharpFunc<SerializedDataset, string>, Unit, string, string, SerializedDataset>("%+A")
          ).Invoke(this);
      }

      /// <summary>
      /// Same fold as SerializedSnapshot, from inactiveNestedFolders back to id. The array and
      /// tuple fields are hashed by content through F# generic hashing, so two datasets built from
      /// equal but separate arrays hash alike.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        int a = 0;
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, this._inactiveNestedFolders) + ((a << 6) + (a >> 2)));
        // A bool has no null case, so its own GetHashCode is used directly.
        a = -1640531527 + (this._alignActivities.GetHashCode() + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<(string, bool?, SerializedSnapshot[])[]>(comp, this._nestedXerFiles) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<(string, SerializedSnapshot[])[]>(comp, this._rootXerFiles) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<string[]>(comp, this._rootFolders) + ((a << 6) + (a >> 2)));
        a = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Guid?>(comp, this._id) + ((a << 6) + (a >> 2)));
        return a;
      }

      public override int GetHashCode()
      {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Arrays and tuples are compared element by element via comp, including the snapshots inside
      /// them, which use their own structural Equals. alignActivities is a plain bool comparison.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        SerializedDataset a = obj as SerializedDataset;

        if (a == null)
        {
          return false;
        }

        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Guid?>(comp, this._id, a._id))
        {
          if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comp, this._rootFolders, a._rootFolders))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<(string, SerializedSnapshot[])[]>(comp, this._rootXerFiles, a._rootXerFiles))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<(string, bool?, SerializedSnapshot[])[]>(comp, this._nestedXerFiles, a._nestedXerFiles))
              {
                if (this._alignActivities == a._alignActivities)
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<string[]>(comp, this._inactiveNestedFolders, a._inactiveNestedFolders);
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

      [JsonIgnore]
      public bool IsMissingData
      {
        // Returns true as soon as any required piece is null. Empty arrays pass, because
        // Array.Exists on an empty array is false, so a dataset with no folders or files is not
        // missing data.
        get
        {
          // id must have a value and the root folder list must exist with no null paths.
          if (!this._id.HasValue || this._rootFolders is null
            || Array.Exists(this._rootFolders, folder => folder is null))
          {
            return true;
          }

          // Each root file needs a path and a snapshot array without null entries.
          if (this._rootXerFiles is null
            || Array.Exists(this._rootXerFiles,
                 file => file.Item1 is null || file.Item2 is null || Array.Exists(file.Item2, snapshot => snapshot is null || snapshot.IsMissingData)))
          {
            return true;
          }

          // Unlike a root file, a nested file's nullable flag must also have a value. A snapshot
          // missing its projectName, for example, makes this whole check return true.
          if (this._nestedXerFiles is null
            || Array.Exists(this._nestedXerFiles,
                 file => file.Item1 is null || !file.Item2.HasValue || file.Item3 is null || Array.Exists(file.Item3, snapshot => snapshot is null || snapshot.IsMissingData)))
          {
            return true;
          }

          // A null list fails, but an empty list passes.
          if (this._inactiveNestedFolders is null)
          {
            return true;
          }

          // The last condition is returned directly: true only if some inactive folder entry is
          // null.
          return Array.Exists(this._inactiveNestedFolders, folder => folder is null);
        }
      }

      /// <summary>
      /// Typed equality in declaration order. The array fields are compared structurally by F#
      /// generic equality rather than by reference.
      /// </summary>
      public bool Equals(SerializedDataset obj)
      {
        if (obj == null)
        {
          return false;
        }

        if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Guid?>(this._id, obj._id))
        {
          if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(this._rootFolders, obj._rootFolders))
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<(string, SerializedSnapshot[])[]>(this._rootXerFiles, obj._rootXerFiles))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<(string, bool?, SerializedSnapshot[])[]>(this._nestedXerFiles, obj._nestedXerFiles))
              {
                if (this._alignActivities == obj._alignActivities)
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(this._inactiveNestedFolders, obj._inactiveNestedFolders);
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

      /// <summary>
      /// Delegates to the typed overload when the cast succeeds, otherwise returns false.
      /// </summary>
      public override bool Equals(object obj)
      {
        SerializedDataset a = obj as SerializedDataset;

        if (a != null)
        {
          return Equals(a);
        }

        return false;
      }
    }

    /// <summary>
    /// Wraps one Types.ApplicationContext in a reference object. Its public field can be
    /// reassigned, so everyone holding the same holder sees the new context.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    internal sealed class ApplicationContextHolder
    {
      public Types.ApplicationContext appCtx;
      public ApplicationContextHolder(Types.ApplicationContext appCtx)
      {
        this.appCtx = appCtx;
      }
    }
  }
}
