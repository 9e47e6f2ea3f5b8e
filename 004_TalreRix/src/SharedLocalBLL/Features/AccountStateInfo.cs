/*
 * Holds an account's identity, status, disk figures and billing plans, and converts them to and
 * from an XML string. A state is built in one of four ways: from a UserInfoForAgent2 reply, from a
 * ProductStateInfo, from XML, or as a free default. Each path sets MainPlan and the ordered
 * NextPlanStates list. CurrentPlan is worked out on every read from the UTC clock. It is MainPlan
 * while its end date lies ahead or is absent, then the first later plan still running, and
 * otherwise a new free plan. PreviousPlan, NextPlan and the trial and subscription day counts all
 * start from that choice, and EqualsTo compares two states field by field, plans included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalreRix.StorageSharedTypes;
using CloudBLL.BLL;
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;
using System.Globalization;
using System.IO;
using TalreRix.SharedLocalBLL.DAL;
using System.Runtime.Remoting.Contexts;

namespace TalreRix.SharedLocalBLL.Features
{
    /// <summary>
    /// Most properties have public setters. IsPaid, AccountInfoTimeStamp and MainPlan are set only
    /// inside the class, by the constructors, the static factories and LoadFromXml.
    /// </summary>
    public class AccountStateInfo
    {
        /// <summary>
        /// Format number that ToXml writes as the version attribute of the root element.
        /// </summary>
        private const int I_VERSION = 1;

        /// <summary>
        /// Set only by LoadFromXml from that attribute, and 0 when the attribute is absent; ToXml
        /// writes I_VERSION, not this value.
        /// </summary>
        public int Version;

        public int AccountId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string CompanyName { get; set; }

        public string Email { get; set; }

        public AccountStatus Status { get; set; }

        public EntityStatus AgentStatus { get; set; }

        public bool IsPaid { get; private set; }

        public DateTime AccountInfoTimeStamp { get; private set; }

        public int DiskSpaceThresholdNonStrict { get; set; }

        public int DiskSpaceThreshold { get; set; }

        public long UsedDiskSpace { get; set; }

        public int ActivatedAgentCount { get; set; }

        public SLA_State SLAState;

        /// <summary>
        /// Plan that applies until its PeriodEndDate. When that date is absent or not above
        /// DateTime.MinValue, the plan is treated as open-ended and stays current.
        /// </summary>
        public AccountStateInfoBase MainPlan { get; private set; }

        /// <summary>
        /// Plans that follow MainPlan, searched in list order once MainPlan has ended. The agent
        /// constructor fills it from PreviousPlans, and ToXml saves it under PrevPlans.
        /// </summary>
        private System.Collections.Generic.List<AccountStateInfoBase> NextPlanStates;
        /// <summary>
        /// Optional trial plan stored by SetTrialIsOverPlan. PreviousPlan returns it while MainPlan
        /// is current, and ToXml saves it under TrialIsOver.
        /// </summary>
        private AccountStateInfoBase _TrialIsOverPlan;

        
        public StorageType AgentStorageType { get; set; }

        public int AgentStorageId { get; set; }

        /// <summary>
        /// Reads CurrentPlan, so the answer can change as time passes without any field changing.
        /// </summary>
        public bool IsNowTrial { get { return CurrentPlan.IsTrial; } }

        /// <summary>
        /// Length of the current trial in whole days, truncated: a trial starting 14.5 days before
        /// its period end gives 14. Returns 0 unless the current plan is a trial with both dates
        /// set.
        /// </summary>
        public int TrialTotalDaysCount
        { 
            get 
            {
                AccountStateInfoBase currentPlan = CurrentPlan;
                if(currentPlan.IsTrial && currentPlan.TrialStartDate.HasValue && currentPlan.PeriodEndDate.HasValue)
                    return (int)currentPlan.PeriodEndDate.Value.Subtract(currentPlan.TrialStartDate.Value).TotalDays;
                return 0;
            } 
        }

        /// <summary>
        /// Days from now (UTC) to the current plan's end, rounded up: 2.1 days left gives 3. An
        /// ended period gives a negative count, which is clamped to 0, and a plan with no end date
        /// also gives 0.
        /// </summary>
        public int TrialOrSubscriptionRemainingDaysCount
        { 
            get 
            {
                AccountStateInfoBase currentPlan = CurrentPlan;
                if(currentPlan.PeriodEndDate == null)
                    return 0;
                int days = (int)Math.Ceiling(currentPlan.PeriodEndDate.Value.Subtract(DateTime.Now.ToUniversalTime()).TotalDays);
                return Math.Max(days, 0);
            }
        }

        /// <summary>
        /// Builds a new free plan on each call, with plan id 1, no dates and an empty quota list.
        /// Because it has no PeriodEndDate, the plan search treats it as never ending.
        /// </summary>
        private static AccountStateInfoBase CreateFreePlan()
        { 
            AccountStateInfoBase plan = new AccountStateInfoBase()
            {
                PlanId = 1,
                PlanName = "Free",
                PaymentType = PaymentType.Free,
                IsTrial = false,
                Quotas = new List<QuotaValuesInfoLite>()
            };
            return plan;
        }

        /// <summary>
        /// Picks the plan in force at this moment in UTC, as described at GetPlanByDate. Each read
        /// makes the choice afresh, and when no stored plan applies the result is a newly built
        /// free plan object.
        /// </summary>
        public AccountStateInfoBase CurrentPlan
        {
            get
            {
                return GetPlanByDate(DateTime.Now.ToUniversalTime());
            }
        }

        /// <summary>
        /// Resolved relative to CurrentPlan by GetPreviousPlan, so it also depends on the clock.
        /// </summary>
        public AccountStateInfoBase PreviousPlan 
        { 
            get
            { return GetPreviousPlan();} 
        }

        public AccountStateInfoBase NextPlan 
        { 
            get 
            { return GetNextPlan();}
        }

        /// <summary>
        /// Stores a trial plan, or clears the stored one when given null. A plan that is not a
        /// trial is ignored and leaves the stored plan unchanged.
        /// </summary>
        public void SetTrialIsOverPlan(AccountStateInfoBase plan)
        {
            if (plan != null && !plan.IsTrial)
                return;
            _TrialIsOverPlan = plan;
        }

        /// <summary>
        /// Used only by the static factories, which set MainPlan and NextPlanStates through object
        /// initializers or LoadFromXml before the instance is returned.
        /// </summary>
        private AccountStateInfo()
        { 
        }

        /// <summary>
        /// Copies the account fields from the agent reply and converts each plan with GetPlanInfo.
        /// The SLA flag maps only to Accepted or Decline.
        /// </summary>
        public AccountStateInfo(UserInfoForAgent2 userInfo)
        {
            AccountId = userInfo.AccountId;
            Status = userInfo.Status;
            AgentStatus = userInfo.AgentStatus;
            SLAState = userInfo.IsSLAAccepted ? SLA_State.Accepted : SLA_State.Decline;

            IsPaid = userInfo.IsPaid;
            IsBasic = userInfo.IsBasic;
            FirstName = userInfo.FirstName;
            LastName = userInfo.LastName;
            CompanyName = userInfo.CompanyName;
            Email = userInfo.Email;
            AgentStorageType = userInfo.AgentStorageType;
            AgentStorageId = userInfo.AgentStorageId;
            DiskSpaceThreshold = userInfo.DiskSpaceThreshold;
            DiskSpaceThresholdNonStrict = userInfo.DiskSpaceThresholdNonStrict;
            UsedDiskSpace = userInfo.UsedDiskSpace;
            ActivatedAgentCount = userInfo.NumberOfActiveAgents;
            AccountInfoTimeStamp = userInfo.AccountInfoTimeStamp;
            
            MainPlan = GetPlanInfo(userInfo.CurrentPlan);
            NextPlanStates = new List<AccountStateInfoBase>();
            // PreviousPlans keeps its given order, which matters because
            // GetPlanFromNextPlansByDate returns the first entry still running. A null list leaves
            // NextPlanStates empty.
            if (userInfo.PreviousPlans != null)
            {
                foreach (PlanForAgent plan in userInfo.PreviousPlans)
                {
                    AccountStateInfoBase planInfo = GetPlanInfo(plan);
                    NextPlanStates.Add(planInfo);
                }
            }
        }

        /// <summary>
        /// Copies the plan fields one for one into a new AccountStateInfoBase.
        /// </summary>
        private AccountStateInfoBase GetPlanInfo(PlanForAgent plan)
        { 
            return new CloudBLL.BLL.AccountStateInfoBase()
            {
                PlanId = plan.PlanId,
                PlanName = plan.PlanName,
                PaymentType = plan.PaymentType,
                IsTrial = plan.IsTrial,
                TrialStartDate = plan.TrialStartDate,
                PeriodEndDate = plan.PeriodEndDate,
                GracePeriodEndDate = plan.GracePeriodEndDate,
                Quotas = plan.Quotas
            };
        }

        /// <summary>
        /// Writes a root element with the version attribute, then the main Plan, a PrevPlans block
        /// only when later plans exist, the account fields as text elements, and a TrialIsOver
        /// block only when a trial plan is stored. Enums are written as their integer values and
        /// dates through the invariant culture, which is the form LoadFromXml reads back.
        /// </summary>
        public string ToXml() 
        {
            StringBuilder strBuilder = new StringBuilder();
            using (System.IO.StringWriter writer = new System.IO.StringWriter(strBuilder))
            using (XmlTextWriter xmlWriter = new XmlTextWriter(writer))
            {
                xmlWriter.WriteStartElement("root");
                xmlWriter.WriteAttributeString("version", AccountStateInfo.I_VERSION.ToString());
                
                SaveAccountStateToXML(MainPlan, xmlWriter);
                if (this.NextPlanStates != null && this.NextPlanStates.Count > 0)
                {
                    xmlWriter.WriteStartElement("PrevPlans");
                    foreach (AccountStateInfoBase planInfo in this.NextPlanStates)
                    {
                        SaveAccountStateToXML(planInfo, xmlWriter);
                    }
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteElementString("AccountId", this.AccountId.ToString());
                xmlWriter.WriteElementString("AccountStatus", ((int)this.Status).ToString());
                xmlWriter.WriteElementString("AgentStatus", ((int)this.AgentStatus).ToString());
                xmlWriter.WriteElementString("SLAState", ((int)this.SLAState).ToString());
                xmlWriter.WriteElementString("IsPaid", this.IsPaid.ToString());
                xmlWriter.WriteElementString("IsBasic", this.IsBasic.ToString());
                xmlWriter.WriteElementString("FirstName", this.FirstName);
                xmlWriter.WriteElementString("LastName", this.LastName);
                xmlWriter.WriteElementString("CompanyName", this.CompanyName);
                xmlWriter.WriteElementString("Email", this.Email);
                // The invariant general date format keeps whole seconds only, so a round trip
                // drops fractions of a second; the one-second tolerance in EqualsTo absorbs this.
                xmlWriter.WriteElementString("AccountInfoTimeStamp", this.AccountInfoTimeStamp.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
                xmlWriter.WriteElementString("DiskSpaceThreshold", this.DiskSpaceThreshold.ToString());
                xmlWriter.WriteElementString("DiskSpaceThresholdNonStrict", this.DiskSpaceThresholdNonStrict.ToString());
                xmlWriter.WriteElementString("UsedDiskSpace", this.UsedDiskSpace.ToString());
                xmlWriter.WriteElementString("ActivatedAgentCount", this.ActivatedAgentCount.ToString());
                xmlWriter.WriteElementString("AgentStorageType", ((int)this.AgentStorageType).ToString());
                xmlWriter.WriteElementString("AgentStorageId", this.AgentStorageId.ToString());
                if (_TrialIsOverPlan != null)
                {
                    xmlWriter.WriteStartElement("TrialIsOver");
                    SaveAccountStateToXML(this._TrialIsOverPlan, xmlWriter);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Reads the layout written by ToXml and replaces the plans and account fields. A missing
        /// element falls back to the default given in each call, such as AccountStatus.Undefined,
        /// EntityStatus.NotActivated, SLA_State.Decline or StorageType.Amazon.
        /// </summary>
        public void LoadFromXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            this.Version = XmlWorker.GetAttributeInt(doc.SelectSingleNode("/root"), "version", 0);
            // /root/Plan matches only a direct child of root, so plans nested under PrevPlans or
            // TrialIsOver are not taken as the main plan.
            XmlNode node = doc.SelectSingleNode("/root/Plan");
            this.MainPlan = LoadAccountStateFromXML(node);
            // The list is rebuilt rather than appended to, so loading twice into one instance does
            // not duplicate the later plans.
            this.NextPlanStates = new List<AccountStateInfoBase>();
            XmlNodeList nodeList = doc.SelectNodes("/root/PrevPlans/Plan");
            if (nodeList != null)
            {
                foreach (XmlNode prevPlanNode in nodeList)
                {
                    NextPlanStates.Add(LoadAccountStateFromXML(prevPlanNode));
                }
            }
            this.AccountId = XmlWorker.GetXmlInt(doc, "/root/AccountId", 0);
            this.Status = (AccountStatus)XmlWorker.GetXmlInt(doc, "/root/AccountStatus", (int)AccountStatus.Undefined);
            this.AgentStatus = (EntityStatus)XmlWorker.GetXmlInt(doc, "/root/AgentStatus", (int)EntityStatus.NotActivated);
            this.SLAState = (SLA_State)XmlWorker.GetXmlInt(doc, "/root/SLAState", (int)SLA_State.Decline);
            this.IsPaid = XmlWorker.GetXmlBool(doc, "/root/IsPaid/text()", false);
            this.IsBasic = XmlWorker.GetXmlBool(doc, "/root/IsBasic/text()", false);
            this.FirstName = XmlWorker.GetXmlString(doc, "/root/FirstName/text()", string.Empty);
            this.LastName = XmlWorker.GetXmlString(doc, "/root/LastName/text()", string.Empty);
            this.CompanyName = XmlWorker.GetXmlString(doc, "/root/CompanyName/text()", string.Empty);
            this.Email = XmlWorker.GetXmlString(doc, "/root/Email/text()", string.Empty);
            this.AccountInfoTimeStamp = XmlWorker.GetXmlDateTime(doc, "/root/AccountInfoTimeStamp/text()", 
                CultureInfo.InvariantCulture.DateTimeFormat, DateTime.MinValue);
            this.DiskSpaceThreshold = XmlWorker.GetXmlInt(doc, "/root/DiskSpaceThreshold", 0);
            this.DiskSpaceThresholdNonStrict = XmlWorker.GetXmlInt(doc, "/root/DiskSpaceThresholdNonStrict", 0);
            this.UsedDiskSpace = XmlWorker.GetXmlLong(doc, "/root/UsedDiskSpace", 0);
            this.ActivatedAgentCount = XmlWorker.GetXmlInt(doc, "/root/ActivatedAgentCount", 0);
            this.AgentStorageType = (StorageType)XmlWorker.GetXmlInt(doc, "/root/AgentStorageType", (int)StorageType.Amazon);
            this.AgentStorageId = XmlWorker.GetXmlInt(doc, "/root/AgentStorageId", 0);
            // When the XML has no TrialIsOver block, the stored trial plan is left as it was
            // rather than cleared.
            XmlNode nodeTrialIsOver = doc.SelectSingleNode("/root/TrialIsOver/Plan");
            if(nodeTrialIsOver != null)
                this._TrialIsOverPlan = LoadAccountStateFromXML(nodeTrialIsOver);
        }

        /// <summary>
        /// Compares every account field and the plans. Null and empty names count as equal, and the
        /// timestamps may differ by up to one second either way. Version and the stored
        /// trial-is-over plan are not compared. A null argument raises NullReferenceException at
        /// the first read of obj.
        /// </summary>
        public bool EqualsTo(AccountStateInfo obj) 
        {
            string fn1 = this.FirstName ?? string.Empty;
            string ln1 = this.LastName ?? string.Empty;
            string cn1 = this.CompanyName ?? string.Empty;
            string em1 = this.Email ?? string.Empty;

            string fn2 = obj.FirstName ?? string.Empty;
            string ln2 = obj.LastName ?? string.Empty;
            string cn2 = obj.CompanyName ?? string.Empty;
            string em2 = obj.Email ?? string.Empty;

            if(
                (this.AccountId != obj.AccountId) || 
                (this.Status != obj.Status) ||
                (this.AgentStatus != obj.AgentStatus) ||
                (this.SLAState != obj.SLAState) ||
                (fn1 != fn2) ||
                (ln1 != ln2) ||
                (cn1 != cn2) ||
                (em1 != em2) ||
                (this.IsPaid != obj.IsPaid) ||
                (this.IsBasic != obj.IsBasic) ||
                (this.UsedDiskSpace != obj.UsedDiskSpace) ||
                (this.DiskSpaceThreshold != obj.DiskSpaceThreshold) ||
                (this.DiskSpaceThresholdNonStrict != obj.DiskSpaceThresholdNonStrict) ||
                (this.ActivatedAgentCount != obj.ActivatedAgentCount) ||
                (this.AgentStorageId != obj.AgentStorageId) ||
                (this.AgentStorageType != obj.AgentStorageType) ||
                (Math.Abs(this.AccountInfoTimeStamp.Subtract(obj.AccountInfoTimeStamp).TotalSeconds) > 1)
              )
                return false;

            if (!IsEqualsPlans(this.MainPlan, obj.MainPlan))
                return false;

            // Later plans must match in count and in order; the same plans in a different order
            // count as different.
            if (this.NextPlanStates.Count != obj.NextPlanStates.Count)
                return false;

            for (int i = 0; i < this.NextPlanStates.Count; i++)
            {
                if (!IsEqualsPlans(this.NextPlanStates[i], obj.NextPlanStates[i]))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// An end date that is missing or equal to DateTime.MinValue marks MainPlan as open-ended.
        /// Otherwise MainPlan holds only strictly before its end, so at the exact end instant the
        /// search moves on to the later plans.
        /// </summary>
        private AccountStateInfoBase GetPlanByDate(DateTime dateNow)
        {
            if (
                MainPlan.PeriodEndDate.HasValue &&
                (MainPlan.PeriodEndDate.Value > DateTime.MinValue)
               )
            {
                if ( MainPlan.PeriodEndDate.Value > dateNow)
                    return MainPlan;
                else
                    return GetPlanFromNextPlansByDate(dateNow);
            }
            return MainPlan;
        }

        /// <summary>
        /// Returns the first later plan whose end lies after dateNow or which has no end date,
        /// skipping plans that have ended. An empty list, or a list where every plan has ended,
        /// gives a new free plan. Example: with MainPlan ended and later plans ending in the past
        /// and in ten days, the second later plan is returned.
        /// </summary>
        private AccountStateInfoBase GetPlanFromNextPlansByDate(DateTime dateNow)
        {
            if (NextPlanStates.Count == 0)
                return CreateFreePlan();

            for (int i = 0; i < NextPlanStates.Count; i++)
            {
                AccountStateInfoBase nextPlan = NextPlanStates[i];
                if (nextPlan.PeriodEndDate.HasValue)
                {
                    if (nextPlan.PeriodEndDate.Value > dateNow)
                        return nextPlan;
                }
                else
                    return nextPlan;
            }
            return CreateFreePlan();
        }

        /// <summary>
        /// While MainPlan is current, the plan before it is the stored trial plan or, if none is
        /// stored, a new free plan. Otherwise it is the entry just before the current one in
        /// NextPlanStates. MainPlan is returned when the current plan is the first entry or is not
        /// found in the list.
        /// </summary>
        private AccountStateInfoBase GetPreviousPlan()
        { 
            if(object.ReferenceEquals(MainPlan, this.CurrentPlan))
            {
                if (_TrialIsOverPlan == null)
                    return CreateFreePlan();
                else
                    return _TrialIsOverPlan;
            }
            int inxThisPlan = NextPlanStates.IndexOf(CurrentPlan);
            if (inxThisPlan > 0)
                return NextPlanStates[inxThisPlan - 1];
            return MainPlan;
        }

        /// <summary>
        /// While MainPlan is current, the next plan is the first later plan. Otherwise it is the
        /// entry after the current one. The last entry, a plan not found in the list, or an empty
        /// list all give a new free plan.
        /// </summary>
        private AccountStateInfoBase GetNextPlan()
        {
            if (object.ReferenceEquals(MainPlan, this.CurrentPlan))
            {
                if (NextPlanStates.Count > 0)
                    return NextPlanStates[0];
                return CreateFreePlan();
            }
            int inxThisPlan = NextPlanStates.IndexOf(CurrentPlan);
            if ((inxThisPlan >= 0) && ((inxThisPlan < NextPlanStates.Count - 1)))
                return NextPlanStates[inxThisPlan + 1];
            return CreateFreePlan();
        }

        /// <summary>
        /// Compares the plan fields, then the quotas pair by pair in list order; both quota lists
        /// must be non-null for the count check.
        /// </summary>
        private static bool IsEqualsPlans(AccountStateInfoBase p1, AccountStateInfoBase p2)
        {
            if (
                (p1.PlanId != p2.PlanId) ||
                (p1.PlanName != p2.PlanName) ||
                (p1.PaymentType != p2.PaymentType) ||
                (p1.IsTrial != p2.IsTrial) ||
                (p1.TrialStartDate != p2.TrialStartDate) ||
                (p1.PeriodEndDate != p2.PeriodEndDate) ||
                (p1.GracePeriodEndDate != p2.GracePeriodEndDate)
               )
                return false;

            if (p1.Quotas.Count != p2.Quotas.Count)
                return false;

            for (int i = 0; i < p1.Quotas.Count; i++)
            {
                if (!IsEqualQuotas(p1.Quotas[i], p2.Quotas[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Two quotas match only when code, name, size and size type are all equal.
        /// </summary>
        private static bool IsEqualQuotas(QuotaValuesInfoLite q1, QuotaValuesInfoLite q2)
        {
            if (
                (q1.QuotaCode != q2.QuotaCode) ||
                (q1.QuotaName != q2.QuotaName) ||
                (q1.QuotaSize != q2.QuotaSize) ||
                (q1.QuotaSizeType != q2.QuotaSizeType)
               )
                return false;
            return true;
        }

        /// <summary>
        /// Rebuilds one plan written by SaveAccountStateToXML, and a missing id attribute gives
        /// PlanId 0. A missing date element is read as DateTime.MinValue and then turned into null,
        /// which reverses the way null dates are left out on save.
        /// </summary>
        private static AccountStateInfoBase LoadAccountStateFromXML(XmlNode nodePlan)
        {
            AccountStateInfoBase plan = new AccountStateInfoBase();
            plan.PlanId = XmlWorker.GetAttributeInt(nodePlan, "id", 0);
            plan.PlanName = XmlWorker.GetAttributeString(nodePlan, "name");
            plan.PaymentType = (PaymentType)XmlWorker.GetXmlInt(nodePlan, "./PaymentType/text()", 0);
            plan.IsTrial = XmlWorker.GetXmlBool(nodePlan, "./IsTrial/text()", false);
            plan.TrialStartDate = XmlWorker.GetXmlDateTime(nodePlan, "./TrialStartDate/text()",
                CultureInfo.InvariantCulture.DateTimeFormat, DateTime.MinValue);
            if (plan.TrialStartDate.Value == DateTime.MinValue) plan.TrialStartDate = null;
            plan.PeriodEndDate = XmlWorker.GetXmlDateTime(nodePlan, "./PeriodEndDate/text()",
                CultureInfo.InvariantCulture.DateTimeFormat, DateTime.MinValue);
            if (plan.PeriodEndDate.Value == DateTime.MinValue) plan.PeriodEndDate = null;
            plan.GracePeriodEndDate = XmlWorker.GetXmlDateTime(nodePlan, "./GracePeriodEndDate/text()",
                CultureInfo.InvariantCulture.DateTimeFormat, DateTime.MinValue);
            if (plan.GracePeriodEndDate.Value == DateTime.MinValue) plan.GracePeriodEndDate = null;
            plan.Quotas = new List<QuotaValuesInfoLite>();
            XmlNodeList nodes = nodePlan.SelectNodes("./Quotas/Quota");
            if (nodes != null)
            {
                foreach (XmlNode node in nodes)
                {
                    plan.Quotas.Add(new QuotaValuesInfoLite()
                    {
                        QuotaCode = (QuotaCode)XmlWorker.GetAttributeInt(node, "code"),
                        QuotaName = XmlWorker.GetAttributeString(node, "name", string.Empty),
                        QuotaSize = XmlWorker.GetAttributeLong(node, "value"),
                        QuotaSizeType = (QuotaSizeType)XmlWorker.GetAttributeInt(node, "measuresize")
                    });
                }
            }
            return plan;
        }

        /// <summary>
        /// Writes one Plan element: id and name as attributes, then the payment type, the trial
        /// flag, each of the three dates only when set, and a Quotas element holding one Quota per
        /// entry.
        /// </summary>
        private static void SaveAccountStateToXML(AccountStateInfoBase accountState, XmlWriter writer)
        {
            writer.WriteStartElement("Plan");
            writer.WriteAttributeString("id", accountState.PlanId.ToString());
            writer.WriteAttributeString("name", accountState.PlanName);
            writer.WriteElementString("PaymentType", ((int)accountState.PaymentType).ToString());
            writer.WriteElementString("IsTrial", accountState.IsTrial.ToString());

            if (accountState.TrialStartDate != null)
                writer.WriteElementString("TrialStartDate", accountState.TrialStartDate.Value
                    .ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
            if (accountState.PeriodEndDate != null)
                writer.WriteElementString("PeriodEndDate", accountState.PeriodEndDate.Value
                    .ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
            if (accountState.GracePeriodEndDate != null)
                writer.WriteElementString("GracePeriodEndDate", accountState.GracePeriodEndDate.Value
                    .ToString(System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat));
            writer.WriteStartElement("Quotas");
            foreach (var quota in accountState.Quotas)
            {
                writer.WriteStartElement("Quota");
                writer.WriteAttributeString("code", ((int)quota.QuotaCode).ToString());
                // A null quota name is saved as the code's enum name, so every quota read back by
                // LoadAccountStateFromXML has a name.
                writer.WriteAttributeString("name", quota.QuotaName ?? quota.QuotaCode.ToString());
                writer.WriteAttributeString("value", quota.QuotaSize.ToString());
                writer.WriteAttributeString("measuresize", ((int)quota.QuotaSizeType).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Starting state for an account with no data: a free main plan, no later plans, SLA
        /// declined and agent not activated. IsPaid stays false and IsBasic keeps its initial value
        /// of true.
        /// </summary>
        public static AccountStateInfo CreateDefault()
        {
            AccountStateInfoBase plan = CreateFreePlan();
            AccountStateInfo state = new AccountStateInfo()
                {
                    MainPlan = plan,
                    NextPlanStates = new List<AccountStateInfoBase>(),
                    SLAState = SLA_State.Decline,
                    Status = default(AccountStatus),
                    AgentStatus = EntityStatus.NotActivated
                };
            return state;
        }

        /// <summary>
        /// Builds an empty instance and fills it from the XML; a malformed string raises the
        /// XmlException thrown by XmlDocument.LoadXml.
        /// </summary>
        public static AccountStateInfo CreateFromXML(string xml)
        {
            AccountStateInfo state = new AccountStateInfo();
            state.LoadFromXml(xml);
            return state;
        }

        /// <summary>
        /// Makes the product's plan the main plan, ending at its expiration date, with one free
        /// plan after it. With a future expiration, CurrentPlan is the product plan. Once the
        /// expiration passes, the search finds the free plan, which has no end date. PlanId stays
        /// 0, and quota names come from the quota codes.
        /// </summary>
        public static AccountStateInfo CreateFrom(ProductStateInfo productState)
        {
            AccountStateInfoBase plan = new AccountStateInfoBase()
            {
                PlanName = productState.Plan.Name,
                PaymentType = PaymentType.Free,
                IsTrial = false,
                PeriodEndDate = productState.Plan.ExpirationDate,
                Quotas = new List<QuotaValuesInfoLite>()
            };
            if(productState.Plan.Quotas != null)
            {
                foreach (Quota quota in productState.Plan.Quotas)
                {
                    plan.Quotas.Add(new QuotaValuesInfoLite()
                    {
                        QuotaName = quota.Code.ToString(),
                        QuotaCode = quota.Code,
                        QuotaSize = quota.Value,
                        QuotaSizeType = quota.MeasureSize
                    });
                }
            }
            List<AccountStateInfoBase> nextPlanStates = new List<AccountStateInfoBase>();
            nextPlanStates.Add(CreateFreePlan());
            AccountStateInfo state = new AccountStateInfo()
            {
                SLAState = productState.SLAState,
                Status = productState.Status,
                MainPlan = plan,
                NextPlanStates = nextPlanStates
            };
            
            return state;
        }

        /// <summary>
        /// Returns true for a paid subscription whose current plan ends less than 30 days after
        /// DateTime.Now. An end date that has already passed gives a negative span, so it also
        /// returns true.
        /// </summary>
        public bool WillSubscriptionBeSoonOver()
        {
            if (IsPaid)
            {
                if (CurrentPlan.PaymentType == PaymentType.Subscription)
                {
                    if (CurrentPlan.PeriodEndDate != null)
                    {
                        TimeSpan time = CurrentPlan.PeriodEndDate.Value - DateTime.Now;
                        if (time < new TimeSpan(30, 0, 0, 0))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks MainPlan rather than CurrentPlan. Returns true only for a paid subscription whose
        /// main plan ended before the current UTC time.
        /// </summary>
        public bool IsSubscriptionExpired()
        {
            if (IsPaid)
            {
                if (MainPlan.PaymentType == PaymentType.Subscription)
                {
                    if (MainPlan.PeriodEndDate != null)
                    {
                        if (MainPlan.PeriodEndDate.Value < DateTime.UtcNow)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Days left on a paid subscription's current plan, measured from DateTime.Now.
        /// Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
        /// number: 2.5 days gives 2 and 3.5 gives 4. The result can be negative, and every other
        /// case returns 0.
        /// </summary>
        public int GetDaysBeforeSubscriptionOver()
        {
            if (IsPaid)
            {
                if (CurrentPlan.PaymentType == PaymentType.Subscription)
                {
                    if (CurrentPlan.PeriodEndDate != null)
                    {
                        TimeSpan time = CurrentPlan.PeriodEndDate.Value - DateTime.Now;
                        return Convert.ToInt32(time.TotalDays);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Starts as true and is overwritten by the agent constructor and by LoadFromXml;
        /// CreateDefault and CreateFrom keep the initial value.
        /// </summary>
        public bool IsBasic = true;
    }
}
