/*
 * Defines three Msg cases, each built through an internal constructor that passes its own integer
 * tag (34, 35, 36) to the base Msg constructor and stores its payload in fields read back through
 * read-only properties.
 */
using System;
using System.Collections;
using Microsoft.FSharp.Core;

namespace Da {
  public static partial class
    DatasetManagement {
    public partial class Msg :
      IEquatable<Msg>, IStructuralEquatable {
      /// <summary>Msg informing that an operation has a success result.</summary>
      public partial class OperationCompleted :
        Msg {
        /// <summary>
        /// Tag 34 marks this case; the model and save flag are stored as given, without null
        /// checks.
        /// </summary>
        internal OperationCompleted(OpenProjectModel item1, bool _saveDatasetFiles) : base(34) {
          this.item1 = item1;
          this._saveDatasetFiles = _saveDatasetFiles;
        }
        public OpenProjectModel Item1 { get { return item1; } }
        public bool saveDatasetFiles { get { return _saveDatasetFiles;  } }
      }

      public class OperationCompletedOrCanceled :
        Msg {
        internal readonly FSharpOption<OpenProjectModel> item;
        /// <summary>
        /// Tag 35; the payload is an F# option, so it may hold no model.
        /// </summary>
        internal OperationCompletedOrCanceled(FSharpOption<OpenProjectModel> item) : base(35) {
          this.item = item;
        }
        public FSharpOption<OpenProjectModel> Item { get { return item; } }
      }

      /// <summary>Msgs that don't require a success/failure result.</summary>
      public class External :
        Msg {
        internal readonly ExternalMsg item;
        /// <summary>
        /// Tag 36 marks a wrapped ExternalMsg, stored unchanged.
        /// </summary>
        internal External(ExternalMsg item) : base(36) {
          this.item = item;
        }
        public ExternalMsg Item { get { return item; } }
      }
    }
  }
}
