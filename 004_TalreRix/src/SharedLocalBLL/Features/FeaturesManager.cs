/*
 * Builds and caches the features and limits of an account's current plan as three lookup tables:
 * feature switches, numeric limits, and the units of those limits, all taken from the quota list
 * of AccountStateInfo.CurrentPlan. The constructor and Init store the agent id and state and force
 * a rebuild. Each query (CanDo, GetQuotaValue, GetQuotaMeasure) first calls RefreshQuotas(false),
 * which rebuilds only when the current plan id differs from the one last used. Lookups of entries
 * the plan lacks answer false, 0 or QuotaSizeType.None. Rebuilds run under one lock shared by
 * every instance.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.Features
{
    public class FeaturesManager
    {
        /// <summary>
        /// Plan id the tables were last built from; RefreshQuotas(false) returns early while
        /// Info.CurrentPlan still has this id.
        /// </summary>
        private int _UsedPlanId;
        private AccountStateInfo _StateInfo;
        /// <summary>
        /// Feature switches, true when the plan's quota size for that code is above zero; codes the
        /// plan does not list are not stored and CanDo reports false for them.
        /// </summary>
        private readonly Dictionary<QuotaCanDo, Boolean> _QuotasCanDo = new Dictionary<QuotaCanDo, bool>();
        /// <summary>
        /// Numeric limits, with each one's unit kept under the same key in _QuotasMeasure; both
        /// tables are cleared and filled side by side.
        /// </summary>
        private readonly Dictionary<QuotaLimit, Int64> _QuotasLimit = new Dictionary<QuotaLimit, long>();
        private readonly Dictionary<QuotaLimit, QuotaSizeType> _QuotasMeasure = new Dictionary<QuotaLimit, QuotaSizeType>();
        /// <summary>
        /// Unit of the full-backup upload frequency: Hours until a plan supplies
        /// FullBackupUploadFrequency, then that quota's unit, kept across rebuilds whose plan lacks
        /// that code.
        /// </summary>
        public QuotaSizeType FrequencyMeasure { get; private set; }
        public Guid AgentId { get; private set; }
        public bool HasAgentId { get { return AgentId != Guid.Empty; } }
        public AccountStateInfo Info { get { return _StateInfo; } }
        /// <summary>
        /// True only with a loaded state whose Email is non-empty.
        /// </summary>
        public bool CanUseNotifications { get { return _StateInfo != null && string.IsNullOrEmpty( _StateInfo.Email ) == false; } }
        public UmsForAgent.VersionApplicabilityString VersionApplicabilityData;

        public FeaturesManager(Guid agentId, AccountStateInfo info)
        {
            // Set before Init so Hours is in place even when the plan has no upload-frequency
            // quota.
            FrequencyMeasure = QuotaSizeType.Hours;
            Init(agentId, info);
        }

        /// <summary>
        /// Forces the rebuild, so the tables follow the new state even when its plan id equals the
        /// previous one; a null info leaves the tables as they were.
        /// </summary>
        public void Init(Guid agentId, AccountStateInfo info)
        {
            AgentId = agentId;
            _StateInfo = info;

            RefreshQuotas(true);
        }

        /// <summary>
        /// Static, so rebuilds of all FeaturesManager instances are serialized, not only those of
        /// one object.
        /// </summary>
        private static readonly object _Locker = new object();
        private void RefreshQuotas(bool force)
        {
            lock (_Locker)
            {
                // Without state there is nothing to build; queries then read whatever the tables
                // already hold, which is nothing for a new instance.
                if (Info == null)
                {
                    return;
                }

                AccountStateInfoBase plan = Info.CurrentPlan;

                // Calls coming from queries rebuild only on a plan id change, so repeated CanDo
                // calls cost one id comparison.
                if (!force)
                {
                    if (_UsedPlanId == plan.PlanId)
                    {
                        return;
                    }
                }

                // Tables are cleared only when a quota list exists; with a null list the previous
                // entries stay and the plan id is still recorded below.
                if (plan.Quotas != null)
                {
                    _QuotasCanDo.Clear();
                    _QuotasLimit.Clear();
                    _QuotasMeasure.Clear();

                    long retentionPeriodDays;
                    foreach (QuotaValuesInfoLite quota in plan.Quotas)
                    {
                        // Codes not handled in this switch are ignored. Because the Add helpers
                        // keep the first entry per key, a code listed twice is represented by its
                        // first occurrence.
                        switch (quota.QuotaCode)
                        {
                            case QuotaCode.FullBackup:
                                AddBoolQuota(QuotaCanDo.FullBackup, quota);
                                break;
                            case QuotaCode.FullBackupUploadFrequency:
                                AddMeasuredQuota(QuotaLimit.FullBackupUploadFrequency, quota);
                                FrequencyMeasure = quota.QuotaSizeType;
                                break;
                            case QuotaCode.ManualBackups:
                                AddBoolQuota(QuotaCanDo.ManualBackup, quota);
                                break;
                            case QuotaCode.BandwidthAllocation:
                                AddMeasuredQuota(QuotaLimit.BandwidthAllocation, quota);
                                break;
                            case QuotaCode.DatabasesUsage:
                                AddMeasuredQuota(QuotaLimit.DatabasesUsage, quota);
                                break;
                            case QuotaCode.DifferentialBackup:
                                AddBoolQuota(QuotaCanDo.DifferentialBackup, quota);
                                break;
                            case QuotaCode.DifferentialBackupFrequency:
                                AddMeasuredQuota(QuotaLimit.DifferentialBackupFrequency, quota);
                                break;
                            case QuotaCode.EncryptionData:
                                // Same test as the AddBoolQuota(quota) overload: a size above zero
                                // enables the feature.
                                AddBoolQuota(QuotaCanDo.EncryptionData, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.EncryptionFiles:
                                AddBoolQuota(QuotaCanDo.EncryptionFiles, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.LocalBackup:
                                AddBoolQuota(QuotaCanDo.LocalBackup, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.RemoteAgent:
                                AddBoolQuota(QuotaCanDo.RemoteAgent, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.SQLServer2008:
                                AddBoolQuota(QuotaCanDo.SqlServer2008, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.AmazonDataCenter:
                                AddBoolQuota(QuotaCanDo.AmazonDataCenter, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.UlimitedUploadFrequency:
                                AddBoolQuota(QuotaCanDo.UlimitedUploadFrequency, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.AutomatedBackups:
                                AddBoolQuota(QuotaCanDo.AutomatedBackup, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.RetentionPeriod:
                                // Retention is normalized to days and stored with unit Days
                                // whatever unit the plan used, so GetQuotaMeasure(RetentionPeriod)
                                // always answers Days once this quota is present.
                                retentionPeriodDays = RetentionPeriodConvertToDays(quota, plan.PlanId);
                                AddMeasuredQuota(QuotaLimit.RetentionPeriod,
                                                 new QuotaValuesInfoLite
                                                     {
                                                         QuotaSizeType = QuotaSizeType.Days,
                                                         QuotaSize = retentionPeriodDays
                                                     });
                                break;
                            case QuotaCode.SQLServersUsage:
                                AddMeasuredQuota(QuotaLimit.SQLServersUsage, quota);
                                break;
                            case QuotaCode.ServersUsage:
                                AddMeasuredQuota(QuotaLimit.ServersUsage, quota);
                                break;
                            case QuotaCode.ProxyServer:
                                AddBoolQuota(QuotaCanDo.ProxyServer, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.LocalDataEncryption:
                                AddBoolQuota(QuotaCanDo.LocalDataEncryption, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.EmailSupport:
                                AddBoolQuota(QuotaCanDo.EmailSupport, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.TransactionLogFrequency:
                                AddMeasuredQuota(QuotaLimit.TransactionLogFrequency, quota);
                                break;
                            case QuotaCode.StorageSpace:
                                // Storage space is stored under CloudDiskUsage with its unit
                                // forced to Bytes; GetCloudUsedDiskSpaceInPercent compares this
                                // value directly with Info.UsedDiskSpace.
                                if (_QuotasLimit.ContainsKey(QuotaLimit.CloudDiskUsage) == false)
                                {
                                    _QuotasLimit.Add(QuotaLimit.CloudDiskUsage, quota.QuotaSize);
                                }

                                if (_QuotasMeasure.ContainsKey(QuotaLimit.CloudDiskUsage) == false)
                                {
                                    _QuotasMeasure.Add(QuotaLimit.CloudDiskUsage, QuotaSizeType.Bytes);
                                }
                                break;
                            case QuotaCode.AdvancedSupport:
                                AddBoolQuota(QuotaCanDo.AdvancedSupport, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.FTPServer:
                                AddBoolQuota(QuotaCanDo.FTPServer, quota.QuotaSize > 0);
                                break;
                            case QuotaCode.NetworkFileShare:
                                AddBoolQuota(QuotaCanDo.NetworkFileShare, quota.QuotaSize > 0);
                                break;
                        }
                    }
                }

                // Recorded even when the quota list was null, so later non-forced calls for the
                // same plan return early.
                _UsedPlanId = plan.PlanId;
            }
        }

        /// <summary>
        /// Adds limit and unit only for keys not yet present, so within one rebuild the first quota
        /// for a key wins; the tables are cleared beforehand so values from an earlier plan don't
        /// block new ones.
        /// </summary>
        private void AddMeasuredQuota(QuotaLimit quotaLimit, QuotaValuesInfoLite quota)
        {
            if (_QuotasLimit.ContainsKey(quotaLimit) == false)
            {
                _QuotasLimit.Add(quotaLimit, quota.QuotaSize);
            }

            if (_QuotasMeasure.ContainsKey(quotaLimit) == false)
            {
                _QuotasMeasure.Add(quotaLimit, quota.QuotaSizeType);
            }
        }

        private void AddBoolQuota(QuotaCanDo canDoEnum, QuotaValuesInfoLite quota)
        {
            AddBoolQuota(canDoEnum, quota.QuotaSize > 0);
        }

        /// <summary>
        /// Later values for an existing key are dropped instead of raising the exception
        /// Dictionary.Add would throw on a duplicate.
        /// </summary>
        private void AddBoolQuota(QuotaCanDo canDoEnum, Boolean value)
        {
            if (_QuotasCanDo.ContainsKey(canDoEnum) == false)
            {
                _QuotasCanDo.Add(canDoEnum, value);
            }
        }

        /// <summary>
        /// Months divisible by 12 count as whole years of 365 days, other month counts as 30 days
        /// each: 24 months gives 730, 18 months gives 540. Any unit other than Days or Months falls
        /// back to a fixed value by plan id: 1, 2 and unlisted ids give 90, 3 gives 365, 4 gives 0.
        /// </summary>
        private Int64 RetentionPeriodConvertToDays(QuotaValuesInfoLite quota, int planId)
        {
            switch (quota.QuotaSizeType)
            {
                case QuotaSizeType.Days:
                    return quota.QuotaSize;
                case QuotaSizeType.Months:
                    return quota.QuotaSize % 12 == 0 ? 365 * (quota.QuotaSize / 12) : 30 * quota.QuotaSize;
                default:
                    switch (planId)
                    {
                        case 1:
                        case 2: return 90;
                        case 3: return 365;
                        case 4: return 0;
                        default: return 90;
                    }
            }
        }

        /// <summary>
        /// Virtual so a subclass can change the answer; features the plan does not define are
        /// denied.
        /// </summary>
        public virtual bool CanDo(QuotaCanDo quota)
        {
            RefreshQuotas(false);

            if (_QuotasCanDo.ContainsKey(quota) == false)
            {
                return false;
            }

            return _QuotasCanDo[quota];
        }

        /// <summary>
        /// Returns 0 for a limit the plan does not define, so callers cannot tell a missing limit
        /// from a zero one.
        /// </summary>
        public Int64 GetQuotaValue(QuotaLimit quota)
        {
            RefreshQuotas(false);

            if (_QuotasLimit.ContainsKey(quota) == false)
            {
                return 0;
            }

            return _QuotasLimit[quota];
        }

        /// <summary>
        /// QuotaSizeType.None marks a limit without a recorded unit.
        /// </summary>
        public QuotaSizeType GetQuotaMeasure(QuotaLimit quota)
        {
            RefreshQuotas(false);

            if ( _QuotasMeasure.ContainsKey( quota ) == false )
            {
                return QuotaSizeType.None;
            }

            return _QuotasMeasure[ quota ];
        }

        /// <summary>
        /// Share of the CloudDiskUsage limit already used, clamped to 0 through 100.
        /// </summary>
        public int GetCloudUsedDiskSpaceInPercent()
        {
            long cloudQuotaSizeInBytes = GetQuotaValue(QuotaLimit.CloudDiskUsage);
            // A missing or non-positive limit yields 0, which also keeps the division below from
            // dividing by zero.
            if (cloudQuotaSizeInBytes <= 0)
                return 0;

            //including to subscription cloud agreement "unlimited quota".
            if (Info.UsedDiskSpace >= cloudQuotaSizeInBytes)//if used disk size bigger than allowed cloud quota size
                return 100;

            // Example: 250 used of 1000 gives 25.0. Math.Round sends midpoints to the even
            // neighbour, so 12.5 becomes 12 and 13.5 becomes 14.
            double percent = ((double)Info.UsedDiskSpace) * 100.0 / (cloudQuotaSizeInBytes);
            var rounded = (int)Math.Round(percent);
            return rounded;
        }
    }
}
