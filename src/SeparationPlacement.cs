/*
 * Draws separation stripes between the two elements stored by SeparationCommand. The first data
 * point records StartPoint and turns on dynamics. Each cursor move then previews through Dynamics,
 * and a later data point draws in Normal mode and adds the stripes to the model. The properties P0
 * to P3 read the end points of both elements according to their stored types. These ends are
 * paired by distance, and the midpoints of the pairs give the center line.
 * DrawStripesBetweenElements walks that line at the set spacing and joins the intercepts with both
 * elements at each station.
 */
using System;
using Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public class SeparationPlacement : IPrimitiveCommandEvents
    {
        /// <summary>
        /// Start sets it to 0 and the first data point sets it to 1. It stays 1 after that, so each
        /// later data point draws again from the same StartPoint until Reset or a restart.
        /// </summary>
        private int PointCount { get; set; }
        private Point3d StartPoint { get; set; }

        private Element FirstElement
        {
            get
            { return Program.fdotpmt.separation_firstline; }
        }

        private Element SecondElement
        {
            get
            { return Program.fdotpmt.separation_secondline; }
        }

        public void Keyin(string Keyin)
        {
        }

        public void DataPoint(ref Point3d Point, View View)
        {
            if (PointCount == 0)
            {
                PointCount = 1;
                StartPoint = Point;
                Program.microstation.ShowPrompt("Select Second Point");
                Program.microstation.CommandState.StartDynamics();
            }
            else
            {
                DrawStripesBetweenElements(ref Point, View, MsdDrawingMode.Normal);
                // After a final draw, the highlights left from SeparationCommand are removed.
                ElementUtility.RemoveAllHighlightsFromDrawing();
            }
        }

        public void Reset()
        {
            ElementUtility.RemoveAllHighlightsFromDrawing();
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
        }

        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            DrawStripesBetweenElements(ref Point, View, DrawMode);
        }

        public void Start()
        {
            PointCount = 0;
            Program.microstation.ActiveSettings.SnapLockEnabled = false;
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Draw Stripes");
            Program.microstation.ShowPrompt("Select First Point");
        }

        private Point3d P0
        {
            get
            {
                // Any type other than line or arc, including linestring and linecomplex, is read
                // as a complex string.
                if (Program.fdotpmt.firstelementtype == mainuserform.ElementType.line)
                    return Program.fdotpmt.separation_firstline.AsLineElement().StartPoint;
                if (Program.fdotpmt.firstelementtype == mainuserform.ElementType.arc)
                    return Program.fdotpmt.separation_firstline.AsArcElement().StartPoint;
                return Program.fdotpmt.separation_firstline.AsComplexStringElement().StartPoint;
            }
        }

        private Point3d P1
        {
            get
            {
                if (Program.fdotpmt.firstelementtype == mainuserform.ElementType.line)
                    return Program.fdotpmt.separation_firstline.AsLineElement().EndPoint;
                if (Program.fdotpmt.firstelementtype == mainuserform.ElementType.arc)
                    return Program.fdotpmt.separation_firstline.AsArcElement().EndPoint;
                return Program.fdotpmt.separation_firstline.AsComplexStringElement().EndPoint;
            }
        }

        private Point3d P2
        {
            get
            {
                if (Program.fdotpmt.secondelementtype == mainuserform.ElementType.line)
                    return Program.fdotpmt.separation_secondline.AsLineElement().StartPoint;
                if (Program.fdotpmt.secondelementtype == mainuserform.ElementType.arc)
                    return Program.fdotpmt.separation_secondline.AsArcElement().StartPoint;
                return Program.fdotpmt.separation_secondline.AsComplexStringElement().StartPoint;
            }
        }

        private Point3d P3
        {
            get
            {
                if (Program.fdotpmt.secondelementtype == mainuserform.ElementType.line)
                    return Program.fdotpmt.separation_secondline.AsLineElement().EndPoint;
                if (Program.fdotpmt.secondelementtype == mainuserform.ElementType.arc)
                    return Program.fdotpmt.separation_secondline.AsArcElement().EndPoint;
                return Program.fdotpmt.separation_secondline.AsComplexStringElement().EndPoint;
            }
        }

        /// <summary>
        /// Example: P0 at (0,0), P2 at (0,10) and P3 at (100,10) give distances of 10 and about
        /// 100.5, so the result is true and start is paired with start. On a tie the result is
        /// false and P0 is paired with P3.
        /// </summary>
        private bool SeparationLinesHaveSameDirection
        {
            get
            {
                var firstStart = P0;
                var secondStart = P2;
                var secondEnd = P3;

                if (Program.microstation.Point3dDistance(firstStart, secondStart) < Program.microstation.Point3dDistance(firstStart, secondEnd))
                    return true;
                return false;
            }
        }

        private LineElement EntranceLine
        {
            get
            {
                LineElement EntranceLine = Program.microstation.CreateLineElement2(null, P0, P3);
                if (SeparationLinesHaveSameDirection)
                    EntranceLine = Program.microstation.CreateLineElement2(null, P0, P2);
                return EntranceLine;
            }
        }

        private LineElement ExitLine
        {
            get
            {
                LineElement ExitLine = Program.microstation.CreateLineElement2(null, P1, P2);
                if (SeparationLinesHaveSameDirection)
                    ExitLine = Program.microstation.CreateLineElement2(null, P1, P3);
                return ExitLine;
            }
        }

        /// <summary>
        /// Sp is the midpoint between the first element's start and the second element's end paired
        /// with it. For example, P0 at (0,0) paired with P2 at (0,10) gives (0,5).
        /// </summary>
        private Point3d Sp
        {
            get
            {
                LineElement FirstAverageLine = Program.microstation.CreateLineElement2(null, P0, P3);
                if (SeparationLinesHaveSameDirection)
                    FirstAverageLine = Program.microstation.CreateLineElement2(null, P0, P2);
                return FirstAverageLine.PointAtDistance(0.5 * FirstAverageLine.Length);
            }
        }

        /// <summary>
        /// Ep is the midpoint of the other pair. For example, P1 at (100,0) paired with P3 at
        /// (100,10) gives (100,5).
        /// </summary>
        private Point3d Ep
        {
            get
            {
                LineElement SecondAverageLine = Program.microstation.CreateLineElement2(null, P1, P2);
                if (SeparationLinesHaveSameDirection)
                    SecondAverageLine = Program.microstation.CreateLineElement2(null, P1, P3);
                return SecondAverageLine.PointAtDistance(0.5 * SecondAverageLine.Length);
            }
        }

        private double SeparationSpacing
        {
            get
            {
                return Properties.Settings.Default.userSeparationSpacing;
            }
        }

        private double RotationAngle
        {
            get
            {
                // Converts the angle setting from degrees to radians, so 45 becomes π/4.
                return Math.PI * Properties.Settings.Default.userSeparationAngle / 180;
            }
        }

        private LineElement FullCenterLine
        {
            get
            {
                // Each access rebuilds the line from Sp and Ep, and those in turn read both
                // elements again.
                return Program.microstation.CreateLineElement2(null, Sp, Ep);
            }
        }

        /// <summary>
        /// Returns the intercept point of a line element and an other non-parallel element.
        /// </summary>
        private Point3d GetLineIntercept(Point3d point, Element interceptElement, LineElement centerLine, mainuserform.ElementType elementType)
        {
            Point3d sp = centerLine.StartPoint;
            Point3d ep = centerLine.EndPoint;

            // In Fixed mode ep takes sp's Y, so the reference direction is along X instead of
            // along the center line.
            if (Properties.Settings.Default.userSeparationType == "Fixed")
                ep.Y = sp.Y;

            Point3d up = Program.microstation.Point3dFromXYZ(0, 0, 1);
            // The cross product of the center-line direction with the Z axis gives a horizontal
            // vector at right angles to it. This vector is not normalized, so each half of tLine
            // is 10000 times its length.
            Point3d cp = Program.microstation.Point3dCrossProduct(Program.microstation.Point3dSubtract(sp, ep), up);
            Point3d tp = Program.microstation.Point3dAddScaled(point, cp, 10000);
            Point3d tpp = Program.microstation.Point3dAddScaled(point, cp, -10000);
            LineElement tLine = Program.microstation.CreateLineElement2(null, tp, tpp);
            // The line is turned about point around Z by π/2 plus RotationAngle. With an angle of
            // 0 it ends up along the reference direction, and with 90 it lies across it again.
            tLine.Transform(Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(Program.microstation.Matrix3dFromVectorAndRotationAngle(Program.microstation.Point3dFromXYZ(0, 0, 1), Math.PI / 2.0 + RotationAngle), point));
            // The element, the rotated line, the station point and the element type are passed to
            // Intercept, and its Point is returned.
            Intercept intercept = new Intercept(interceptElement, tLine, point, elementType);
            return intercept.Point;
        }

        private string StripeLevel
        {
            get
            {
                // The level name comes from the pay item of Program.iStripe when that is set, and
                // otherwise it is "Default".
                if (Program.iStripe != null)
                    return Program.iStripe.PavementPayItem.attributes.Layer;
                return "Default";
            }
        }

        private void DrawStripesBetweenElements(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            try
            {
                // Both clicks are projected onto the center line, so stripes cover only the
                // stretch between the two clicked stations, running from the first click toward
                // the second.
                Point3d p0 = FullCenterLine.ProjectPointOnPerpendicular(StartPoint, Program.microstation.Matrix3dIdentity());
                Point3d p1 = FullCenterLine.ProjectPointOnPerpendicular(Point, Program.microstation.Matrix3dIdentity());

                // The projected points are stored as one-decimal text such as "12.3, 45.6, 0.0".
                // This happens on every dynamics preview as well as on the final draw.
                Properties.Settings.Default.userSeparationStartPoint = p0.X.ToString("F1") + ", " + p0.Y.ToString("F1") + ", " + p0.Z.ToString("F1");
                Properties.Settings.Default.userSeparationEndPoint = p1.X.ToString("F1") + ", " + p1.Y.ToString("F1") + ", " + p1.Z.ToString("F1");

                LineElement centerLine = Program.microstation.CreateLineElement2(null, p0, p1);

                // Only a Normal draw takes a new graphic group number, so all stripes from one
                // click share it. Previews keep 0.
                int graphicGroup = 0;
                if (DrawMode == MsdDrawingMode.Normal)
                    graphicGroup = Program.microstation.UpdateGraphicGroupNumber();

                if (System.Math.Abs(SeparationSpacing) < .0001) //Avoid being stuck in an infinite loop and skip drawing if separation = 0
                    return;
                double numStripes = Math.Floor(centerLine.Length / SeparationSpacing);
                double distance = SeparationSpacing;

                for (int i = 0; i < numStripes; i++)
                {
                    if (distance <= centerLine.Length)
                    {
                        Point3d midPoint = centerLine.PointAtDistance(distance);
                        Point3d startpoint = GetLineIntercept(midPoint, Program.fdotpmt.separation_firstline, centerLine, Program.fdotpmt.firstelementtype);
                        Point3d endpoint = GetLineIntercept(midPoint, Program.fdotpmt.separation_secondline, centerLine, Program.fdotpmt.secondelementtype);

                        LineElement bl = Program.microstation.CreateLineElement2(null, startpoint, endpoint);

                        // Skip duplicates
                        if (bl.Length < .0001)
                        {
                            // The distance still advances, so later stations keep their regular
                            // spacing.
                            distance = distance + SeparationSpacing;
                            continue;
                        }

                        bl.Level = Levels.LevelFromName(StripeLevel);
                        bl.Redraw(DrawMode);

                        if (DrawMode == MsdDrawingMode.Normal)
                        {
                            // The element is added before its group is set, and Rewrite stores the
                            // group on the element already in the model. Each stripe then gets an
                            // "inside" PayItemItemTypes attached.
                            Program.microstation.ActiveModelReference.AddElement(bl);
                            bl.GraphicGroup = graphicGroup;
                            bl.Rewrite();
                            PayItemItemTypes markingItem = new PayItemItemTypes("inside");
                            markingItem.Attach(bl);
                        }
                        distance = distance + SeparationSpacing;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so that previews and clicks do not end the
                // command. Stripes added before the failure stay in the model.
                Program.LogEx(ex);
                return;
            }
        }
    }
}
