/*
 * Drives the three striping methods that take points after the pick, using data points, cursor
 * moves and resets, then checks the placed stripe against offsets of the picked element. Each test
 * calls Stripes to set the method and spacing, then starts StripeCommand as a locate or
 * StripeCommandFreeform as a primitive. A stripe at spacing 2 is expected two units to the left of
 * A-B, whatever side offset the picks have.
 */
using System;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;
using Xunit;

namespace PavementMarkingTool.Tests
{
    /// <summary>The striping methods that take points after the pick: Dynamic Placement, Freeform
    /// and Draw Perpendicular, each started as the striping panel starts it.</summary>
    public class PlacementTests : HostTest
    {

        /// <summary>
        /// A point in plan at radius r and angle (radians) around c, with z 0.
        /// </summary>
        static Point3d OnCircle(Point3d c, double r, double angle) => P(c.X + r * Math.Cos(angle), c.Y + r * Math.Sin(angle));

        [Fact]
        public void DynamicPlacementOnALineStripesBetweenThePicks()
        {
            var line = Add(Line(A, B));
            Stripes("Dynamic Placement", 2);
            App.CommandState.StartLocate(new StripeCommand());
            // Locating half a unit off the line's midpoint (15, 20) picks the line and hands over
            // to the line placement command.
            App.Locate(Offset(P(15, 20), 0.5));
            Assert.IsType<StripeLinePlacement>(App.RunningCommand);

            App.DataPoint(Offset(P(6, 8), 0.5));
            App.MoveCursor(Offset(P(18, 24), 0.5));
            // After the first pick, moving the cursor draws a preview, but nothing is placed yet.
            Assert.NotEmpty(App.TemporaryDrawings);
            Assert.Empty(Placed(line));
            App.DataPoint(Offset(P(24, 32), 0.5));

            // The picks, half a unit off, are taken to the line at (6, 8) and (24, 32), and the
            // stripe runs between them at offset 2; the second pick ends the command.
            Vertices(Placed(line).Single(), Offset(P(6, 8), 2), Offset(P(24, 32), 2));
            Assert.Null(App.RunningCommand);
        }

        [Fact]
        public void DynamicPlacementOnAnArcStripesBetweenThePicks()
        {
            // The arc has centre A and radius 10, running from angle 0.5 to 2.
            var arc = Add(Ms.CreateArcElement1(null, OnCircle(A, 10, 0.5), A, OnCircle(A, 10, 2)));
            Stripes("Dynamic Placement", 2);
            App.CommandState.StartLocate(new StripeCommand());
            App.Locate(OnCircle(A, 10.5, 1.2));

            App.DataPoint(OnCircle(A, 10.5, 0.8));
            App.DataPoint(OnCircle(A, 10.5, 1.6));

            var stripe = Placed(arc).Single().AsArcElement();
            // The picks at radius 10.5 lie outside the arc, so the stripe lies 2 beyond it on
            // radius 12, between the picked angles.
            Near(OnCircle(A, 12, 0.8), stripe.StartPoint);
            Near(OnCircle(A, 12, 1.6), stripe.EndPoint);

            // picked backwards in the arc's first half, the stripe still runs the arc's way
            App.CommandState.StartLocate(new StripeCommand());
            App.Locate(OnCircle(A, 10.5, 1.2));
            App.DataPoint(OnCircle(A, 10.5, 1.1));
            App.DataPoint(OnCircle(A, 10.5, 0.7));

            var back = Placed(arc, stripe).Single().AsArcElement();
            Near(OnCircle(A, 12, 0.7), back.StartPoint);
            Near(OnCircle(A, 12, 1.1), back.EndPoint);
        }

