/*
 * Defines message cases of the nested Msg type, each a sealed-off subclass that carries a fixed
 * payload and passes its own integer constant to the Msg base constructor. The payload is held in
 * internal readonly fields, set only by the internal constructor, and read through public
 * properties. Because the constructors are internal, only code in this assembly can create the
 * messages, while outside code can still inspect them. The cases cover node and snapshot activity
 * flags, stored dataset opening and removal, analysis set naming, dataset load outcomes, two
 * dialog requests and operation completion.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Da.Cs;
using Da.Shared;


namespace Da
{
	public static partial class DatasetManagement
	{
		public partial class Msg
		{
			public partial class RemoveNode : Msg
			{
				/// <summary>
				/// Gives read access to this case's item field, like the property-over-field
				/// pattern the other cases below follow.
				/// </summary>
				public int Item => item;
			}

			/// <summary>
			/// Carries an int and a bool together; nothing here checks the int, so any value,
			/// negative included, is stored as given.
			/// </summary>
			public class SetNodeIsActive : Msg
			{
				internal readonly int item1;

				internal readonly bool item2;

				public int Item1 => item1;

				public bool Item2 => item2;

				/// <summary>
				/// Asks the trimmer to keep every public and non-public field and property of Msg
				/// whenever this constructor is kept, so code that reaches those members by
				/// reflection still finds them after trimming.
				/// </summary>
				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal SetNodeIsActive(int item1, bool item2) : base(9)
				{
					// Both fields are readonly, so this constructor is the only place they are set
					// and the message cannot change once built.
					this.item1 = item1;
					this.item2 = item2;
				}
			}

			/// <summary>
			/// Same int and bool shape as SetNodeIsActive; only the constant passed to the base
			/// constructor tells the two apart at the Msg level.
			/// </summary>
			public class SetSnapshotIsActive : Msg
			{
				internal readonly int item1;

				internal readonly bool item2;

				public int Item1 => item1;

				public bool Item2 => item2;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal SetSnapshotIsActive(int item1, bool item2) : base(10)
				{
					this.item1 = item1;
					this.item2 = item2;
				}
			}

			/// <summary>
			/// Holds just one bool, with no index, unlike the per-snapshot case above.
			/// </summary>
			public class SetAllSnapshotsAreActive : Msg
			{
				internal readonly bool item;

				public bool Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal SetAllSnapshotsAreActive(bool item) : base(11)
				{
					this.item = item;
				}
			}

			/// <summary>
			/// Unlike most cases here, the field uses a leading underscore and the property a
			/// lower-case name, so callers read id rather than Item.
			/// </summary>
			public class OpenStoredDataset : Msg
			{
				internal readonly int _id;

				public int id => _id;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal OpenStoredDataset(int _id) : base(13)
				{
					this._id = _id;
				}
			}

			public class RemoveStoredDataset : Msg
			{
				internal readonly int item;

				public int Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal RemoveStoredDataset(int item) : base(15)
				{
					this.item = item;
				}
			}

			/// <summary>
			/// Shares the single int payload shape with RemoveStoredDataset; the two differ only in
			/// type and base constant.
			/// </summary>
			public class RemoveStoredDatasetCompleted : Msg
			{
				internal readonly int item;

				public int Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal RemoveStoredDatasetCompleted(int item) : base(16)
				{
					this.item = item;
				}
			}

			/// <summary>
			/// The string is stored as passed, so a null or empty name reaches any handler
			/// unchanged.
			/// </summary>
			public class UpdateAnalysisSetName : Msg
			{
				internal readonly string item;

				public string Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal UpdateAnalysisSetName(string item) : base(17)
				{
					this.item = item;
				}
			}

			public class UpdateAnalysisSetEncodingIdx : Msg
			{
				internal readonly int item;

				public int Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal UpdateAnalysisSetEncodingIdx(int item) : base(18)
				{
					this.item = item;
				}
			}

			/// <summary>
			/// Wraps a successful load result; the failure case below carries a LoadFailureInfo
			/// instead, so a handler can branch on the message type.
			/// </summary>
			public class LoadDatasetSucceeded : Msg
			{
				internal readonly DelayCalculation.LoadedDataset item;

				public DelayCalculation.LoadedDataset Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal LoadDatasetSucceeded(DelayCalculation.LoadedDataset item) : base(21)
				{
					this.item = item;
				}
			}

			public class LoadDatasetFailed : Msg
			{
				internal readonly DelayCalculation.LoadFailureInfo item;

				public DelayCalculation.LoadFailureInfo Item => item;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal LoadDatasetFailed(DelayCalculation.LoadFailureInfo item) : base(22)
				{
					this.item = item;
				}
			}

			/// <summary>
			/// Bundles four values for one dialog request so a handler gets them together in a
			/// single message.
			/// </summary>
			public class ShowUnalignedActivitiesDialog : Msg
			{
				internal readonly DatasetManagement.StoredDataset _storedDataset;

				internal readonly string _datasetName;

				internal readonly DelayCalculation.LoadedDataset _dataset;

				/// <summary>
				/// The dictionary is a reference type, so this field points to the caller's
				/// instance and later changes to it show through unalignedActivities.
				/// </summary>
				internal readonly Dictionary<int, int[]> _unalignedActivities;

				public DatasetManagement.StoredDataset storedDataset => _storedDataset;

				public string datasetName => _datasetName;

				public DelayCalculation.LoadedDataset dataset => _dataset;

				public Dictionary<int, int[]> unalignedActivities => _unalignedActivities;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal ShowUnalignedActivitiesDialog(DatasetManagement.StoredDataset _storedDataset, string _datasetName, DelayCalculation.LoadedDataset _dataset, Dictionary<int, int[]> _unalignedActivities) : base(23)
				{
					this._storedDataset = _storedDataset;
					this._datasetName = _datasetName;
					this._dataset = _dataset;
					this._unalignedActivities = _unalignedActivities;
				}
			}

			/// <summary>
			/// Carries a single bool choice and nothing else.
			/// </summary>
			public class SetShouldAlignActivities : Msg
			{
				internal readonly bool _shouldAlign;

				public bool shouldAlign => _shouldAlign;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal SetShouldAlignActivities(bool _shouldAlign) : base(24)
				{
					this._shouldAlign = _shouldAlign;
				}
			}

			/// <summary>
			/// Mixes underscore fields with the item3 name, so the third value is read through
			/// Item3, not a lower-case property.
			/// </summary>
			public class ShowRdaConversionDialog : Msg
			{
				internal readonly DatasetManagement.StoredDataset _storedDataset;

				internal readonly string _datasetName;

				internal readonly DelayCalculation.LoadedDataset item3;

				public DatasetManagement.StoredDataset storedDataset => _storedDataset;

				public string datasetName => _datasetName;

				public DelayCalculation.LoadedDataset Item3 => item3;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal ShowRdaConversionDialog(DatasetManagement.StoredDataset _storedDataset, string _datasetName, DelayCalculation.LoadedDataset item3) : base(27)
				{
					this._storedDataset = _storedDataset;
					this._datasetName = _datasetName;
					this.item3 = item3;
				}
			}

			/// <summary>
			/// Pairs an output directory string with an int count of files with errors; both are
			/// stored without checks, so a null directory or a negative count is kept as given.
			/// </summary>
			public class ObfuscateDatasetCompleted : Msg
			{
				internal readonly string _outputDir;

				internal readonly int _filesWithError;

				public string outputDir => _outputDir;

				public int filesWithError => _filesWithError;

				[DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(Msg))]
				internal ObfuscateDatasetCompleted(string _outputDir, int _filesWithError) : base(33)
				{
					this._outputDir = _outputDir;
					this._filesWithError = _filesWithError;
				}
			}

			public partial class OperationCompleted : Msg
			{
				/// <summary>
				/// No constructor for this case appears here, and being readonly these fields can
				/// be assigned only in one.
				/// </summary>
				internal readonly DatasetManagement.OpenProjectModel item1;

				internal readonly bool _saveDatasetFiles;
			}
		}
	}
}
