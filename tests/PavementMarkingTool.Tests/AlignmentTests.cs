/*
 * Checks how alignments are chosen and then tied to stripes. Picking an alignment stores its name
 * in the user settings. An alignment of the active model is stored by its plain name, and one in a
 * reference is stored with a prefix made from the attachment, joined by colons. AssociateAlignment
 * then writes the stored name into the Alignment value of stripes placed by StripeCommand, and
 * only a message results for other elements. Each test builds its elements and sets the settings
 * the commands read. It then starts a locate command, feeds it points, and reads back settings,
 * item values and messages.
 */
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;
using Xunit;

namespace PavementMarkingTool.Tests
{
    public class AlignmentTests : HostTest
    {
        [Fact]
        public void SelectingAnAlignmentStoresItsName()
        {
            // The two alignments lie apart, the active line from y 0 to 40 and the referenced line
            // from y 100 to 140, so each locate point below hits just one of them.
            var active = Add(Line(P(0, 0), P(30, 40)));
            Alignment.Create("Main", active);
            var reference = App.Model.Attach("ref.dgn", "Ref");
            var attached = Line(P(0, 100), P(30, 140));
            reference.AddElement(attached);
            Alignment.Create("Ramp", attached);
            App.CommandState.StartLocate(new SelectAlignment());

            // (15, 20) is the midpoint of the active line, and an alignment of the active model is
            // stored by its plain name.
            App.Locate(P(15, 20));
            Assert.Equal("Main", Settings.Default.userSelectedAlignment);
            // (15, 120) is the midpoint of the referenced line, and here the stored name carries
            // the "ref.dgn:Default:Ref:" prefix of the attachment.
            App.Locate(P(15, 120));
            Assert.Equal("ref.dgn:Default:Ref:Ramp", Settings.Default.userSelectedAlignment);
        }

        /// <summary>An alignment "Ramp" in the reference ref.dgn, logical name Ref.</summary>
        void RampInReference()
        {
            var reference = App.Model.Attach("ref.dgn", "Ref");
            var attached = Line(P(0, 500), P(30, 540));
            reference.AddElement(attached);
            Alignment.Create("Ramp", attached);
        }

        /// <summary>
        /// Draws a line from (0, y) to (30, y + 40) and runs StripeCommand once beside it, which
        /// places one tagged stripe; the stripe is taken as the last element in the model.
        /// </summary>
        Element TaggedStripe(double y)
        {
            var line = Add(Line(P(0, y), P(30, y + 40)));
            Stripes("Element Points", 2);
            App.CommandState.StartLocate(new StripeCommand());
            // The line runs along (0.6, 0.8), so its left normal is (-0.8, 0.6), and the shift
            // (-0.4, 0.3) puts the point 0.5 to the left of the midpoint (15, y + 20).
            App.Locate(P(15 - 0.4, y + 20 + 0.3));
            return App.Model.Elements.Last();
        }

        [Fact]
        public void AssociatingWritesTheAlignmentOnTaggedStripesOnly()
        {
            RampInReference();
            var stripe = TaggedStripe(0);
            var untagged = Add(Line(P(200, 0), P(230, 40)));
            Settings.Default.userSelectedAlignment = "ref.dgn:Default:Ref:Ramp";
            Settings.Default.userAssocAlignment = true;
            App.CommandState.StartLocate(new AssociateAlignment());

            // This point lies on the stripe itself, 10 along it, so the stripe rather than the
            // drawn line beneath is located.
            App.Locate(stripe.AsLineElement().PointAtDistance(10));
            // (215, 20) is the midpoint of the untagged line, which gets no Alignment value, only
            // the message.
            App.Locate(P(215, 20));

            Assert.Equal("ref.dgn:Default:Ref:Ramp", Pmtit(stripe, "Alignment"));
            Assert.Equal("Element is not a pavement marking.", App.Messages.Last());
            // the tool window makes the item types again each time it opens
            new PayItemItemTypes().Create();
            // Creating the item types again must keep the value already written on the stripe.
            Assert.Equal("ref.dgn:Default:Ref:Ramp", Pmtit(stripe, "Alignment"));

            // an alignment of the active model, saved by its plain name
            Alignment.Create("Main", untagged);
            // With AssociateAlignment still running, the next locate writes the new setting over
            // the old value.
            Settings.Default.userSelectedAlignment = "Main";
            App.Locate(stripe.AsLineElement().PointAtDistance(10));
            Assert.Equal("Main", Pmtit(stripe, "Alignment"));
        }

        [Fact]
        public void AssociatingASelectionSetWritesEveryTaggedElement()
        {
            RampInReference();
            var stripes = new[] { TaggedStripe(0), TaggedStripe(100) };
            // The plain name is written as it is, even though Ramp lies in a reference.
            Settings.Default.userSelectedAlignment = "Ramp";
            Settings.Default.userAssocAlignment = true;
            foreach (var stripe in stripes) App.Model.Select(stripe);
            App.Model.Select(Add(Line(P(200, 0), P(230, 40))));

            // what the panels' Associate button does with a selection set
            int associated = 0;
            // Only graphical, unlocked elements are tried, and only those for which
            // AttachAlignment returns true are counted, so the selected untagged line leaves the
            // count at 2.
            var selection = Ms.ActiveModelReference.GetSelectedElements();
            while (selection.MoveNext())
                if (selection.Current.IsGraphical && !selection.Current.IsLocked && new PayItemItemTypes().AttachAlignment(selection.Current))
                    associated++;

            Assert.Equal(2, associated);
            Assert.All(stripes, s => Assert.Equal("Ramp", Pmtit(s, "Alignment")));
        }

        [Fact]
        public void StripeCommandFindsAnElementInTheFirstOfTwoAttachments()
        {
            // The element and its alignment sit in the first attachment, and the second attachment
            // stays empty.
            var first = App.Model.Attach("one.dgn", "One");
            App.Model.Attach("two.dgn", "Two");
            var attached = Line(P(0, 0), P(30, 40));
            first.AddElement(attached);
            Alignment.Create("Ramp", attached);
            Stripes("Dynamic Placement", 2);
            App.CommandState.StartLocate(new StripeCommand());

            // 0.5 to the left of the line's midpoint, as in TaggedStripe, so the line in the first
            // attachment is located.
            App.Locate(P(15 - 0.4, 20 + 0.3));

            // The located element is kept by its alignment's plain name, with no attachment
            // prefix.
            Assert.Equal("Ramp", Settings.Default.userStripeElementId);
            Assert.Contains("Alignment Ramp selected.", App.Messages);
        }
    }
}
