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
        LineElement first, second;

        void TwoEdges(double secondStartY, double secondEndY)
        {
            first = Add(Line(P(0, 0), P(100, 0)));
            second = Add(Line(P(0, secondStartY), P(100, secondEndY)));
            Program.iStripe = new PavementMarking(Item("0711 11 125"));
            Program.fdotpmt.separation_firstline = null;
            Program.fdotpmt.separation_secondline = null;
        }

        void AssertGoreStripes()
        {
            var stripes = Placed(first, second);
            Assert.Equal(4, stripes.Count);
            for (int i = 0; i < 4; i++)
                Vertices(stripes[i], P(15 + 10 * i, 0), P(25 + 10 * i, 10));
            Assert.All(stripes, s => Assert.Equal("inside", Pmtit(s, "Side")));
            Assert.All(stripes, s => Assert.Equal("PM_WHITE", s.Level.Name));
            Assert.Single(stripes.Select(s => s.GraphicGroup).Distinct());
        }

        [Fact]
        public void SeparationStripesCrossBetweenTheTwoPickedElements()
        {
            TwoEdges(10, 10);
            Settings.Default.userSeparationSpacing = 10;
            SelectStripingElementTool.InstallNewInstance("Separation Placement", new SeparationPlacement());

            App.DataPoint(P(50, 0));
            Assert.True(first.IsHighlighted);
            App.DataPoint(P(50, 10));
            Assert.IsType<SeparationPlacement>(App.RunningCommand);
            App.DataPoint(P(10, 5));
            App.MoveCursor(P(30, 5));
            Assert.NotEmpty(App.TemporaryDrawings);
            Assert.Empty(Placed(first, second));
            App.DataPoint(P(50, 5));

            AssertGoreStripes();
            Assert.False(first.IsHighlighted);
            Assert.Equal("50.0, 5.0, 0.0", Settings.Default.userSeparationEndPoint);
        }

        [Fact]
        public void ToolSkipsAnUnsupportedElementAndZeroSpacingDrawsNothing()
        {
            TwoEdges(10, 10);
            var curve = new BsplineCurveClass();
            curve.FromElement(Line(P(40, 0), P(60, 0.5)));
            var spline = Add(Ms.CreateBsplineCurveElement1(null, curve));
            Settings.Default.userSeparationSpacing = 0;
            SelectStripingElementTool.InstallNewInstance("Separation Placement", new SeparationPlacement());

            App.DataPoint(P(50, 0.25));
            Assert.Equal(first.ID64, Program.fdotpmt.separation_firstline.ID64);
            App.DataPoint(P(50, 10));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(50, 5));

            Assert.Empty(Placed(first, second, spline));
        }

        [Fact]
        public void AngleByTwoPointsSetsTheSeparationAngle()
        {
            App.CommandState.StartPrimitive(new Angle2Points(), false);

            App.DataPoint(P(0, 0));
            App.DataPoint(P(10, 17.320508));

            Assert.Equal(60, Settings.Default.userSeparationAngle, 4);
        }

        [Fact]
        public void SeparationCommandTakesTwoDifferentElements()
        {
            TwoEdges(10, 10);
            Settings.Default.userSeparationSpacing = 10;
            App.CommandState.StartLocate(new SeparationCommand());

            Assert.False(App.Locate(P(50, 0)));
            Assert.False(App.Locate(P(50, 0)));
            Assert.Contains(App.Messages, m => m.StartsWith("First and second element must be different."));
            Assert.True(App.Locate(P(50, 10)));
            App.DataPoint(P(10, 5));
            App.DataPoint(P(50, 5));

            AssertGoreStripes();
        }

        void AssertChevrons()
        {
            var stripes = Placed(first, second);
            Assert.Equal(6, stripes.Count);
            Assert.Equal(3, stripes.Count(s => System.Math.Abs(s.AsLineElement().EndPoint.Y) < 1e-9));
            Assert.Equal(3, stripes.Count(s => System.Math.Abs(s.AsLineElement().EndPoint.Y - (2 + 0.18 * s.AsLineElement().EndPoint.X)) < 1e-9));
            Assert.All(stripes, s => Assert.Equal("inside", Pmtit(s, "Side")));
            Assert.All(stripes, s => Assert.Equal(App.CurrentGraphicGroup, s.GraphicGroup));
        }

        [Fact]
        public void DivergeChevronsRunFromTheFitPointsToBothElements()
        {
            TwoEdges(2, 20);
            Settings.Default.userDivergeSpacing = 10;
            SelectStripingElementTool.InstallNewInstance("Diverge Placement", new DivergePlacement());
            App.DataPoint(P(50, 0));
            App.DataPoint(P(50, 11));

            App.DataPoint(P(20, 3));
            App.MoveCursor(P(60, 8));
            App.DataPoint(P(60, 8));
            Assert.Empty(Placed(first, second));
            App.Reset();

            AssertChevrons();
            Assert.Null(App.RunningCommand);
        }

        [Fact]
        public void DivergeCommandTakesTwoDifferentElements()
        {
            TwoEdges(2, 20);
            Settings.Default.userDivergeSpacing = 10;
            App.CommandState.StartLocate(new DivergeCommand());

            App.Locate(P(50, 0));
            Assert.False(App.Locate(P(50, 0)));
            Assert.True(App.Locate(P(50, 11)));
            App.DataPoint(P(20, 3));
            App.DataPoint(P(60, 8));
            App.Reset();

            AssertChevrons();
        }

        [Fact]
        public void ChevronFromLineStringOffsetsToThePointAndMitersTheCorner()
        {
            Program.iStripe = new PavementMarking(Item("0711 11 224"));
            Program.fdotpmt.separation_firstline = Line(P(0, -5), P(30, -5));
            var chevron = new ChevronFromLineString(Line(P(0, 0), P(10, 10), P(20, 10)), P(5, 3));

            chevron.Draw();

            var d = 8 / System.Math.Sqrt(2);
            Vertices(chevron.mergeline, P(d, -d), P(2 + 2 * d, 2), P(20, 2));
            Assert.Equal("PM_YELLOW", chevron.mergeline.Level.Name);
        }
    }
}
