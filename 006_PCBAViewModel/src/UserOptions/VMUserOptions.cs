/*
 * Holds editable copies of the logger's info and debug switches and its log retention days, and
 * applies them in SaveSettings. The constructor reads the current logger state straight into the
 * backing fields, so loading does not set ChangesMade; any later change through the properties
 * sets it, and ChangesMade decides whether CmdOk can execute. Turning LogInfo off also turns
 * LogDebug off, and SaveSettings enables debug logging only while info logging is on.
 */
using PCBA.Data.About;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using System;
using System.ComponentModel;

namespace PCBA.ViewModel.UserOptions
{
    public class VMUserOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by any option setter on a real change and cleared by SaveSettings; its setter
        /// refreshes CmdOk.
        /// </summary>
        private bool _changesMade;
        private bool _logInfo;
        private bool _logDebug;

        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public AppLocalization Localizer
        {
            get
            {
                return AppLocalization.Instance;
            }
        }

        public IAboutInfo AboutInformation
        {
            get
            {
                return AboutInfo.Instance;
            }
        }

        public bool ChangesMade
        {
            get
            {
                return this._changesMade;
            }
            set
            {
                if (this._changesMade != value)
                {
                    this._changesMade = value;
                    this.OnPropertyChanged("ChangesMade");

                    this.CmdOk.RaiseCanExecuteChanged();
                }
            }
        }

        public bool LogInfo
        {
            get
            {
                return this._logInfo;
            }
            set
            {
                if (this._logInfo != value)
                {
                    this._logInfo = value;
                    this.OnPropertyChanged("LogInfo");
                    this.ChangesMade = true;

                    // Switching info off cascades to debug; switching info on leaves debug as it
                    // was.
                    if (!this._logInfo)
                    {
                        this.LogDebug = false;
                    }
                }
            }
        }

        public bool LogDebug
        {
            get
            {
                return this._logDebug;
            }
            set
            {
                if (this._logDebug != value)
                {
                    this._logDebug = value;
                    this.OnPropertyChanged("LogDebug");
                    this.ChangesMade = true;
                }
            }
        }


        /// <summary>
        /// The default of 7 is replaced in the constructor by the logger's current LogDays.
        /// </summary>
        private int _maxLogDays = 7;
        public int MaxLogDays
        {
            get
            {
                return _maxLogDays;
            }
            set
            {
                if (_maxLogDays != value)
                {
                    _maxLogDays = value;
                    this.OnPropertyChanged("MaxLogDays");
                    this.ChangesMade = true;
                }
            }
        }

        public event EventHandler<EventArgs> CancelClicked;
        private void OnCancelClicked()
        {
            this.CancelClicked(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> OkClicked;
        private void OnOkClicked()
        {
            EventHandler<EventArgs> handler = this.OkClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public RelayCommand CmdOk
        {
            get
            {
                if (this.cmdOk == null)
                {
                    this.cmdOk = new RelayCommand(() => this.OnOkClicked(), () => this.CanClickOk());
                }
                return cmdOk;
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                if (this.cmdCancel == null)
                {
                    this.cmdCancel = new RelayCommand(() => this.OnCancelClicked());
                }
                return cmdCancel;
            }
        }

        /// <summary>
        /// Writes the backing fields directly, bypassing the setters, so no notifications fire and
        /// ChangesMade stays false after loading.
        /// </summary>
        public VMUserOptions()
        {
            this._logInfo = AppLogger.Instance.Logger.IsInfoEnabled();
            this._logDebug = AppLogger.Instance.Logger.IsDebugEnabled();
            this._maxLogDays = AppLogger.Instance.Logger.LogDays;
        }

        private bool CanClickOk()
        {
            return this.ChangesMade;
        }

        /// <summary>
        /// If LogDebug is true while LogInfo is false, the else branch still disables both levels,
        /// so debug is never enabled without info.
        /// </summary>
        public void SaveSettings()
        {
            if (this.LogInfo)
            {
                AppLogger.Instance.Logger.EnableInfoAndWarningLogging();
                if (this.LogDebug)
                {
                    AppLogger.Instance.Logger.EnableDebugAndTraceLogging();
                }
                else
                {
                    AppLogger.Instance.Logger.DisableDebugAndTraceLogging();
                }
            }

            else
            {
                AppLogger.Instance.Logger.DisableDebugAndTraceLogging();
                AppLogger.Instance.Logger.DisableInfoAndWarningLogging();
            }

            // Log days are applied in every case, changed or not.
            AppLogger.Instance.Logger.SetLogDays(this.MaxLogDays);
            // Clearing the flag after applying makes CmdOk unavailable again until the next edit.
            this.ChangesMade = false;
        }
    }
}
