/*
 * One plan quota: its code, numeric value and unit of measure.
 */
using System;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.Features
{
    [Serializable]
    public class Quota
    {
        public QuotaCode Code;
        public Int64 Value;
        public QuotaSizeType MeasureSize;
    }
}
