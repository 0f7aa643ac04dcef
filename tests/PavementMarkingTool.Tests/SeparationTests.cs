/*
 * Places gore stripes between two picked elements and chevrons between them along a curve through
 * fit points, driving the element set tool and the separation and diverge locate commands with
 * points, cursor moves and resets. TwoEdges builds the pair of lines, sets the marking and clears
 * the first and second lines held in Program.fdotpmt, so no pick from an earlier test stays
 * stored. The asserts check counts, vertices, the Side tag, level and graphic group, with expected
 * numbers worked from the edges and the spacing in settings. ChevronFromLineString is also drawn
 * on its own, with the first line set directly.
 */
using System;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using PavementMarkingTool.Properties;
using Xunit;

namespace PavementMarkingTool.Tests
{
    /// <summary>Separation and diverge stripes between two elements, picked with the element set
    /// tool that the panels install, or with the two-pick locate commands.</summary>
    public class SeparationTests : HostTest
    {
        /// <summary>
        /// The two edges the stripes lie between, set by TwoEdges or directly by a test.
        /// </summary>
        LineElement first, second;

        /// <summary>Edges from x 0 to 100, rising to endZ.</summary>
        void TwoEdges(double secondStartY, double secondEndY, double endZ = 0)
        {
            first = Add(Line(P(0, 0), P(100, 0, endZ)));
            second = Add(Line(P(0, secondStartY), P(100, secondEndY, endZ)));
            Program.iStripe = new PavementMarking(Item("0711 11 125"));
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;
        }

        void AssertGoreStripes()
        {
            var stripes = Placed(first, second);
            // With edges at y 0 and 10, spacing 10 and a centre line from x 10 to 50, stripes fall
            // at x 20, 30, 40 and 50. Each one crosses at 45 degrees, so it runs from x - 5 on the
            // first edge to x + 5 on the second.
            Assert.Equal(4, stripes.Count);
            for (int i = 0; i < 4; i++)
                Vertices(stripes[i], P(15 + 10 * i, 0), P(25 + 10 * i, 10));
            Assert.All(stripes, s => Assert.Equal("inside", Pmtit(s, "Side")));
            Assert.All(stripes, s => Assert.Equal("PM_WHITE", s.Level.Name));
            // All four stripes share one graphic group.
            Assert.Single(stripes.Select(s => s.GraphicGroup).Distinct());
        }

        [Fact]
        public void SeparationStripesCrossBetweenTheTwoPickedElements()
        {
            TwoEdges(10, 10);
            Settings.Default.userSeparationSpacing = 10;
            SelectStripingElementTool.InstallNewInstance("Separation Placement", new SeparationPlacement());

            // The first data point picks the first edge and highlights it; the second picks the
            // other edge and hands over to SeparationPlacement.
            App.DataPoint(P(50, 0));
            Assert.True(first.IsHighlighted);
            App.DataPoint(P(50, 10));
            Assert.IsType<SeparationPlacement>(App.RunningCommand);
            // The next two points are the centre line's start and end; the cursor move between
            // them draws a preview only.
            App.DataPoint(P(10, 5));
            App.MoveCursor(P(30, 5));
            Assert.NotEmpty(App.TemporaryDrawings);
            Assert.Empty(Placed(first, second));
            App.DataPoint(P(50, 5));

            AssertGoreStripes();
            // Placing the stripes clears the highlight and stores the end point in settings as
            // text with one decimal.
            Assert.False(first.IsHighlighted);
            Assert.Equal("50.0, 5.0, 0.0", Settings.Default.userSeparationEndPoint);
        }

        [Fact]
        public void ToolSkipsAnUnsupportedElementAndZeroSpacingDrawsNothing()
        {
            TwoEdges(10, 10);
            // The spline comes from a short line from (40, 0) to (60, 0.5), which passes through
            // (50, 0.25).
            var curve = new BsplineCurveClass();
            curve.FromElement(Line(P(40, 0), P(60, 0.5)));
            var spline = Add(Ms.CreateBsplineCurveElement1(null, curve));
            Settings.Default.userSeparationSpacing = 0;
            SelectStripingElementTool.InstallNewInstance("Separation Placement", new SeparationPlacement());

            App.DataPoint(P(50, 0.25));
            // The pick at (50, 0.25) lies on the spline, yet the stored first line is the first
            // edge, so the spline was passed over.
            Assert.Equal(first.ID64, Program.fdotpmt.separation_firstline.ID64);
            App.DataPoint(P(50, 10));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(50, 5));

