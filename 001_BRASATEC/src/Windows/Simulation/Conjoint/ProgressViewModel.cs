/*
 * Tracks the progress of a long-running job: a worker drives it through IProgressMeter while a WPF
 * window binds to its properties and mirrors progress on the taskbar. The worker calls
 * SetParameters and Begin, then SetPosition or IncrementPosition, polls CheckForCancel, and
 * finally calls End. Position updates only write backing fields, and a timer started by Begin
 * later raises Value, Status and Percent notifications and copies Percent to the taskbar, which
 * throttles UI refreshes. Most methods that are called off the window's UI thread re-run their
 * body there through a synchronous Dispatcher.Invoke.
 */
using System;
using System.Windows;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Timers;

using BRASATEC.Application;
using BRASATEC.Windows.Application;


namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ProgressViewModel : ViewModelBase, IProgressMeter
    {
        /// <summary>
        /// When null, no dispatcher marshaling or taskbar updates happen, and Begin does not start
        /// the refresh timer.
        /// </summary>
        public Window ParentWindow { get; set; }

        private bool _isindeterminate;
        private bool _allowcancel = true;
        private double _min;
        private double _max = 100;
        private double _increment = 1;
        private double _value;
        private string _status = String.Empty;

        private bool _shouldcancel;
        /// <summary>
        /// Max minus Min, recomputed only in SetParameters, so setting Min or Max through their
        /// properties leaves Percent using the old range.
        /// </summary>
        private double _range;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why TimerElapsed
        /// checks dispatcher access.
        /// </summary>
        private readonly Timer _timer;

        public bool IsIndeterminate
        {
            get
            {
                return _isindeterminate;
            }
            set
            {
                _isindeterminate = value;
                this.RaisePropertyChanged("IsIndeterminate");
            }
        }

        public bool AllowCancel
        {
            get
            {
                return _allowcancel;
            }
            set
            {
                _allowcancel = value;
                this.RaisePropertyChanged("AllowCancel");
            }
        }
        public double Min
        {
            get
            {
                return _min;
            }
            set
            {
                _min = value;
                this.RaisePropertyChanged("Min");
            }
        }

        public double Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
                this.RaisePropertyChanged("Max");
            }
        }

        public double Increment
        {
            get
            {
                return _increment;
            }
            set
            {
                _increment = value;
                this.RaisePropertyChanged("Increment");
            }
        }


        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                this.RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Fraction from 0 to 1 rather than 0 to 100, matching the taskbar's ProgressValue scale;
        /// e.g. Min 0, Max 200, Value 50 gives 50 / 200 = 0.25. Its change notification comes only
        /// from TimerElapsed.
        /// </summary>
        public double Percent
        {
            get
            {
                if (_range == 0)
                    return 0;

                return (_value - _min) / _range;
            }
        }
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                this.RaisePropertyChanged("Status");
            }
        }

        public bool ShouldCancel
        {
            get
            {
                return _shouldcancel;
            }
            set
            {
                _shouldcancel = value;
                this.RaisePropertyChanged("ShouldCancel");
            }
        }


        public ProgressViewModel(Window parent = null)
        {
            ParentWindow = parent;

            // One-second refresh until SetParameters picks an interval from the range.
            _timer = new Timer(1000);
            
            _timer.Elapsed += TimerElapsed;
        }


        #region IProgressMeter Implementation

        public void Begin()
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    // Clears any earlier cancel request so a reused meter does not stop the new
                    // job at once.
                    ShouldCancel = false;

                    // Taskbar mode is chosen from IsIndeterminate at this moment, so
                    // EnableVisualProgress must be called before Begin for the taskbar to match;
                    // the window needs a TaskbarItemInfo assigned.
                    if (IsIndeterminate)
                        ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    else
                        ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;

                    _timer.Start();
                }
                   );

                return;
            }

            ShouldCancel = false;

            if (ParentWindow != null)
            {
                if (IsIndeterminate)
                    ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                else
                    ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                
                

                _timer.Start();
            }
           
        }

        public void End()
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    Status = String.Empty;
                    IsIndeterminate = false;
                    ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                    Value = 0;
                    _timer.Stop();
                    // Called directly after stopping the timer so that the reset Value, empty
                    // Status and the matching Percent reach bindings and the taskbar, since no
                    // further tick will come.
                    TimerElapsed(this, null);
                }
                   );

                return;
            }
             
            Status = String.Empty;
            IsIndeterminate = false;
            if (ParentWindow != null)
                ParentWindow.TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
            Value = 0;
            _timer.Stop();
            TimerElapsed(this, null);
        }

        /// <summary>
        /// Only flips IsIndeterminate for the bound UI; the taskbar state is not touched until the
        /// next Begin.
        /// </summary>
        public void EnableVisualProgress(bool bEnable)
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    IsIndeterminate = !bEnable;
                }
                   );

                return;
            }


            IsIndeterminate = !bEnable;
        }

        public bool EnableCancel(bool bEnable)
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                // Read before marshaling so the caller gets the value in effect before this call.
                bool oldvalue = AllowCancel;
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    AllowCancel = bEnable;
                }
                   );

                return oldvalue;
            }
               
            bool bOldValue = AllowCancel;
            AllowCancel = bEnable;
            return bOldValue;
        }

        public void SetParameters(int iMin, int iMax, int iIncrement=1)
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    Min = iMin;
                    Max = iMax;
                    _range = (Max - Min);

                    Increment = iIncrement;

                    // Smaller ranges refresh faster: range 50 gives 250 ms, range 500 gives 500
                    // ms, and range 5000 gives 1000 ms.
                    if (_range < 100)
                        _timer.Interval = 250;
                    else if (_range < 1000)
                        _timer.Interval = 500;
                    else
                        _timer.Interval = 1000;
                }
                   );

                return;
            }
            
            Min = iMin;
            Max = iMax;
            _range = (Max - Min);

            Increment = iIncrement;

            if (_range < 100)
                _timer.Interval = 250;
            else if (_range < 1000)
                _timer.Interval = 500;
            else
                _timer.Interval = 1000;
        }

        /// <summary>
        /// Writes fields directly with no notification or marshaling, so a worker thread can call
        /// it cheaply; the UI sees the change at the next timer tick.
        /// </summary>
        public void SetPosition(int iPosition, string strMsg="")
        {
            _value = iPosition;
            _status = strMsg;
        }

        /// <summary>
        /// Adds the step set by SetParameters, e.g. Increment 1 moves Value from 41 to 42.
        /// </summary>
        public void IncrementPosition(string strMsg="")
        {
            _value += _increment;
            _status = strMsg;
        }

        /// <summary>
        /// Only reads the flag; it is set through the public ShouldCancel setter and cleared by
        /// Begin.
        /// </summary>
        public bool CheckForCancel()
        {
            return ShouldCancel;            
        }

        #endregion


        /// <summary>
        /// Runs on timer ticks and from End with null arguments, which are never used.
        /// </summary>
        private void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ParentWindow != null && !ParentWindow.Dispatcher.CheckAccess())
            {
                ParentWindow.Dispatcher.Invoke(() =>
                {
                    this.RaisePropertyChanged("Value");
                    this.RaisePropertyChanged("Status");
                    this.RaisePropertyChanged("Percent");
                    ParentWindow.TaskbarItemInfo.ProgressValue = Percent;

                }
                   );

                return;
            }

            this.RaisePropertyChanged("Value");
            this.RaisePropertyChanged("Status");
            this.RaisePropertyChanged("Percent");

            if (ParentWindow != null)
                ParentWindow.TaskbarItemInfo.ProgressValue = Percent;
        }
    }
}
