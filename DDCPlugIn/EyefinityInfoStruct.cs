/*
 * Plain value-type record of six 32-bit integers with no behavior of its own; instances copy by
 * value on assignment.
 */
using System;

namespace DDCPlugIn
{
    public struct EyefinityInfoStruct
    {
        public Int32 iSLSActive;
        public Int32 iSLSGridWidth;
        public Int32 iSLSGridHeight;
        public Int32 iSLSWidth;
        public Int32 iSLSHeight;
        public Int32 iBezelCompensatedDisplay;
    };
}
