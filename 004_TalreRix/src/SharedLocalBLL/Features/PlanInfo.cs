/*
 * Holds one plan's name, quota list, expiration date and the plan that follows it, and saves or
 * loads all of it as a Plan XML element. WriteToXml and LoadFromXml use the same shape: Plan with
 * version and name attributes, a Quotas element of Quota entries with code, value and measuresize,
 * and an ExpirationDate element that may nest the next Plan. That nesting makes both methods
 * recurse along the chain of follow-up plans. EqualsTo compares a plan with another, excluding the
 * follow-up plan.
 */
using System;
using System.Xml;
using System.Globalization;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Features
{
    [Serializable]
    public class PlanInfo
    {
        /// <summary>
        /// Written as the version attribute of each Plan element; LoadFromXml does not read it
        /// back.
        /// </summary>
        private const int I_VERSION = 1;

        public String Name;
        public Quota[] Quotas;
        public DateTime ExpirationDate;
        public PlanInfo PlanAfterExpirationDate;

        /// <summary>
        /// Plan named Free with an empty quota array; ExpirationDate stays DateTime.MinValue.
        /// </summary>
        public PlanInfo()
        {
            Name = "Free";
            Quotas = new Quota[0];
        }

        public PlanInfo(XmlNode node)
        {
            LoadFromXml(node);
        }

        /// <summary>
        /// The follow-up plan is written inside ExpirationDate, which is where LoadFromXml looks
        /// for it.
        /// </summary>
        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement("Plan");
            writer.WriteAttributeString( "version", I_VERSION.ToString() );
            writer.WriteAttributeString( "name", Name );

            writer.WriteStartElement("Quotas");
            foreach (Quota quota in Quotas)
            {
                writer.WriteStartElement("Quota");
                // Enums are written as the integer that GetHashCode yields, and LoadFromXml casts
                // that integer back to QuotaCode and QuotaSizeType.
                writer.WriteAttributeString("code", quota.Code.GetHashCode().ToString());
                writer.WriteAttributeString("value", quota.Value.ToString());
                writer.WriteAttributeString("measuresize", quota.MeasureSize.GetHashCode().ToString() );
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("ExpirationDate");
            // Invariant formatting, paired with the invariant parse in LoadFromXml, keeps the
            // stored date independent of the machine's culture.
            writer.WriteAttributeString("value", ExpirationDate.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
            if (PlanAfterExpirationDate != null)
            {
                PlanAfterExpirationDate.WriteToXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void LoadFromXml(XmlNode nodePlan)
        {
            Name = XmlWorker.GetAttributeString(nodePlan, "name");

            XmlNodeList nodesQuotas = nodePlan.SelectNodes("./Quotas/Quota");
            if (nodesQuotas != null)
            {
                // Sized from the node count and filled in document order, the order EqualsTo
                // compares position by position.
                Quotas = new Quota[nodesQuotas.Count];

                int idx = 0;
                foreach (XmlNode nodeQuota in nodesQuotas)
                {
                    Quota quota =
                        new Quota()
                        {
                            Code = (QuotaCode)XmlWorker.GetAttributeInt(nodeQuota, "code"),
                            Value = XmlWorker.GetAttributeLong(nodeQuota, "value"),
                            MeasureSize = (QuotaSizeType)XmlWorker.GetAttributeInt(nodeQuota, "measuresize")
                        };

                    Quotas[idx++] = quota;
                }
            }

            XmlNode nodeExpirationDate = nodePlan.SelectSingleNode("./ExpirationDate");
            if (nodeExpirationDate != null)
            {
                String str = XmlWorker.GetAttributeString(nodeExpirationDate, "value");
                ExpirationDate = DateTime.Parse(str, CultureInfo.InvariantCulture.DateTimeFormat);

                XmlNode nodePlanAfterExpirationDate = nodeExpirationDate.SelectSingleNode("./Plan");
                if (nodePlanAfterExpirationDate != null)
                {
                    // Each Plan nested under ExpirationDate becomes the next plan in the chain,
                    // recursing through the XmlNode constructor.
                    PlanAfterExpirationDate = new PlanInfo(nodePlanAfterExpirationDate);
                }
            }
        }

        /// <summary>
        /// Compares name with a case-sensitive compare, then quotas in order, then expiration date;
        /// PlanAfterExpirationDate takes no part.
        /// </summary>
        public bool EqualsTo(PlanInfo other)
        {
            if (String.Compare(Name, other.Name) != 0)
            {
                return false;
            }

            // Null against a non-empty array differs, while null against null or empty passes as
            // equal.
            if (Quotas == null && other.Quotas != null && other.Quotas.Length > 0 ||
                Quotas != null && Quotas.Length > 0 && other.Quotas == null)
            {
                return false;
            }

            if (Quotas != null && other.Quotas != null)
            {
                if (Quotas.Length != other.Quotas.Length)
                {
                    return false;
                }

                for (int i = 0; i < Quotas.Length; i++)
                {
                    Quota quotaLeft = Quotas[i];
                    Quota quotaRight = other.Quotas[i];

                    if (quotaLeft.Code != quotaRight.Code ||
                        quotaLeft.Value != quotaRight.Value ||
                        quotaLeft.MeasureSize != quotaRight.MeasureSize)
                    {
                        return false;
                    }
                }
            }

            if (ExpirationDate != other.ExpirationDate)
            {
                return false;
            }

            return true;
        }
    }
}
