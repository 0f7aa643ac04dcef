/*
 * Checks the stripes StripeCommand places with the Element Points method beside a line, line
 * string, arc or complex string. Each stripe follows the located element at its offset on the side
 * of the picked point, and carries a level and pay item values. The tests fix markings and offsets
 * in the settings and in Program, start the command and locate once. They then compare vertices,
 * arc points and item values against hand-worked coordinates. Cases cover end buffers,
 * justification of three stripes, a pay item missing from the database and an element type that is
 * not located.
 */
using System;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;
using Xunit;

namespace PavementMarkingTool.Tests
{
    /// <summary>Draw Stripes with the Element Points method: StripeCommand, one locate beside the element.</summary>
    public class ElementPointsTests : HostTest
    {

        [Fact]
        public void LineGetsStripesOnThePointsSideWithPayItemData()
        {
            var line = Add(Line(A, B));
            Stripes("Element Points", 2, 3);
            App.CommandState.StartLocate(new StripeCommand());

            // A point +0.5 off the midpoint lies on the positive side, so the stripes are expected
            // at +2 and at +5, the first offset plus the spacing 3.
            Assert.True(App.Locate(Offset(P(15, 20), 0.5)));

            var stripes = Placed(line);
            Assert.Equal(2, stripes.Count);
            Vertices(stripes[0], Offset(A, 2), Offset(B, 2));
            Vertices(stripes[1], Offset(A, 5), Offset(B, 5));
            Assert.Equal("PM_WHITE", stripes[0].Level.Name);
            Assert.Equal("PM_YELLOW", stripes[1].Level.Name);
            // Both stripes share one graphic group number, and that number is above zero.
            Assert.True(stripes[0].GraphicGroup > 0);
            Assert.Equal(stripes[0].GraphicGroup, stripes[1].GraphicGroup);
            Assert.Equal("0711 11 125", Pmtit(stripes[0], "Pay Item"));
            Assert.Equal("LF", Pmtit(stripes[0], "UnitOfMeasure"));
            // Side names each stripe by its slot, stripe00 or stripe01, and Length is the placed
            // length written with four decimals.
            Assert.Equal("stripe00", Pmtit(stripes[0], "Side"));
            Assert.Equal("50.0000", Pmtit(stripes[0], "Length"));
            Assert.Equal("0", Pmtit(stripes[0], "Stripe Length"));
            Assert.Equal("stripe01", Pmtit(stripes[1], "Side"));
            Assert.Equal("6", Pmtit(stripes[1], "Stripe Length"));
            Assert.Equal("10", Pmtit(stripes[1], "Skip Length"));
            // The command stays active after placing, ready for the next element.
            Assert.IsType<StripeCommand>(App.RunningCommand);
        }

        [Fact]
        public void PointOnTheOtherSideTurnsTheStripesOver()
        {
            var line = Add(Line(A, B));
            Stripes("Element Points", 2);
            App.CommandState.StartLocate(new StripeCommand());

            // The point lies on the negative side, so the single stripe goes to offset -2 instead
            // of +2.
            App.Locate(Offset(P(15, 20), -0.5));

            Vertices(Placed(line).Single(), Offset(A, -2), Offset(B, -2));
        }

        /// <summary>
        /// The side follows the point, not the line's direction: on the line from (0, 0) to (100,
        /// 0), y 0.4 gives a stripe at y 2 and y -0.4 gives y -2, and the reversed line also gives
        /// -2 for -0.4.
        /// </summary>
        [Theory]
        [InlineData(0, 100, 37, 0.4, 2)]
        [InlineData(0, 100, 37, -0.4, -2)]
        [InlineData(100, 0, 63, -0.4, -2)]
        public void AxisParallelLineGetsItsStripeOnThePointsSide(double startX, double endX, double pickX, double pickY, double stripeY)
        {
            var line = Add(Line(P(startX, 0), P(endX, 0)));
            Stripes("Element Points", 2);
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(P(pickX, pickY));

            Vertices(Placed(line).Single(), P(startX, stripeY), P(endX, stripeY));
        }

