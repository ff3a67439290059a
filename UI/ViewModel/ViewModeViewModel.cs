/*
 * Exposes the DisplayModeManager "mode" data as a DisplayMode and offers a command to change it.
 * SetMode stores a parsed DisplayMode, while DispMode reads the stored value as an int and
 * converts it with PdiExtension.FromVesaCode. A change handler re-raises DispMode when the value
 * changes.
 */
using System;
using DTuneInterface.VM;
using DTuneInterface;
using System.Windows.Input;
using System.ComponentModel;

namespace UI.ViewModel
{
    internal class ViewModeViewModel : RalralorViewModelBase
    {
        private RelayCommand _SetModeCommand;
        private IPdiData _mode;
        public ViewModeViewModel()
            : base()
        {
            this._SetModeCommand = new RelayCommand(SetMode);
            this._mode = base.GetPluginData("DisplayModeManager", "mode");
            // The cast that follows requires the data object to implement IDataService.
            if (_mode != null)
            {
                ((IDataService)_mode).PropertyChanged += mode_PropertyChanged;
            }
        }
        private void mode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("DispMode");
            }
        }
        #region ICommand

        public ICommand SetModeCommand
        {
            get
            {
                return _SetModeCommand;
            }
        }

        private void SetMode(object param)
        {
            if (_mode == null)
            {
                return;
            }
            DisplayMode i; 
            if (param != null)
            {
                // Enum.TryParse accepts member names, and also numeric text even if it matches no
                // defined member. Unparseable text leaves the value unchanged.
                if(Enum.TryParse(param.ToString(), out i))
                {
                    _mode.Value = i;
                }
            }
            NotifyPropertyChanged("DispMode");
        }
        #endregion

        public DisplayMode DispMode
        {
            get
            {
                if (_mode != null)
                {
                    return PdiExtension.FromVesaCode((int)_mode.Value);
                }
                // Desktop is the fallback when the mode data could not be obtained.
                return DisplayMode.Desktop;
            }
        }
    }
}
