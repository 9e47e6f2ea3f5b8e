/*
 * NeedUpgrade returns true only for the three plan ids held in the constants, 2, 8 and 3, and
 * false for any other id.
 */
using System;

namespace TalreRix.SharedLocalBLL.Utils
{
    public class ToAzureUpgrading
    {
        public const int STD_2012_PLAN_ID = 2;
        public const int STD_2014_PLAN_ID = 8;
        public const int PREV_PROF_PLAN_ID = 3;
        public static bool NeedUpgrade(Int32 planId)
        {
            switch (planId)
            {
                case STD_2012_PLAN_ID:
                case STD_2014_PLAN_ID:
                case PREV_PROF_PLAN_ID:
                    return true;

                default: return false;
            }
        }
    }
}