        [Fact]
        public void LineStringGetsOneMiteredStripeTrimmedByTheBuffers()
        {
            var lineString = Add(Line(P(0, 0), P(30, 40), P(60, 50)));
            Stripes("Element Points", 2);
            // With buffers on, the stripe starts 5 along the first segment, at (3, 4), and stops
            // sqrt(1000) / 2 before the end, which is half the second segment's length sqrt(30² +
            // 10²).
            Settings.Default.userPointBuffer = true;
            Settings.Default.userStripeStartBuffer = 5;
            Settings.Default.userStripeEndBuffer = Math.Sqrt(1000) / 2;
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(Offset(P(15, 20), 0.5));

            var stripe = Placed(lineString).Single();
            var vertices = stripe.AsLineElement().GetVertices();
            Assert.Equal(3, vertices.Length);
            Near(Offset(P(3, 4), 2), vertices[0]);
            // the middle vertex lies 2 from both segments: on the bisector of the corner
            var secondLeft = P(-10 / Math.Sqrt(1000), 30 / Math.Sqrt(1000));
            // The end is the second segment's midpoint (45, 45), moved 2 along that segment's left
            // normal.
            Near(P(45 + 2 * secondLeft.X, 45 + 2 * secondLeft.Y), vertices[2]);
            var corner = vertices[1];
            // |0.8x - 0.6y| is the distance from the first segment's line, which passes through
            // the origin along (0.6, 0.8).
            Assert.Equal(2, Math.Abs((corner.X * 0.8) - (corner.Y * 0.6)), 6);
            // Distance from the second segment's line through (30, 40), using its normal (-10, 30)
            // divided by its length sqrt(1000).
            Assert.Equal(2, Math.Abs(-(corner.X - 30) * 10 + (corner.Y - 40) * 30) / Math.Sqrt(1000), 6);
            Assert.Equal("stripe00", Pmtit(stripe, "Side"));
        }

        [Fact]
        public void ArcGetsConcentricStripesOnThePointsSide()
        {
            // An arc about the origin with radius 10, from angle 0.5 to angle 2 radians.
            var arc = Add(Ms.CreateArcElement1(null, P(10 * Math.Cos(0.5), 10 * Math.Sin(0.5)), P(0, 0), P(10 * Math.Cos(2), 10 * Math.Sin(2))));
            Stripes("Element Points", 2, 3);
            App.CommandState.StartLocate(new StripeCommand());

            // The point lies at radius 10.5, outside the arc, so the stripes take radii 10 + 2 =
            // 12 and 10 + 5 = 15 about the same center.
            App.Locate(P(10.5 * Math.Cos(1.2), 10.5 * Math.Sin(1.2)));

            var stripes = Placed(arc).Select(e => e.AsArcElement()).ToList();
            Assert.Equal(2, stripes.Count);
            Near(P(0, 0), stripes[0].CenterPoint);
            Near(P(12 * Math.Cos(0.5), 12 * Math.Sin(0.5)), stripes[0].StartPoint);
            Near(P(15 * Math.Cos(2), 15 * Math.Sin(2)), stripes[1].EndPoint);
            Assert.Equal("PM_YELLOW", stripes[1].Level.Name);
            // The Length value is the stripe arc's own length, written with four decimals.
            Assert.Equal(stripes[0].Length.ToString("F4"), Pmtit(stripes[0], "Length"));
        }

        [Fact]
        public void ComplexStringGetsStripesFollowingEachPiece()
        {
            // a line, then an arc turning left about C from the line's end
            var c = P(14, 52);
            // The end lies 20 from C, at angle atan2(-0.6, 0.8) plus 60 degrees, and the arc runs
            // from B about C.
            var end = P(c.X + 20 * Math.Cos(Math.Atan2(-0.6, 0.8) + Math.PI / 3), c.Y + 20 * Math.Sin(Math.Atan2(-0.6, 0.8) + Math.PI / 3));
            var complex = Add(App.CreateComplexString(Line(A, B), Ms.CreateArcElement1(null, B, c, end)));
            Stripes("Element Points", 2);
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(Offset(P(15, 20), 0.5));

            var stripes = Placed(complex);
            // One stripe per piece is expected, a line stripe and then an arc stripe.
            Assert.Equal(2, stripes.Count);
            Vertices(stripes[0], Offset(A, 2), Offset(B, 2));
            var arc = stripes[1].AsArcElement();
            Near(c, arc.CenterPoint);
            Near(Offset(B, 2), arc.StartPoint);
            // C lies on the point's side, so the offset 2 moves the arc stripe inward, to radius
            // 20 - 2 = 18.
            Assert.Equal(18, Distance(arc.EndPoint, c), 6);
            Assert.All(stripes, s => Assert.Equal("stripe00", Pmtit(s, "Side")));
            Assert.Equal(stripes[0].GraphicGroup, stripes[1].GraphicGroup);
        }

