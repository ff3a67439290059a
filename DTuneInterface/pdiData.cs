/*
 * Defines what plug-ins expose: untyped data with a settable Value, bindable data that also raises
 * change events, and commands that run a function. pdiDataBase and pdiCommand are the plain forms
 * that plug-ins such as SCP create once and hand out.
 */
using System;
using System.ComponentModel;

namespace DTuneInterface
{
    public interface IPdiData
    {
        object Value { get; set; }
    }

    public interface IDataService : IPdiData, INotifyPropertyChanged
    {
    }

    public interface IPdiCommand
    {
        object Execute(object param);
    }

    /// <summary>
    /// A command of a plug-in that runs the function it is given.
    /// </summary>
    public class pdiCommand : IPdiCommand
    {
        private readonly Func<object, object> m_Func;

        public pdiCommand(Func<object, object> func)
        {
            m_Func = func;
        }

        public object Execute(object param)
        {
            return m_Func(param);
        }
    }

    /// <summary>
    /// A plain value of a plug-in that raises "Value" when it changes.
    /// </summary>
    public class pdiDataBase<T> : IDataService
    {
        private T m_Value;

        public event PropertyChangedEventHandler PropertyChanged;

        public T Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                // Equals works for any T. Setting the same value again raises nothing, for example
                // when a Refresh finds the mode unchanged.
                if (!Equals(m_Value, value))
                {
                    m_Value = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        object IPdiData.Value
        {
            get
            {
                return Value;
            }
            set
            {
                // The cast throws when the object is not a T or, for a value type such as bool,
                // when it is null.
                Value = (T)value;
            }
        }
    }

    public class pdiBoolBase : pdiDataBase<bool>
    {
    }

    public class pdiStringBase : pdiDataBase<string>
    {
    }
}
