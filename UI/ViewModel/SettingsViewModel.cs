/*
 * Exposes the display's white point and preferred-resolution state to a view, using plugin data
 * objects fetched once in the constructor. WhitePoint turns the stored colour temperature, held
 * either as a boxed int or as a ColorTemp, into 6500, 9300 or 1 for RGB. SetWhitePointCommand maps
 * those same numbers back into the stored value. Handlers on both data objects re-raise WhitePoint
 * and IsPreferredResolution whenever their Value changes. IsRGBWhitePointSupported asks a plugin
 * command each time it is read.
 */
using System;
using DTuneInterface.VM;
using DTuneInterface;
using System.ComponentModel;
using System.Windows.Input;

namespace UI.ViewModel
{
    internal class SettingsViewModel : RalralorViewModelBase
    {
        #region Fields
        /// <summary>
        /// Null when the plugin data is absent or not a pdiBoolBase, because of the as cast below;
        /// every member using it checks for that.
        /// </summary>
        private readonly pdiBoolBase _isPrefRes;
        private IPdiData _colortemp;
        private RelayCommand _SetWhitePointCommand;
        #endregion

        #region Constructor
        public SettingsViewModel()
            : base()
        {
            // The value behind this may be an int or a ColorTemp, so both the setter path and
            // WrapperValueToInt handle each form.
            this._colortemp = base.GetPluginData("DisplayModeManager", "colortemp");
            this._SetWhitePointCommand = new RelayCommand(SetWhitePoint);

            if (_colortemp != null)
            {
                // The subscription is only made when the data object also implements IDataService;
                // without it, WhitePoint is re-raised only by SetWhitePoint.
                IDataService d = _colortemp as IDataService; 
                if(d != null)
                {
                    d.PropertyChanged += colortemp_PropertyChanged;
                }
            }

            _isPrefRes = GetPluginData(PluginNames.SCP.ToString(), "IsPrefResolution") as pdiBoolBase;
            if (_isPrefRes != null)
            {
                _isPrefRes.PropertyChanged += _isPrefRes_PropertyChanged;
            }
        }

        #endregion

        #region ICommand

        public ICommand SetWhitePointCommand
        {
            get
            {
                return _SetWhitePointCommand;
            }
        }
        /// <summary>
        /// The parameter is parsed from its ToString text, so the string "6500" and the int 6500
        /// both work. The new value is written in the same form as the current one, so an
        /// int-valued store keeps getting ints. A number such as 5000 matches no branch and leaves
        /// the value unchanged.
        /// </summary>
        private void SetWhitePoint(object param)
        {
            if (_colortemp == null)
            {
                return;
            }
            int i; 
            if (param != null)
            {
                if(int.TryParse(param.ToString(), out i))
                {
                    // A current value that is neither int nor ColorTemp means nothing is written.
                    if(_colortemp.Value is int)
                    {
                        if(i == 6500)
                        {
                            _colortemp.Value = (int)ColorTemp.K_6500;
                        }
                        else if (i == 9300)
                        {
                            _colortemp.Value = (int)ColorTemp.K_9300;
                        }
                        else if (i == 1)
                        {
                            _colortemp.Value = (int)ColorTemp.RGB;
                        }
                    }
                    else if(_colortemp.Value is ColorTemp)
                    {
                        if (i == 6500)
                        {
                            _colortemp.Value = ColorTemp.K_6500;
                        }
                        else if (i == 9300)
                        {
                            _colortemp.Value = ColorTemp.K_9300;
                        }
                        else if (i == 1)
                        {
                            _colortemp.Value = ColorTemp.RGB;
                        }
                    }
                }
            }
            // Raised even when nothing was written, so a bound view rereads the value actually
            // stored.
            NotifyPropertyChanged("WhitePoint");
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Reads 0 when the data object is missing or holds a ColorTemp other than the three
        /// handled ones.
        /// </summary>
        public int WhitePoint
        {
            get
            {
                if(_colortemp != null)
                {
                    return WrapperValueToInt(_colortemp.Value);
                }
                return 0;
            }
        }
        public bool IsRGBWhitePointSupported
        {
            get
            {
                bool status = false;
                // Looked up and executed on every read, with no caching. It returns false when the
                // command is missing. Any exception, including one from casting a non-bool result,
                // is logged and also gives false.
                IPdiCommand cmd = base.GetPluginCommand("DisplayModeManager", "CheckWhitePointSupported");
                if (cmd != null)
                {
                    try
                    {
                        status = (bool)cmd.Execute(ColorTemp.RGB);
                    }
                    catch(Exception ex)
                    {
                        pdiLog.Add(ex);
                    }
                }
                return status;
            }
        }
        public bool IsPreferredResolution
        {
            get
            {
                if (_isPrefRes == null)
                {
                    return false;
                }
                else
                {
                    return _isPrefRes.Value;
                }
            }
            // The assigned value is ignored: SetPrefResolution runs only while the current state
            // is false, so setting false never turns it off. The property then updates through the
            // Value change handler rather than here.
            set
            {
                if (_isPrefRes != null)
                {
                    if (_isPrefRes.Value == false)
                    {
                        IPdiCommand cmd = base.GetPluginCommand(PluginNames.SCP.ToString(), "SetPrefResolution");
                        if (cmd != null)
                        {
                            cmd.Execute(null);
                        }
                    }
                }
            }
        }
        #endregion

        #region Event Handlers
        private void _isPrefRes_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("IsPreferredResolution");
            }
        }
        private void colortemp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                NotifyPropertyChanged("WhitePoint");
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// For an int, the value is compared with the enum's integer codes; for example, an int
        /// equal to (int)ColorTemp.K_9300 yields 9300. An int matching no code is returned as is,
        /// while an unmatched ColorTemp or any other type yields 0.
        /// </summary>
        private int WrapperValueToInt(object val)
        {
            int intval = 0;
            if (val is int)
            {
                intval = (int)val;
                if (intval == (int)ColorTemp.K_6500)
                {
                    intval = 6500;
                }
                else if (intval == (int)ColorTemp.K_9300)
                {
                    intval = 9300;
                }
                else if (intval == (int)ColorTemp.RGB)
                {
                    intval = 1;
                }
            }
            else if (val is ColorTemp)
            {
                if ((ColorTemp)val == ColorTemp.K_6500)
                {
                    intval = 6500;
                }
                else if ((ColorTemp)val == ColorTemp.K_9300)
                {
                    intval = 9300;
                }
                else if ((ColorTemp)val == ColorTemp.RGB)
                {
                    intval = 1;
                }
            }
            return intval;
        }
        #endregion
    }
}