        [Fact]
        public void DynamicPlacementOnAComplexStringFollowsItsPiecesBetweenThePicks()
        {
            // The arc starts at B with centre c = (14, 52); B - c = (16, -12) has length 20 and
            // direction (0.8, -0.6), so a0 is its start angle. A-B runs along (0.6, 0.8), tangent
            // to the arc at B.
            var c = P(14, 52);
            var a0 = Math.Atan2(-0.6, 0.8);
            var complex = Add(App.CreateComplexString(Line(A, B), Ms.CreateArcElement1(null, B, c, OnCircle(c, 20, a0 + Math.PI / 3))));
            Stripes("Dynamic Placement", 2);
            App.CommandState.StartLocate(new StripeCommand());
            App.Locate(Offset(P(15, 20), 0.5));
            // A complex string hands over to its own placement command.
            Assert.IsType<StripeComplexStringPlacement>(App.RunningCommand);

            App.DataPoint(Offset(P(15, 20), 0.5));
            // The second pick lies on the arc, half a unit inside its radius, a quarter pi past
            // its start.
            App.DataPoint(OnCircle(c, 19.5, a0 + Math.PI / 4));

            var stripes = Placed(complex);
            // One stripe covers the line piece from the first pick's foot to B; the other covers
            // the arc. Left of A-B points toward c, so the offset of 2 puts the arc stripe on
            // radius 18.
            Assert.Equal(2, stripes.Count);
            Vertices(stripes[0], Offset(P(15, 20), 2), Offset(B, 2));
            Near(OnCircle(c, 18, a0 + Math.PI / 4), stripes[1].AsArcElement().EndPoint);

            // the second pick before the arc's midpoint, then both picks in the arc's first half
            foreach (var (first, second) in new[] { (Offset(P(15, 20), 0.5), a0 + Math.PI / 12), (OnCircle(c, 19.5, a0 + Math.PI / 24), a0 + Math.PI / 8) })
            {
                App.CommandState.StartLocate(new StripeCommand());
                App.Locate(Offset(P(15, 20), 0.5));
                App.DataPoint(first);
                App.DataPoint(OnCircle(c, 19.5, second));
                // Last() takes the arc stripe, which the first test shows is placed after the line
                // piece.
                var arc = Placed(complex).Last().AsArcElement();
                Near(OnCircle(c, 18, second), arc.EndPoint);
                // Either way the arc stripe spans pi/12 at radius 18: from the arc's start to
                // pi/12, or from pi/24 to pi/8 (3pi/24 - pi/24 = pi/12), about 4.712 long.
                Assert.Equal(18 * Math.PI / 12, arc.Length, 6);
            }
        }

        [Fact]
        public void FreeformPointsThenResetGiveAStripeAlongThePath()
        {
            Stripes("Freeform", 2);
            // Freeform starts as a primitive with no element pick, and each data point adds a
            // vertex.
            App.CommandState.StartPrimitive(new StripeCommandFreeform(), false);

            App.DataPoint(P(0, 0));
            App.DataPoint(P(10, 5));
            App.MoveCursor(P(15, 12));
            App.DataPoint(P(20, 5));
            // Nothing is placed before the reset, and the cursor position (15, 12) never becomes a
            // vertex.
            Assert.Empty(Placed());
            App.Reset();

            var stripe = Placed().Single();
            Vertices(stripe, P(0, 0), P(10, 5), P(20, 5));
            // The stripe is tagged stripe00, the first stripe that Stripes set up.
            Assert.Equal("stripe00", Pmtit(stripe, "Side"));
            Assert.Null(App.RunningCommand);
        }

        [Fact]
        public void DrawPerpendicularRunsFromTheFirstSpacingToTheEndOffset()
        {
            var line = Add(Line(A, B));
            Stripes("Draw Perpendicular", 2);
            // With spacing 2 and end offset 12, the perpendicular stripe is 10 long.
            Settings.Default.userStripeEndOffset = 12;
            App.CommandState.StartLocate(new StripeCommand());

            // For this method the locate alone places the stripe, and no data point follows.
            App.Locate(Offset(P(15, 20), 0.5));

            var stripe = Placed(line).Single();
            // The stripe crosses the line along Left at the foot of the pick, (15, 20), from
            // offset 2 to offset 12.
            Vertices(stripe, Offset(P(15, 20), 2), Offset(P(15, 20), 12));
            Assert.Equal("PM_WHITE", stripe.Level.Name);
        }
    }
}
