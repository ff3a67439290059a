/*
 * Models one command code for one display as a data service with an integer value and string
 * labels, talking to hardware through an IDdc source. In continuous mode (three-argument
 * constructor) values run from 0 to a maximum taken from the device. In discrete mode (list
 * constructor) only the listed values are allowed, each mapped to a unique label kept in two
 * dictionaries and in m_Values. Writes go from SetLabel or SetIndex to SetValue, which validates,
 * stores, raises change events and then sends the command. Update reads the device range and
 * applies it in a UI-dispatched action, while BeginUpdate does the same asynchronously and applies
 * only results whose command and display ID match this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DTuneInterface;
using DTuneInterface.Plugin;

namespace DDCPlugIn
{
    public class VCP : DataServiceBase<int, string>
    {
        private UInt32 m_DispID;
        private int m_Cmd;
        private bool m_isDiscrete;
        private IDdc m_iddc;
        /// <summary>
        /// Upper bound for continuous mode; 0xff survives only with the parameterless constructor,
        /// since the continuous constructor sets it to 100 through SetRange.
        /// </summary>
        private int m_Max = 0xff;
        /// <summary>
        /// Both lookup tables are filled together by InitValues in discrete mode only, and labels
        /// stay unique because duplicates are skipped there.
        /// </summary>
        private Dictionary<int, String> m_ValueLabelMap = new Dictionary<int, String>();
        private Dictionary<String, int> m_LabelValueMap = new Dictionary<String, int>();

        /// <summary>
        /// Leaves m_iddc null, so SendVcpCommand and range reads do nothing until DdcSource is set;
        /// the mode is continuous with maximum 0xff.
        /// </summary>
        public VCP()
            : base()
        {
            m_Value = 0;
            m_Values = new List<string>();
            m_Cmd = 0;
            m_DispID = 0;
        }

        public VCP(int cmd, UInt32 DispID, IDdc iddc)
        {
            m_DispID = DispID;
            m_Cmd = cmd;
            m_iddc = iddc;
            m_Value = 0;
            m_Values = new List<string>();
            m_isDiscrete = false;
            // Starts with maximum 100 without raising Max; the device range replaces it on the
            // first successful Update or BeginUpdate.
            SetRange(0, 100, false);
        }

        public VCP(int cmd, UInt32 DispID, List<int> values, IDdc iddc)
        {
            m_DispID = DispID;
            m_Cmd = cmd;
            m_iddc = iddc;
            if (values != null)
            {
                // The first listed value becomes the initial current value, so a non-null list
                // must hold at least one element.
                m_Value = values[0];
            }
            m_Values = new List<string>();
            m_isDiscrete = true;
            // A null list makes the foreach in InitValues throw; that exception is caught and
            // logged, leaving no labels, so every later ValidateValue fails.
            InitValues(values);
        }

        private void InitValues(List<int> values)
        {
            if (!m_isDiscrete)
            {
                return;
            }
            try
            {
                m_Values.Clear();
                m_LabelValueMap.Clear();
                m_ValueLabelMap.Clear();

                foreach (var item in values)
                {
                    string str = string.Empty;
                    // Command 0x14 labels come from the ColorTempToString extension; any other
                    // command uses the decimal number, e.g. 50 becomes "50".
                    if (m_Cmd == 0x14)
                    {
                        str = item.ColorTempToString();
                    }
                    else
                    {
                        str = string.Format("{0}", item);
                    }

                    // Only the first value producing a given label is kept, which stops the
                    // dictionary Add calls from throwing on duplicates; e.g. [10, 10, 20] yields
                    // labels "10" and "20".
                    if (false == m_Values.Contains(str))
                    {
                        m_Values.Add(str);
                        m_ValueLabelMap.Add(item, str);
                        m_LabelValueMap.Add(str, item);
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
        }

        /// <summary>
        /// Only max is stored; min is ignored because GetMin reports 0 in continuous mode, and in
        /// discrete mode the call changes nothing.
        /// </summary>
        public void SetRange(int min, int max, bool bRaiseEvent)
        {
            try
            {
                if (!m_isDiscrete)
                {
                    m_Max = max;
                    if (bRaiseEvent)
                    {
                        NotifyPropertyChanged("Max");
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);

            }
        }

        public IDdc DdcSource
        {
            set
            {
                m_iddc = value;
            }
        }

        private void SendVcpCommand(int value)
        {
            if (m_iddc != null)
            {
                // The cast to short keeps only the low 16 bits, so values above 32767 wrap.
                m_iddc.SendVCPCommand(m_DispID, m_Cmd, (short)value);
            }
        }

        private void GetDdcRange()
        {
            try
            {
                if (m_iddc != null)
                {
                    int min = 0;
                    int max = 0;
                    int current = 0;
                    if (m_iddc.GetDdcRange(m_DispID, m_Cmd, ref min, ref max, ref current))
                    {

                        // Range and current value are applied together inside one UI-dispatched
                        // action, and a failure there is logged inside that action.
                        Execute.OnUIandWait(() =>
                        {
                            try
                            {
                                SetRange(min, max, true);
                                UpdateValue(current);
                            }
                            catch (Exception ex)
                            {
                                pdiLog.Add(ex);
                            }

                        });
                    }
                }

            }
            catch (Exception ex)
            {
                pdiLog.Add("GetDdcRange");
                pdiLog.Add(ex);
            }
        }

        private void GetDdcRangeAsync(System.Action<Object> callback, object callbackID)
        {
            try
            {
                if (m_iddc != null)
                {
                    // Completion handler: the result is applied first, then the caller's callback
                    // is started with its id through BeginInvoke.
                    WorkResultDelegate del = (_id, _result) =>
                    {
                        GetDdcRangeCallback(_id, _result);
                        if (callback != null)
                        {
                            callback.BeginInvoke(callbackID, null, null);
                        }
                    };

                    m_iddc.GetDdcRangeAsync(m_DispID, m_Cmd, del);
                }

            }
            catch (Exception ex)
            {
                pdiLog.Add("GetDdcRangeAsync");
                pdiLog.Add(ex);
            }
        }

        private void GetDdcRangeCallback(int id, WorkItemResult result)
        {
            try
            {
                // Failed results and results of any other type are dropped without logging.
                if (WorkItemResult.Success(result))
                {
                    if (result is GetDdcRangeResult)
                    {
                        GetDdcRangeResult res = result as GetDdcRangeResult;
                        // Results are applied only when both command and display ID match this
                        // instance; anything else is logged as a wrong callback and ignored.
                        if (res.VCP == m_Cmd && res.DispId == m_DispID)
                        {
                            UpdateDdcRangeDelegate del = (_min, _max, _current) =>
                            {
                                try
                                {
                                    SetRange(_min, _max, true);
                                    UpdateValue(_current);
                                }
                                catch (Exception ex)
                                {
                                    pdiLog.Add(ex);
                                }
                            };
                            // Same update as the synchronous path, dispatched through Execute.OnUI
                            // with min, max and current taken from res.
                            Execute.OnUI(() => 
                            {
                                del.Invoke(res.Min, res.Max, res.Current);
                            });
                        }
                        else
                        {
                            pdiLog.Info("wrong callback");
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                pdiLog.Add("GetDdcRangeCallback");
                pdiLog.Add(ex);
            }
        }

        private delegate void UpdateDdcRangeDelegate(int min, int max, int current);

        /// <summary>
        /// Stores without validating or sending and always returns true; the property-changed event
        /// lets bound views refresh.
        /// </summary>
        private bool UpdateValue(int target)
        {
            bool bSuccess = false;
            {
                m_Value = target;
                RaisePropertyChangedEvent();
                bSuccess = true;
            }
            return bSuccess;
        }

        public override bool Update()
        {
            GetDdcRange();
            return true;
        }

        public override bool BeginUpdate(System.Action<Object> callback, object callbackid)
        {
            GetDdcRangeAsync(callback, callbackid);
            return true;
        }

        protected bool ValidateValue(int value)
        {
            bool bRet = false;
            if (m_isDiscrete)
            {
                string label = ValueToLabel(value);
                // ValueToLabel returns an empty string for an unknown value, so only listed values
                // pass.
                if (label.Length > 0)
                {
                    bRet = true;
                }
            }
            else
            {
                // Inclusive bounds: with m_Max 100, values 0 through 100 pass while 101 or -1
                // fail.
                if (value >= ((int)GetMin() )&&  ( value <=(int)GetMax()))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        protected override int GetValue()
        {
            return m_Value;
        }

        /// <summary>
        /// The result is true once a valid value has been stored and sent.
        /// </summary>
        protected override bool SetValue(int value)
        {
            bool bRet = false;
            try
            {

                if (ValidateValue(value))
                {
                    // UpdateValue always returns true, so a valid value is always stored and
                    // announced, then sent when an IDdc is set.
                    if (UpdateValue(value))
                    {
                        SendVcpCommand(value);
                        bRet = true;
                    }

                    // For command 0x04 the stored value goes back to 0 after sending, without a
                    // change event, so the next read returns 0.
                    if (0x04 == m_Cmd)
                    {
                        m_Value = 0;//reset this value
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }

            return bRet;
        }

        /// <summary>
        /// Returns the position of the current value's label in m_Values, or 0 when it is not
        /// found, which includes continuous mode where m_Values stays empty.
        /// </summary>
        protected override int GetIndex()
        {
            int index = 0;
            try
            {
                int i = 0;
                string label = ValueToLabel(m_Value);
                foreach (var item in m_Values)
                {
                    if (item.Equals(label))
                    {
                        index = i;
                        break;
                    }
                    i++;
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
            try
            {
                // The cast holds because every constructor puts a List<string> in m_Values; an
                // out-of-range index throws, is logged, and false is returned.
                List<string> datalist = (List<string>)m_Values;
                string sValue = datalist[index];
                // LabelToValue boxes an int and never returns null, so this branch always runs.
                object value = LabelToValue(sValue);
                if (value != null)
                {
                    bRet = SetValue((int)value);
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
            return base.GetValues();
        }

        /// <summary>
        /// The value list cannot be replaced from outside; it only comes from the discrete
        /// constructor.
        /// </summary>
        protected override bool SetValues(object values)
        {
            return false;
        }

        protected override object LabelToValue(string label)
        {
            // On any failure the current value is returned, so an unknown label or non-numeric
            // text makes SetLabel resend the current value, e.g. "abc" in continuous mode sends
            // m_Value again.
            int nVal = m_Value;
            try
            {
                if (m_isDiscrete)
                {
                    nVal = m_LabelValueMap[label];
                }
                else
                {
                    nVal = Convert.ToInt32(label);
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return nVal;
        }

        protected override string ValueToLabel(object value)
        {
            string val = "";
            try
            {
                if (m_isDiscrete)
                {
                    // A missing key throws KeyNotFoundException, which is logged, leaving an empty
                    // label.
                    val = m_ValueLabelMap[(int)value];
                }
                else
                {
                    val = ((int)value).ToString();
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return val;
        }

        protected override string GetLabel()
        {
            string label = "";
            try
            {
                label = ValueToLabel(m_Value);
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
                int val = (int)LabelToValue(value);
                bRet = SetValue(val);
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            return bRet;
        }

        /// <summary>
        /// Discrete mode reports no bounds; continuous mode starts at 0.
        /// </summary>
        protected override object GetMin()
        {
            if (m_isDiscrete)
            {
                return null;
            }
            else
            {
                return 0;
            }
        }

        protected override object GetMax()
        {
            if (m_isDiscrete)
            {
                return null;
            }
            else
            {
                return this.m_Max;
            }
        }
    }
}