            // With spacing 0 the full pick sequence places nothing.
            Assert.Empty(Placed(first, second, spline));
        }

        [Fact]
        public void AngleByTwoPointsSetsTheSeparationAngle()
        {
            App.CommandState.StartPrimitive(new Angle2Points(), false);

            App.DataPoint(P(0, 0));
            // The second point is at atan(17.320508 / 10) = 60 degrees from the first, and the
            // angle is stored in degrees.
            App.DataPoint(P(10, 17.320508));

            Assert.Equal(60, Settings.Default.userSeparationAngle, 4);
        }

        [Fact]
        public void SeparationCommandTakesTwoDifferentElements()
        {
            TwoEdges(10, 10);
            Settings.Default.userSeparationSpacing = 10;
            App.CommandState.StartLocate(new SeparationCommand());

            // The first locate stores the first edge and returns false; locating the same edge
            // again is refused with the message; only a different element returns true.
            Assert.False(App.Locate(P(50, 0)));
            Assert.False(App.Locate(P(50, 0)));
            Assert.Contains(App.Messages, m => m.StartsWith("First and second element must be different."));
            Assert.True(App.Locate(P(50, 10)));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(50, 5));

            AssertGoreStripes();
        }

        [Fact]
        public void SeparationStripesCrossSlopedElementsSquareInPlan()
        {
            // Both edges rise from z 0 at x 0 to z 10 at x 100, one in ten.
            TwoEdges(10, 10, 10);
            Settings.Default.userSeparationSpacing = 10;
            App.CommandState.StartLocate(new SeparationCommand());

            App.Locate(P(50, 0, 5));
            App.Locate(P(50, 10, 5));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(50, 5));

            // the centre line runs from (10, 5, 1) to (50, 5, 5); stripes lie at 45 degrees in plan
            var stripes = Placed(first, second);
            Assert.Equal(4, stripes.Count);
            for (int i = 0; i < 4; i++)
            {
                // Stripes are spaced 10 along the sloped centre line, which is sqrt(40² + 4²) ≈
                // 40.2 long, so the i-th stripe is at x = 10 + 400(i + 1)/40.2, about 19.95 for
                // the first. A fifth would fall near 49.75 past the end. Each end point takes z =
                // x/10 from the edge it lies on.
                var x = 10 + 40 * 10 * (i + 1) / Math.Sqrt(40 * 40 + 4 * 4);
                Vertices(stripes[i], P(x - 5, 0, (x - 5) / 10), P(x + 5, 10, (x + 5) / 10));
            }
        }

        [Fact]
        public void SeparationStripesGoOnPastWhereTheElementsCross()
        {
            // These lines cross at (50, 5).
            first = Add(Line(P(0, 0), P(100, 10)));
            second = Add(Line(P(0, 10), P(100, 0)));
            Program.iStripe = new PavementMarking(Item("0711 11 125"));
            Settings.Default.userSeparationSpacing = 10;
            App.CommandState.StartLocate(new SeparationCommand());

            App.Locate(P(20, 2));
            App.Locate(P(20, 8));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(90, 5));

            // stripes every 10 from x 20 to 90, but none where the elements cross at x 50
            Assert.Equal(7, Placed(first, second).Count);
        }

        /// <summary>The unit direction from a to b in plan.</summary>
        static Point3d Plan(Point3d a, Point3d b)
        {
            // Z is dropped, so the directions of sloped stripes compare in plan.
            var length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            return P((b.X - a.X) / length, (b.Y - a.Y) / length);
        }

        /// <summary>Half the stripes end on the first edge, half on the second, in plan.</summary>
        void AssertChevrons(int count = 6)
        {
            var stripes = Placed(first, second);
            Assert.Equal(count, stripes.Count);
            // Ends on the first edge have y 0; the second edge runs from (0, 2) to (100, 20), so
            // ends on it satisfy y = 2 + 0.18x.
            Assert.Equal(count / 2, stripes.Count(s => System.Math.Abs(s.AsLineElement().EndPoint.Y) < 1e-9));
            Assert.Equal(count / 2, stripes.Count(s => System.Math.Abs(s.AsLineElement().EndPoint.Y - (2 + 0.18 * s.AsLineElement().EndPoint.X)) < 1e-9));
            Assert.All(stripes, s => Assert.Equal("inside", Pmtit(s, "Side")));
            // Every chevron carries the session's current graphic group.
            Assert.All(stripes, s => Assert.Equal(App.CurrentGraphicGroup, s.GraphicGroup));
            // they meet the line through their apexes at 45 degrees in plan
            var along = Plan(stripes[0].AsLineElement().StartPoint, stripes.Last().AsLineElement().StartPoint);
            foreach (var stripe in stripes.Select(s => s.AsLineElement()))
            {
                var direction = Plan(stripe.StartPoint, stripe.EndPoint);
                // A 45-degree crossing gives |cos| = sqrt(0.5) ≈ 0.7071 between the unit
                // directions.
                Assert.Equal(Math.Sqrt(0.5), Math.Abs(direction.X * along.X + direction.Y * along.Y), 6);
            }
        }

        [Fact]
        public void DivergeChevronsRunFromTheFitPointsToBothElements()
        {
            // The picks at x 50 hit the first edge at y 0 and the second at y 11 = 2 + 0.18 · 50.
            TwoEdges(2, 20);
            Settings.Default.userDivergeSpacing = 10;
            SelectStripingElementTool.InstallNewInstance("Diverge Placement", new DivergePlacement());
            App.DataPoint(P(50, 0));
            App.DataPoint(P(50, 11));

            // These are fit points for the curve; the cursor move only previews, and the reset is
            // what places the chevrons.
            App.DataPoint(P(20, 3));
            App.MoveCursor(P(60, 8));
            App.DataPoint(P(60, 8));
            Assert.Empty(Placed(first, second));
            App.Reset();

            AssertChevrons();
            Assert.Null(App.RunningCommand);
        }

        /// <summary>Edges rising to 10 make the curve through the fit points just over four spacings
        /// long, so it takes four chevrons.</summary>
        [Theory]
        [InlineData(0, 6)]
        [InlineData(10, 8)]
        public void DivergeCommandTakesTwoDifferentElements(double endZ, int count)
        {
            // AssertChevrons expects half the stripes on each edge, so count 6 means three chevron
            // positions and 8 means four.
            TwoEdges(2, 20, endZ);
            Settings.Default.userDivergeSpacing = 10;
            App.CommandState.StartLocate(new DivergeCommand());

            // The first locate takes the first edge; the same edge again returns false, a
            // different one true.
            App.Locate(P(50, 0));
            Assert.False(App.Locate(P(50, 0)));
            Assert.True(App.Locate(P(50, 11)));
            App.DataPoint(P(20, 3));
            App.DataPoint(P(60, 8));
            App.Reset();

            AssertChevrons(count);
        }

        [Fact]
        public void ChevronFromLineStringOffsetsToThePointAndMitersTheCorner()
        {
            Program.iStripe = new PavementMarking(Item("0711 11 224"));
            // The point (5, 3) is 8 from this first line at y = -5, and the mergeline is drawn 8
            // off the line string on the point's side.
            Program.fdotpmt.separation_firstline = Line(P(0, -5), P(30, -5));
            var chevron = new ChevronFromLineString(Line(P(0, 0), P(10, 10), P(20, 10)), P(5, 3));

            chevron.Draw();

            var d = 8 / System.Math.Sqrt(2);
            // The diagonal moves 8 along (1, -1)/√2 to start at (d, -d), with d = 8/√2 ≈ 5.657.
            // The flat piece drops to y 2. The corner is mitered where y = x - 2d meets y = 2, at
            // x = 2 + 2d.
            Vertices(chevron.mergeline, P(d, -d), P(2 + 2 * d, 2), P(20, 2));
            // The level follows the marking set on iStripe.
            Assert.Equal("PM_YELLOW", chevron.mergeline.Level.Name);

            var single = new ChevronFromLineString(Line(P(0, 0), P(20, 0)), P(5, 3));
            single.Draw();
            // A single segment is offset as a plain parallel, 8 toward the point's side.
            Vertices(single.mergeline, P(0, 8), P(20, 8));
        }
    }
}
