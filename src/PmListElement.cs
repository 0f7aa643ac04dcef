/*
 * Pairs a striping element with the name of the level it sits on, and resolves that level name to
 * the matching stripe definition.
 */
using Bentley.Interop.MicroStationDGN;
using static PavementMarkingTool.mainuserform;

namespace PavementMarkingTool
{
    public class PmListElement
    {
        /// <summary>
        /// Compares PmLevel with each definition's striping level name in a fixed order and returns
        /// the first match, so if two definitions share a level name the earlier one wins; no match
        /// falls back to oStripe.
        /// </summary>
        public PavementMarking pm
        {
            get
            {
                if (PmLevel == Program.Stripe00.StripingLevelName) return Program.Stripe00;
                if (PmLevel == Program.Stripe01.StripingLevelName) return Program.Stripe01;
                if (PmLevel == Program.Stripe02.StripingLevelName) return Program.Stripe02;
                if (PmLevel == Program.Stripe03.StripingLevelName) return Program.Stripe03;
                if (PmLevel == Program.Stripe04.StripingLevelName) return Program.Stripe04;
                if (PmLevel == Program.Stripe05.StripingLevelName) return Program.Stripe05;
                if (PmLevel == Program.iStripe.StripingLevelName) return Program.iStripe;
                if (PmLevel == Program.oStripe.StripingLevelName) return Program.oStripe;
                return Program.oStripe;
            }
        }
        public string PmLevel { get; set; }
        public Element StripingElement { get; set; }
    }
}
