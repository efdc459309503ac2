/*
 * Gathers a provider's name, company address and contact fields from a data record into a Packet
 * under Provider keys, then publishes them. ToTemplate writes them as $-prefixed template tokens
 * and ToHash as entries in a SortedList. Pull must run first, since the other two only read the
 * packet. All three methods use the same seventeen keys, so a field added to one must also be
 * added to the others.
 */
using Library;
using System.Collections;
using DataNetModule;

namespace DataNetUtil
{
    public class TableProvider
    {
        /// <summary>
        /// Wraps the table row as ModuleData and delegates to the overload below. locale_form
        /// reaches only the Locale and AddFull formatting.
        /// </summary>
        public static void Pull(Packet p, TableBasic t, int locale_form)
        {
            ModuleData d;

            d = ModuleData.FromTable(t);
            Pull(p, d, locale_form);
        }
        /// <summary>
        /// The name and address values are built by ComposeData, using the Company prefix for
        /// address parts. The remaining values are read directly from Company fields.
        /// </summary>
        public static void Pull(Packet p, ModuleData d, int locale_form)
        {
            p["ProviderName"] = ComposeData.NameFull(d, string.Empty);
            p["ProviderNameReverse"] = ComposeData.NameFullReverse(d, string.Empty);
            p["ProviderNameFormal"] = ComposeData.NameFormal(d, string.Empty);
            p["ProviderCompanyName"] = (string)d.GetField("CompanyName");
            p["ProviderAddLine1"] = (string)d.GetField("CompanyAddress");
            p["ProviderAddLine2"] = (string)d.GetField("CompanyAddress2");
            // ProviderAddress is composed from the company fields, while AddLine1 and AddLine2
            // hold the raw lines.
            p["ProviderAddress"] = ComposeData.Address(d, "Company");
            p["ProviderCity"] = (string)d.GetField("CompanyCity");
            p["ProviderStateCode"] = (string)d.GetField("CompanyStateCode");
            p["ProviderStateName"] = (string)d.GetField("CompanyStateName");
            p["ProviderCountry"] = (string)d.GetField("CompanyCountry");
            p["ProviderZip"] = (string)d.GetField("CompanyZip");
            p["ProviderLocale"] = ComposeData.Locale(d, "Company", locale_form);
            p["ProviderAddFull"] = ComposeData.AddFull(d, "Company", locale_form);
            p["ProviderPhone"] = (string)d.GetField("CompanyPhone");
            p["ProviderEMail"] = (string)d.GetField("CompanyEMail");
            p["ProviderNumber"] = (string)d.GetField("CompanyNumber");
        }

        /// <summary>
        /// Replaces each $Provider token in layout with the packet's string for the matching key.
        /// </summary>
        public static void ToTemplate(Template layout, Packet p)
        {
            layout.SubToken("$ProviderName", p.GetString("ProviderName"));
            layout.SubToken("$ProviderNameReverse", p.GetString("ProviderNameReverse"));
            layout.SubToken("$ProviderNameFormal", p.GetString("ProviderNameFormal"));
            layout.SubToken("$ProviderCompanyName", p.GetString("ProviderCompanyName"));
            layout.SubToken("$ProviderAddLine1", p.GetString("ProviderAddLine1"));
            layout.SubToken("$ProviderAddLine2", p.GetString("ProviderAddLine2"));
            layout.SubToken("$ProviderAddress", p.GetString("ProviderAddress"));
            layout.SubToken("$ProviderCity", p.GetString("ProviderCity"));
            layout.SubToken("$ProviderStateCode", p.GetString("ProviderStateCode"));
            layout.SubToken("$ProviderStateName", p.GetString("ProviderStateName"));
            layout.SubToken("$ProviderCountry", p.GetString("ProviderCountry"));
            layout.SubToken("$ProviderZip", p.GetString("ProviderZip"));
            layout.SubToken("$ProviderLocale", p.GetString("ProviderLocale"));
            layout.SubToken("$ProviderAddFull", p.GetString("ProviderAddFull"));
            layout.SubToken("$ProviderPhone", p.GetString("ProviderPhone"));
            layout.SubToken("$ProviderEMail", p.GetString("ProviderEMail"));
            layout.SubToken("$ProviderNumber", p.GetString("ProviderNumber"));
        }

        /// <summary>
        /// Uses the same $-prefixed names as ToTemplate, so the hash maps token to value. Assigning
        /// through the indexer replaces any entry already under that name.
        /// </summary>
        public static void ToHash(SortedList h, Packet p)
        {
            h["$ProviderName"] = p.GetString("ProviderName");
            h["$ProviderNameReverse"] = p.GetString("ProviderNameReverse");
            h["$ProviderNameFormal"] = p.GetString("ProviderNameFormal");
            h["$ProviderCompanyName"] = p.GetString("ProviderCompanyName");
            h["$ProviderAddLine1"] = p.GetString("ProviderAddLine1");
            h["$ProviderAddLine2"] = p.GetString("ProviderAddLine2");
            h["$ProviderAddress"] = p.GetString("ProviderAddress");
            h["$ProviderCity"] = p.GetString("ProviderCity");
            h["$ProviderStateCode"] = p.GetString("ProviderStateCode");
            h["$ProviderStateName"] = p.GetString("ProviderStateName");
            h["$ProviderCountry"] = p.GetString("ProviderCountry");
            h["$ProviderZip"] = p.GetString("ProviderZip");
            h["$ProviderLocale"] = p.GetString("ProviderLocale");
            h["$ProviderAddFull"] = p.GetString("ProviderAddFull");
            h["$ProviderPhone"] = p.GetString("ProviderPhone");
            h["$ProviderEMail"] = p.GetString("ProviderEMail");
            h["$ProviderNumber"] = p.GetString("ProviderNumber");
        }
    }
}
