using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PavementMarkingTool
{
    /// <summary>
    /// Pavement marking class that contains payitem and its stripe to skip lengths
    /// </summary>
    public class PavementMarking
    {
        /// <summary>
        /// Leaves PayitemDisplay null and both lengths 0.
        /// </summary>
        public PavementMarking() { }

        public PavementMarking(PayItem payitem)
        {
            PavementPayItem = payitem;
            // PayitemDisplay is the key GetPavementMarkingFromName matches on. For example, Id
            // "A1" with Description "White 10/30" gives "A1-White 10/30".
            PayitemDisplay = payitem.attributes.Id + "-" + payitem.attributes.Description;

            ParsePayItem(payitem);
        }

        public string PayitemDisplay { get; set; }

        public PayItem PavementPayItem { get; set; }

        /// <summary>
        /// The level the marking's stripes are placed on: its pay item's layer.
        /// </summary>
        public string StripingLevelName
        {
            get { return PavementPayItem.attributes.Layer; }
        }

        public double StripeLength { get; set; }
        public double SkipLength { get; set; }

        /// <summary>
        /// The name argument must be lowercase, because quotes are stripped from each adhoc name
        /// and it is lowercased before comparing. The first match wins. Its value is read with the
        /// current culture.
        /// </summary>
        private double GatLengthFromAdhocs(string name, PayItem payitem)
        {
            if (payitem.attributes.adhoc == null)
                return 0;

            if (payitem.attributes.adhoc.Length < 1)
                return 0;

            foreach (var item in payitem.attributes.adhoc)
            {
                if (item.Name.Replace("\"", "").ToLower() == name)
                {
                    return Convert.ToDouble(item.Value.Replace("\"", ""));
                }
            }

            return 0;
        }

        private double GetLengthFromDescription(string name, PayItem payitem)
        {
            string displayString = payitem.attributes.Description;

            // Matches 1 to 3 digits, a slash, then 1 to 3 digits as a whole word. "10/30" gives
            // stripe 10 and skip 30, while "1000/30" does not match. Only the first match is used.
            Regex reg = new Regex(@"\b(?<stripe>\d{1,3})\/(?<skip>\d{1,3})\b");

            var result = reg.Match(displayString);

            if (!result.Success)
                return 0;

            if (result.Groups.Count > 1)
            {
                return Convert.ToDouble(result.Groups[name].Value);
            }

            return 0;
        }

        private void ParsePayItem(PayItem payitem)
        {
            // Reset first so a "solid" description leaves both lengths at 0.
            StripeLength = 0;
            SkipLength = 0;

            // this is to provided a value of 0 used if the description has the word solid
            if (payitem.attributes.Description.ToLower().Contains("solid"))
                return;

            // lengths from the adhoc attributes come first, the description is the fallback
            StripeLength = GatLengthFromAdhocs("stripe", payitem);
            SkipLength = GatLengthFromAdhocs("skip", payitem);

            // The description is used only when both adhoc lengths are effectively zero. If only
            // one adhoc value is set, the other stays 0.
            if (StripeLength < 0.00001 && SkipLength < 0.00001)
            {
                StripeLength = GetLengthFromDescription("stripe", payitem);
                SkipLength = GetLengthFromDescription("skip", payitem);
            }
        }

        /// <summary>
        /// Finds the pavement marking whose display name matches the given name
        /// </summary>
        /// <param name="markings"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static PavementMarking GetPavementMarkingFromName(List<PavementMarking> markings, string name)
        {
            // An empty list returns null. With duplicate display names, the first one wins.
            foreach (PavementMarking pm in markings)
            {
                if (pm.PayitemDisplay.Equals(name))
                    return pm;
            }

            return null;
        }
    }
}
