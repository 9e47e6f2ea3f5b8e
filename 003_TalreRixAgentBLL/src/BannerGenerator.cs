/*
 * Builds the list of banner messages for the user from account, plan, feature and error-log state.
 * GetAllBanners runs a fixed sequence of private Add methods against one shared list. Each method
 * checks its own condition and appends at most one banner, so the result follows the call order
 * and may be empty. Account data comes from the object Features.Info returned at construction.
 * Version applicability data is read from the FeaturesManager on every call, so a value stored
 * there after construction is still picked up.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.AgentBLL
{
    /// <summary>
    ///     Banner generator.
    /// </summary>
    internal class BannerGenerator
    {
        #region - Fields -

        private readonly SettingsStorage Settings;
        private readonly FeaturesManager Features;
        private readonly AccountStateInfo AccountInfo;

        #endregion

        #region . Ctor creator .

        /// <summary>
        ///     Initializes a new instance of the <see cref="BannerGenerator" /> class.   
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="features">The features.</param>
        public BannerGenerator(SettingsStorage settings, FeaturesManager features)
        {
            this.Settings = settings;
            this.Features = features;
            // If Features.Info later returns a different object, this instance keeps using the one
            // captured here.
            this.AccountInfo = this.Features.Info;
        }

        #endregion

        #region - Methods -

        /// <summary>
        ///     Gets all banners.
        /// </summary>
        /// <returns>List of <see cref="BannerMessage" />.</returns>
        public List<BannerMessage> GetAllBanners(int[] instanceIds)
        {
            var result = new List<BannerMessage>();
            
            // The order of these calls is the order of the banners in the returned list. Trial
            // banners come first and the subscription-expired banner comes last. Only the
            // upload-stop check uses instanceIds.
            this.AddTrialBanners(result);
            this.AddVersionApplicabilityBanner(result);
            this.AddNeedUpgradeToAzureBanner(result);
            this.AddUploadStopBanner(result, instanceIds);
            this.AddLowAmountOfSpaceBanner(result);
            this.AddRenewBanner(result);
            this.AddSubscriptionEndBanner(result);
            
            return result;
        }
        
        private void AddVersionApplicabilityBanner(List<BannerMessage> banners)
        {
            // CheckUpdatesTask.CheckVersionApplicability stores this value when the server returns
            // data. While it is null, no version banner is added.
            UmsForAgent.VersionApplicabilityString data = this.Features.VersionApplicabilityData;
            if (data == null)
                return;

            // The severity string is mapped to a BannerSeverity. Warning and Important share one
            // message, and Critical gets the same text under its own case.
            BannerSeverity severity = UmsResultManager.GetVersionApplicabilitySeverityFromString(data.Severity);
            string message;
            switch (severity)
            {
                case BannerSeverity.Info:
                    message = string.Format("The new version of the tool is available. We recommend to install the latest version.");
                    break;
                case BannerSeverity.Warning:
                case BannerSeverity.Important:
                    message = string.Format("The new version of the tool is available. We strongly recommend to install the latest version of the program.");
                    break;
                case BannerSeverity.Critical:
                    message = string.Format("The new version of the tool is available. We strongly recommend to install the latest version of the program.");
                    break;
                // Any other severity value gives no banner at all.
                default:
                    return;
            }
            
            var banner = new BannerMessage { Id = BannerId.VersionApplicability, Severity = severity, TemplateMessage = message };
            // Dismissibility and the link are attached as XML parameters only when a URL is
            // present. Without a URL the banner has no XmlParameters, and data.CanBeDismissed is
            // not passed on.
            if (!string.IsNullOrEmpty(data.AdditionalUrl))
            {
                banner.XmlParameters = BannerMessage.GetXmlParametersForVersionApplicability(data.CanBeDismissed, data.AdditionalUrl);
            }
            banners.Add(banner);
        }
        
        private void AddNeedUpgradeToAzureBanner(List<BannerMessage> banners)
        {
            CloudBLL.BLL.AccountStateInfoBase plan = this.AccountInfo.CurrentPlan;
            if (plan == null)
                return;
            // Only plans that ToAzureUpgrading reports as needing an upgrade get the free-upgrade
            // notice.
            if (!ToAzureUpgrading.NeedUpgrade(plan.PlanId))
                return;
            banners.Add(new BannerMessage()
            {
                Id = BannerId.Azure,
                TemplateMessage = string.Format("The new subscription plan is available. Please upgrade your subscription. The upgrade is completely free."),
                Severity = BannerSeverity.Warning
            });
        }
        
        private void AddTrialBanners(List<BannerMessage> banners)
        {   
            // A trial with days left gets a countdown banner. Its severity is Important at 7 days
            // or fewer and Warning otherwise: 5 days gives Important, 10 gives Warning. A trial
            // with 0 days left falls through to the else-if check.
            if (this.AccountInfo.IsNowTrial && this.AccountInfo.TrialOrSubscriptionRemainingDaysCount > 0)
            {
                int days = this.AccountInfo.TrialOrSubscriptionRemainingDaysCount;
                banners.Add(new BannerMessage
                {
                    Id = BannerId.TrialExpires,
                    TemplateMessage = string.Format("This {0} Plan trial subscription expires in {1} days. Once trial is expired your account will be switched to {2} Plan and you will miss many useful features and benefits. Please login to the Customer Portal to upgrade your subscription.",
                        this.AccountInfo.CurrentPlan.PlanName, days, this.AccountInfo.NextPlan.PlanName),
                    Severity = this.AccountInfo.TrialOrSubscriptionRemainingDaysCount <= 7 ? BannerSeverity.Important : BannerSeverity.Warning
                });
            }
            else if (!this.AccountInfo.IsPaid && this.AccountInfo.PreviousPlan.IsTrial)
            {
                // This branch is reached when there is no active trial with days left. It applies
                // to unpaid accounts whose previous plan was a trial, and it names both the
                // previous and the current plan.
                banners.Add(new BannerMessage
                {
                    Id = BannerId.TrialExpired,
                    TemplateMessage = string.Format("Your {0} Plan trial is expired and your account was switched to {1} Plan. Please login to the Customer Portal to upgrade your subscription.",
                        this.AccountInfo.PreviousPlan.PlanName, this.AccountInfo.CurrentPlan.PlanName),
                    Severity = BannerSeverity.Important
                });
            }
        }
        
        private void AddUploadStopBanner(List<BannerMessage> banners, int[] instanceIds)
        {
            // Active DestUpdStop errors for the given instances are looked up over a month range.
            // Any number of them, one or more, yields a single Critical banner.
            var errorsRange = new HistoryRange { Type = HistoryRangeType.Month };
            List<ErrorItem> errors = this.Settings.LastErrors.GetActiveErrorsById(instanceIds, errorsRange, new[]{ EventId.DestUpdStop });
            if (errors.Count > 0)
            {
                // TemplateMessage is stored without string.Format, so its {0} placeholder stays in
                // the text.
                var banner = new BannerMessage
                {
                    Id = BannerId.UploadStop,
                    TemplateMessage = "You are running out of cloud storage space. Some backups on the {0} were failed to upload. Please login to the Customer Portal to cleanup old backups or purchase additional storage space.",
                    Severity = BannerSeverity.Critical,
                };
                banners.Add(banner);
            }
        }
        
        private void AddLowAmountOfSpaceBanner(List<BannerMessage> bannerMessages)
        {
            int usedSpacePercent = this.Features.GetCloudUsedDiskSpaceInPercent();
            // A banner is built only when both thresholds and the used percentage are positive. A
            // zero or negative value in any of them means no banner.
            if (this.AccountInfo.DiskSpaceThreshold > 0 && this.AccountInfo.DiskSpaceThresholdNonStrict > 0 && usedSpacePercent > 0)
            {
                BannerSeverity severity;
                string message;
                // Used percent is sorted into three bands. Below the non-strict threshold gives
                // Info, below the strict threshold gives Warning, and anything else gives
                // Important. With thresholds 80 and 90, 70% used gives Info with 30% remaining,
                // 85% gives Warning with 15%, and 95% gives Important with 5%.
                if (usedSpacePercent < this.AccountInfo.DiskSpaceThresholdNonStrict)
                {
                    severity = BannerSeverity.Info;
                    message = string.Format("You are running very low on cloud storage space - {0}% remaining. Please login to the Customer Portal to cleanup old backups or purchase additional storage space.", 100 - usedSpacePercent);
                }
                else if (usedSpacePercent < this.AccountInfo.DiskSpaceThreshold)
                {
                    severity = BannerSeverity.Warning;
                    message = string.Format("You are running low on cloud storage space - {0}% remaining. Please login to the Customer Portal to cleanup old backups or purchase additional storage space.", 100 - usedSpacePercent);
                }
                else
                {
                    severity = BannerSeverity.Important;
                    message = string.Format("You are running very low on cloud storage space - {0}% remaining. Please login to the Customer Portal to cleanup old backups or purchase additional storage space.", 100 - usedSpacePercent);
                }
                // The XML parameters carry the raw used percentage and both thresholds, not the
                // remaining percentage shown in the text.
                var banner = new BannerMessage
                {
                    Id = BannerId.Overdraft,
                    TemplateMessage = message,
                    Severity = severity,
                    XmlParameters = BannerMessage.GetXmlParametersForDiskOverdraft(usedSpacePercent, this.AccountInfo.DiskSpaceThresholdNonStrict, this.AccountInfo.DiskSpaceThreshold)
                };
                bannerMessages.Add(banner);
            }
        }
        
        private void AddRenewBanner(List<BannerMessage> banners)
        {   
            // PeriodEndDate is read with .Value below. It must have a value whenever
            // WillSubscriptionBeSoonOver returns true, or an InvalidOperationException is thrown.
            if (!this.AccountInfo.WillSubscriptionBeSoonOver())
                return;

            // The gap is measured against local DateTime.Now. Convert.ToInt32 rounds TotalDays to
            // the nearest integer, with ties going to even: 2.6 days becomes 3 and 2.4 becomes 2.
            // The same rounded value feeds both the text and the XML parameters.
            TimeSpan span = this.AccountInfo.CurrentPlan.PeriodEndDate.Value - DateTime.Now;
            banners.Add(new BannerMessage
            {
                Id = BannerId.SubscriptionEnds,
                TemplateMessage = string.Format("This {0} Plan subscription expires in {1}. Please renew your subscription.",
                    this.AccountInfo.CurrentPlan.PlanName, TextWorker.DayCountToString(Convert.ToInt32(span.TotalDays))),
                Severity = BannerSeverity.Important,
                XmlParameters = BannerMessage.GetXmlParametersForSubscriptionEnds(Convert.ToInt32(span.TotalDays))
            });
        }
        
        private void AddSubscriptionEndBanner(List<BannerMessage> banners)
        {
            // The message uses MainPlan's name, not CurrentPlan's as the renew banner does.
            if (!this.AccountInfo.IsSubscriptionExpired())
                return;

            banners.Add(new BannerMessage
            {
                Id = BannerId.SubscriptionExpired,
                TemplateMessage = string.Format("This {0} Plan subscription has expired. Please renew your subscription to avoid interruption of service.",
                    this.AccountInfo.MainPlan.PlanName),
                Severity = BannerSeverity.Important
            });
        }
        #endregion
    }
}
