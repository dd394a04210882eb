using System;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Shared.Progress.Abstractions;
using Prism.Commands;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Progress
{
    /// <summary>
    /// The progress of one long task for the view: the task reports through Progress (on any
    /// thread; the reports reach the view model on the thread that created it) and watches
    /// CancellationToken, which CancelCommand cancels.
    /// </summary>
    public class ProgressViewModel : BindableBase, IAsyncDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private double _value;
        private bool _isIndeterminate = true;
        private string _status = string.Empty;
        private bool _disposed;

        public ProgressViewModel()
        {
            // Progress<T> posts each report to the synchronization context it was created on.
            Progress = new Progress<ProgressUpdate>(OnReport);
            CancelCommand = new DelegateCommand(Cancel, () => !_disposed && !_cancellation.IsCancellationRequested);
        }

        public IProgress<ProgressUpdate> Progress { get; }

        public CancellationToken CancellationToken => _cancellation.Token;

        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// How much is done, from 0 to 1.
        /// </summary>
        public double Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// Set while the reports give no fraction.
        /// </summary>
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            private set => SetProperty(ref _isIndeterminate, value);
        }

        public string Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        public void Cancel()
        {
            if (_disposed || _cancellation.IsCancellationRequested)
                return;
            _cancellation.Cancel();
            CancelCommand.RaiseCanExecuteChanged();
        }

        private void OnReport(ProgressUpdate update)
        {
            IsIndeterminate = !update.Fraction.HasValue;
            if (update.Fraction.HasValue)
                Value = Math.Max(0, Math.Min(1, update.Fraction.Value));
            if (update.Message != null)
                Status = update.Message;
        }

        public ValueTask DisposeAsync()
        {
            _disposed = true;
            _cancellation.Dispose();
            return default;
        }
    }
}
