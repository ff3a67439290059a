using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using DTuneInterface.Plugin;

namespace DTuneInterface.VM
{
    /// <summary>
    /// Base of the view models: change notification and the plug-ins' data and commands through
    /// the registry.
    /// </summary>
    public class RalralorViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public VMProvider GetVMProvider()
        {
            return VMProvider.Instance;
        }

        protected IPdiData GetPluginData(string plugin, string name)
        {
            return GetVMProvider().GetData(plugin, name);
        }

        protected IPdiCommand GetPluginCommand(string plugin, string name)
        {
            return GetVMProvider().GetCommand(plugin, name);
        }
    }

    /// <summary>
    /// The one registry of plug-ins, filled by the host; a plug-in of the same name replaces the
    /// one before it.
    /// </summary>
    public class VMProvider
    {
        public static readonly VMProvider Instance = new VMProvider();

        private readonly Dictionary<string, IPlugin> m_Plugins = new Dictionary<string, IPlugin>();

        public void Register(IPlugin plugin)
        {
            m_Plugins[plugin.Name] = plugin;
        }

        /// <summary>
        /// Null where the plug-in or its data is absent.
        /// </summary>
        public IPdiData GetData(string plugin, string name)
        {
            IPlugin p;
            return m_Plugins.TryGetValue(plugin, out p) ? p.GetData(name) : null;
        }

        public IPdiCommand GetCommand(string plugin, string name)
        {
            IPlugin p;
            return m_Plugins.TryGetValue(plugin, out p) ? p.GetCommand(name) : null;
        }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_Execute;

        public RelayCommand(Action<object> execute)
        {
            m_Execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
