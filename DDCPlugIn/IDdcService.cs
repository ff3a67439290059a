using System.Collections.Generic;


namespace DDCPlugIn
{
    /// <summary>
    /// 프로세스간 통신을 위한 인터페이스 정의.(Register.cs에 있는 것과 동일한 것이어야 한다.)
    /// </summary>
    interface IDdcService
    {
        void LockDDC();
        void UnLockDDC();
        /// <summary>
        /// Reports one control value together with its min and max range, so the receiving side can
        /// bound the current value.
        /// </summary>
        bool UpdateVCP(int dispid, int cmd, int min, int max, int current);
        void UpdateEnumProgress(int progress, string description);
        /// <summary>
        /// Hands the full list of detected display data to the other process in one call.
        /// </summary>
        void InitDdcData(List<DdcInfo> ddcInfos);
    }
}
