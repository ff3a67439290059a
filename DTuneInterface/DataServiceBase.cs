using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DTuneInterface
{
    /// <summary>
    /// Base of a bindable item: the public properties map to the protected Get/Set members that an
    /// item overrides, and the item raises the changes itself.
    /// </summary>
    public abstract class DataServiceBase<TValue, TLabel> : IDataService
    {
        protected TValue m_Value;
        protected ICollection<TLabel> m_Values;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue((TValue)value);
            }
        }

        public int Index
        {
            get
            {
                return GetIndex();
            }
            set
            {
                SetIndex(value);
            }
        }

        public TLabel Label
        {
            get
            {
                return GetLabel();
            }
            set
            {
                SetLabel(value);
            }
        }

        public object Values
        {
            get
            {
                return GetValues();
            }
            set
            {
                SetValues(value);
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public object Min
        {
            get
            {
                return GetMin();
            }
        }

        public object Max
        {
            get
            {
                return GetMax();
            }
        }

        public virtual Type Type
        {
            get
            {
                return typeof(TValue);
            }
        }

        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the item again from its source; the base has none.
        /// </summary>
        public virtual bool Update()
        {
            return false;
        }

        /// <summary>
        /// Starts a read from the source and calls callback with callbackid when it is done; the
        /// base has no source.
        /// </summary>
        public virtual bool BeginUpdate(Action<object> callback, object callbackid)
        {
            return false;
        }

        protected abstract TValue GetValue();
        protected abstract bool SetValue(TValue value);
        protected abstract int GetIndex();
        protected abstract bool SetIndex(int index);
        protected abstract TLabel GetLabel();
        protected abstract bool SetLabel(TLabel value);
        protected abstract bool SetValues(object values);

        protected virtual object GetValues()
        {
            return m_Values;
        }

        protected virtual int GetCount()
        {
            return (m_Values == null) ? 0 : m_Values.Count;
        }

        protected virtual object GetMin()
        {
            return null;
        }

        protected virtual object GetMax()
        {
            return null;
        }

        /// <summary>
        /// The base has no labels, so it maps nothing.
        /// </summary>
        protected virtual object LabelToValue(TLabel label)
        {
            return null;
        }

        protected virtual TLabel ValueToLabel(object value)
        {
            return default(TLabel);
        }

        protected void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Raises the names that follow the value.
        /// </summary>
        protected void RaisePropertyChangedEvent()
        {
            NotifyPropertyChanged("Value");
            NotifyPropertyChanged("Index");
            NotifyPropertyChanged("Label");
        }

        /// <summary>
        /// Raises the names that follow the list of labels.
        /// </summary>
        protected void RaiseCollectionChangedEvent()
        {
            NotifyPropertyChanged("Count");
            NotifyPropertyChanged("Values");
        }
    }
}
