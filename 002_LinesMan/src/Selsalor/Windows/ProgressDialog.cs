using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Selsalor.Windows {
	#region Exceptions

	[Serializable]
	class ProgressDialogCancellationExcpetion : Exception {
		public ProgressDialogCancellationExcpetion () { }
		public ProgressDialogCancellationExcpetion (string message) : base(message) { }
		public ProgressDialogCancellationExcpetion(string message, Exception innerException) : base(message, innerException) { }
		public ProgressDialogCancellationExcpetion(string format, params string[] arg) :base (String.Format (format, arg)) {}
		protected ProgressDialogCancellationExcpetion(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
	}

	#endregion

	class ProgressDialogResult {
		public object Result {
			get;
			private set;
		}

		public bool Cancelled {
			get;
			private set;
		}

		public Exception Error {
			get;
			private set;
		}

		public bool OperationFailed { get { return this.Error != null; } }

		public ProgressDialogResult(RunWorkerCompletedEventArgs e) {
			if(e.Cancelled) {
				this.Cancelled = true;
			}
			else if(e.Error != null) {
				this.Error = e.Error;
			}
			else {
				this.Result = e.Result;
			}
		}
	}
}
