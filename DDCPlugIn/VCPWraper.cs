/*
 * Forwards a data service interface to a VCP source that can be swapped at run time, so bindings
 * to this object carry over when the underlying command instance changes. Reads and writes pass
 * through to the current source, and with no source they fall back to 0, an empty label, IsValid
 * false and Update returning false. The VcpSource setter moves the PropertyChanged subscription to
 * the new source and copies its labels into an ObservableCollection owned here. Source events are
 * re-raised under the same name, except Count, which reloads that copy instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

using DTuneInterface;
using DTuneInterface.Plugin;

namespace DDCPlugIn
{
    public class VCPWraper : DataServiceBase<int, string>
    {
        /// <summary>
        /// Set only by the constructor and exposed through CMD; forwarding never reads it, so
        /// nothing checks it against the source's command.
        /// </summary>
        private int m_cmd = -1;
        public VCPWraper(int cmd)
        {
            m_cmd = cmd;
            // Local copy of the source's labels, refilled by UpdateValues, so bound views receive
            // collection change events.
            m_Values = new ObservableCollection<string>();
        }
        public int CMD { get { return m_cmd; } }

        public override Type Type
        {
            get
            {
                if (m_vcpsource != null)
                {
                    return m_vcpsource.Type;
                }
                // With no source attached the reported type is typeof(Nullable).
                return typeof(Nullable);
            }
        }

        public override bool IsValid
        {
            get
            {
                return (m_vcpsource != null);
            }
        }
        protected override int GetValue()
        {
            int value = 0;
            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    value = (int)vcp.Value;
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return value;
        }

        protected override bool SetValue(int value)
        {
            bool bRet = false;
            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    vcp.Value = value;
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }

            return bRet;
        }

        protected override int GetIndex()
        {
            int index = 0;
            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    index = vcp.Index;
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return index;
        }

        protected override bool SetIndex(int index)
        {
            bool bRet = false;
            // Negative indexes are refused before reaching the source.
            if (index < 0)
            {
                return bRet;
            }

            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    // Reselecting the current index returns false and is not passed to the source.
                    if (vcp.Index != index)
                    {
                        vcp.Index = index;
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return bRet;
        }

        protected override object GetValues()
        {
            object bRet = null;
            try
            {
                // Returns the local copy, not the source's own list.
                bRet = m_Values;
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }

            return bRet;
        }

        protected override bool SetValues(object values)
        {
            return false;
        }

        protected override string GetLabel()
        {
            string label = "";
            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    label = vcp.Label;
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return label;
        }

        protected override bool SetLabel(string value)
        {
            bool bRet = false;
            try
            {
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    // An unchanged label returns false and is not passed to the source.
                    if (vcp.Label.Equals(value) == false)
                    {
                        vcp.Label = value;
                        bRet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return bRet;
        }

        protected override int GetCount()
        {
            VCP vcp = GetVcp();
            if (vcp != null)
            {
                return vcp.Count;
            }
            // Without a source the count comes from the base class.
            return base.GetCount();
        }

        protected override object GetMax()
        {
            if (m_vcpsource != null)
            {
                return m_vcpsource.Max;
            }
            return base.GetMax();
        }

        protected override object GetMin()
        {
            if (m_vcpsource != null)
            {
                return m_vcpsource.Min;
            }
            return base.GetMin();
        }

        public override bool BeginUpdate(System.Action<Object> callback, object callbackid)
        {
            if (m_vcpsource != null)
            {
                return m_vcpsource.BeginUpdate(callback, callbackid);
            }
            return false;
        }

        public override bool Update()
        {
            if (m_vcpsource != null)
            {
                return m_vcpsource.Update();
            }
            return false;
        }
        private VCP GetVcp()
        {
            return m_vcpsource;
        }
        private VCP m_vcpsource;
        public VCP VcpSource
        {
            get
            {
                return m_vcpsource;
            }
            set
            {
                // Assigning the same instance does nothing; otherwise the old source is
                // unsubscribed before the swap so its later changes no longer reach this wrapper.
                if (m_vcpsource != value)
                {
                    try
                    {
                        if (m_vcpsource != null)
                        {
                            m_vcpsource.PropertyChanged -= VcpChangedEventHandler;
                        }

                        m_vcpsource = value;

                        if (m_vcpsource != null)
                        {
                            m_vcpsource.PropertyChanged += VcpChangedEventHandler;
                        }
                        // Labels are recopied and listeners notified even when the new source is
                        // null, which leaves the list empty.
                        UpdateValues();
                        RaisePropertyChangedEvent();
                    }
                    catch (Exception ex)
                    {
                        pdiLog.Add(ex);
                    }
                }
            }
        }

        private void UpdateValues()
        {
            try
            {
                m_Values.Clear();
                VCP vcp = GetVcp();
                if (vcp != null)
                {
                    // If Values is not an ICollection<string>, the cast yields null and the
                    // foreach throws after Clear, so the list stays empty and no collection event
                    // is raised.
                    var values = vcp.Values as ICollection<string>;
                    foreach (var sItem in values)
                    {
                        m_Values.Add(sItem);
                    }
                }

                RaiseCollectionChangedEvent();
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
        }

        private void VcpChangedEventHandler(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A Count change means the source's label set changed, so the local copy is
                // rebuilt instead of forwarding the name.
                if (e.PropertyName == "Count")
                {
                    UpdateValues();
                }
                else
                {
                    NotifyPropertyChanged(e.PropertyName);
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }

        }
    }
}
