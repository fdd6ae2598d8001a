/*
 * Runs an Action on a BackgroundWorker behind a modal window with an indeterminate progress bar,
 * and returns how the Action ended. Execute builds the dialog, starts the worker once the window
 * has loaded, and blocks in ShowDialog. The worker's completion handler records a
 * ProgressDialogResult and closes the window; closing is refused while the worker is busy. Current
 * exposes the open dialog so the operation can call Report from its own thread to update the
 * optional sub-label.
 */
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

		/// <summary>
		/// Exactly one of Cancelled, Error or Result is filled. Cancelled and Error are checked
		/// first because reading e.Result throws when the work was cancelled or failed.
		/// </summary>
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

	class ProgressDialogSettings {
		/// <summary>
		/// A shared preset that shows the sub-label; pass new ProgressDialogSettings(false) to hide
		/// it.
		/// </summary>
		public static ProgressDialogSettings WithSubLabel = new ProgressDialogSettings(true);

		public bool ShowSubLabel {
			get;
			private set;
		}

		public ProgressDialogSettings(bool showSubLabel) {
			this.ShowSubLabel = showSubLabel;
		}
	}

	/// <summary>
	/// A modal dialog that shows a label while an operation runs on a BackgroundWorker, and closes
	/// when the operation ends.
	/// </summary>
	class ProgressDialog : Window {
		public static ProgressDialog Current {
			get;
			private set;
		}

		private readonly TextBlock subLabel = new TextBlock();
		private readonly BackgroundWorker worker = new BackgroundWorker();
		private ProgressDialogResult result;

		private ProgressDialog(Window owner, string label, ProgressDialogSettings settings) {
			this.Owner = owner;
			this.Title = label;
			this.Width = 360;
			this.SizeToContent = SizeToContent.Height;
			this.ResizeMode = ResizeMode.NoResize;
			this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			StackPanel panel = new StackPanel();
			panel.Margin = new Thickness(10);
			panel.Children.Add(new TextBlock() { Text = label });
			if(settings.ShowSubLabel) {
				// When the sub-label is not added, Report still sets its Text, but nothing shows.
				panel.Children.Add(this.subLabel);
			}
			panel.Children.Add(new ProgressBar() { IsIndeterminate = true, Height = 16, Margin = new Thickness(0, 10, 0, 0) });
			this.Content = panel;

			// The dialog stays until the operation has ended.
			this.Closing += (sender, e) => e.Cancel = this.worker.IsBusy;
		}

		public static ProgressDialogResult Execute(Window owner, string label, Action operation, ProgressDialogSettings settings) {
			ProgressDialog dialog = new ProgressDialog(owner, label, settings);
			dialog.worker.DoWork += (sender, e) => operation();
			dialog.worker.RunWorkerCompleted += (sender, e) => {
				// The result is set before Close. By this point IsBusy is false, so the Closing
				// handler lets the window close.
				dialog.result = new ProgressDialogResult(e);
				dialog.Close();
			};
			// The worker starts only once the window has loaded, so the operation cannot finish
			// and call Close before ShowDialog has shown the window.
			dialog.Loaded += (sender, e) => dialog.worker.RunWorkerAsync();

			Current = dialog;
			// An exception thrown by the operation does not propagate out of Execute; it arrives
			// in the result's Error instead.
			try {
				dialog.ShowDialog();
			}
			finally {
				// Current is reset in finally, so it is cleared even if ShowDialog throws.
				Current = null;
			}
			return dialog.result;
		}

		/// <summary>
		/// Puts String.Format(format, args) into the sub-label; called from the worker's thread.
		/// </summary>
		public void Report(string format, params object[] args) {
			// The text is formatted on the caller's thread, and BeginInvoke queues the UI update
			// without waiting, so the worker is not blocked.
			string text = String.Format(format, args);
			this.Dispatcher.BeginInvoke(new Action(() => this.subLabel.Text = text));
		}
	}
}
