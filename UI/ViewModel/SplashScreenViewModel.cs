using DTuneInterface.VM;
using DTuneInterface;
using System.ComponentModel;

namespace UI.ViewModel
{
    /// <summary>
    /// Splash screen view model. InitMessage shows the DDC progress message, and the resource
    /// string before there is one; it is re-raised whenever the progress message changes.
    /// </summary>
    internal class SplashScreenViewModel : RalralorViewModelBase
    {
        private pdiStringBase _initDdcProgressMsg;
        public SplashScreenViewModel()
            : base()
        {
            IPdiData initDdcProgressMsg = GetVMProvider().GetData(PluginNames.DDC.ToString(), "EnumProgressMsg");
            // Subscribes only when the data is a pdiStringBase. Otherwise InitMessage is never
            // re-raised.
            if (initDdcProgressMsg != null && initDdcProgressMsg is pdiStringBase)
            {
                _initDdcProgressMsg = initDdcProgressMsg as pdiStringBase;
                _initDdcProgressMsg.PropertyChanged += EnumProgressMsg_PropertyChanged;
            }
        }
        private void EnumProgressMsg_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("InitMessage");
        }
        public string InitMessage
        {
            get
            {
                if (_initDdcProgressMsg != null && !string.IsNullOrEmpty(_initDdcProgressMsg.Value))
                {
                    return _initDdcProgressMsg.Value;
                }
                return Properties.Resources.InitString;
            }
        }
    }
}
