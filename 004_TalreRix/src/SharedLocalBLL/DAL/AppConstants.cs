/*
 * Defines two fixed day counts: seven for the trial and thirty for the subscription soon-over
 * thresholds.
 */
using CloudBLL;
using System.Data.SqlClient;
using System.Data.Common;

namespace TalreRix.SharedLocalBLL.DAL
{
	public class AppConstants
	{
		public const int TRIAL_IS_OVER_SOON_DAYS_COUNT = 7;
		public const int SUBSCRIPTION_IS_OVER_SOON_DAYS_COUNT = 30;
	}
}