        /// <summary>
        /// Expected offsets for a first offset of 2 and spacings of 3 and 4: Inside gives 2, 5, 9;
        /// Outside shifts all three by 7, the sum of the spacings; Center shifts them by half of
        /// that, 3.5; with equal distances the third offset is expected at 7.
        /// </summary>
        [Theory]
        [InlineData("Inside", false, 2, 5, 9)]
        [InlineData("Outside", false, 9, 12, 16)]
        [InlineData("Center", false, 5.5, 8.5, 12.5)]
        [InlineData("Inside", true, 2, 5, 7)]
        public void JustificationAndEqualDistancesSetTheOffsets(string justification, bool equal, double first, double second, double third)
        {
            var line = Add(Line(A, B));
            Stripes("Element Points", 2, 3);
            Settings.Default.userStripe02 = true;
            Settings.Default.userStripeSpacing02 = 4;
            Settings.Default.userMakeAllDistancesEqual = equal;
            Settings.Default.userJustification = justification;
            // The third stripe reuses the first stripe's marking.
            Program.Stripe02 = Program.Stripe00;
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(Offset(P(15, 20), 0.5));

            var starts = Placed(line).Select(s => s.AsLineElement().StartPoint).ToList();
            Near(Offset(A, first), starts[0]);
            Near(Offset(A, second), starts[1]);
            Near(Offset(A, third), starts[2]);
        }

        [Fact]
        public void OnePieceComplexStringIsTrimmedAtBothEnds()
        {
            var complex = Add(App.CreateComplexString(Line(A, B)));
            Stripes("Element Points", 2);
            Settings.Default.userPointBuffer = true;
            Settings.Default.userStripeStartBuffer = 5;
            Settings.Default.userStripeEndBuffer = 10;
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(Offset(P(15, 20), 0.5));

            // The expected ends (3, 4) and (24, 32) lie 5 and 10 in from the line's ends along
            // (0.6, 0.8), then 2 to the point's side, so the one piece is trimmed at both ends.
            Vertices(Placed(complex).Single(), Offset(P(3, 4), 2), Offset(P(24, 32), 2));
        }

        [Fact]
        public void PayItemMissingFromTheMergeDatabaseLeavesTheStripeUntagged()
        {
            var line = Add(Line(A, B));
            Stripes("Element Points", 2);
            // The first marking uses pay item 0711 11 160, which is then removed from the merge
            // database.
            Program.Stripe00 = new PavementMarking(Item("0711 11 160"));
            Program.aecdb.payItems.RemoveAll(p => p.payItemID.ID == "0711 11 160");
            App.CommandState.StartLocate(new StripeCommand());

            App.Locate(Offset(P(15, 20), 0.5));

            var stripe = Placed(line).Single();
            // The stripe is still placed on the marking's level, but it gets no Pay Item value.
            Assert.Equal("PM_WHITE", stripe.Level.Name);
            Assert.Null(Pmtit(stripe, "Pay Item"));
        }

        [Fact]
        public void UnsupportedElementIsNotLocated()
        {
            // A B-spline copy of the line, an element type the command does not accept.
            var curve = new BsplineCurveClass();
            curve.FromElement(Line(A, B));
            var spline = Add(App.CreateBsplineCurveElement1(null, curve));
            Stripes("Element Points", 2);
            App.CommandState.StartLocate(new StripeCommand());

            // Locate reports failure, and nothing is placed along the spline.
            Assert.False(App.Locate(Offset(P(15, 20), 0.5)));
            Assert.Empty(Placed(spline));
        }
    }
}
