/*
 * Declares the contract each plug-in offers the host and the view models. It also declares DDC/CI
 * access with a callback form and the result objects those callbacks receive. A null or failed
 * result reads as unsuccessful.
 */
using DTuneInterface;

namespace DTuneInterface.Plugin
{
    /// <summary>
    /// The plug-in contract that a host calls.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        IPdiData GetData(string name);
        IPdiCommand GetCommand(string name);
        void Start();
        void Stop();
    }

    /// <summary>
    /// Gets the id of the request and its result, which may be a GetDdcRangeResult carrying the
    /// reading.
    /// </summary>
    public delegate void WorkResultDelegate(int id, WorkItemResult result);

    /// <summary>
    /// Access to the monitors' control codes over DDC/CI.
    /// </summary>
    public interface IDdc
    {
        void SendVCPCommand(uint dispId, int cmd, short value);
        bool GetDdcRange(uint dispId, int cmd, ref int min, ref int max, ref int current);
        void GetDdcRangeAsync(uint dispId, int cmd, WorkResultDelegate callback);
    }

    public class WorkItemResult
    {
        private readonly bool m_Success;

        public WorkItemResult(bool success)
        {
            m_Success = success;
        }

        /// <summary>
        /// Static so that a null result counts as failure instead of throwing.
        /// </summary>
        public static bool Success(WorkItemResult result)
        {
            return result != null && result.m_Success;
        }
    }

    public class GetDdcRangeResult : WorkItemResult
    {
        /// <summary>
        /// Always passes success to the base, so this type carries only successful readings.
        /// </summary>
        public GetDdcRangeResult(uint dispId, int vcp, int min, int max, int current)
            : base(true)
        {
            DispId = dispId;
            VCP = vcp;
            Min = min;
            Max = max;
            Current = current;
        }

        public uint DispId { get; private set; }
        public int VCP { get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Current { get; private set; }
    }
}
