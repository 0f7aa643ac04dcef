/*
 * Places chevron stripes between two boundary elements held in Program.fdotpmt, as a MicroStation
 * primitive command. Each data point is moved to the midpoint between its projections onto the two
 * boundaries and stored as a fit point. The first data point also builds an outline polygon around
 * both boundaries and turns on dynamics. On each cursor move the cursor point is appended for a
 * preview if it passes the checks in IsValidPointToAppendToFitPoints, a curve is fitted through
 * the points, and stripes are drawn from samples along that curve to each boundary. Reset draws
 * the stored points' stripes in normal mode, writes them to the active model under one new graphic
 * group, and returns to the default command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BMIT = Bentley.Interop.MicroStationDGN;

namespace PavementMarkingTool
{
    public class  DivergePlacement : BMIT.IPrimitiveCommandEvents
    {
        public void Keyin(string Keyin)
        {

        }

        #region Line Generation
        /// <summary>
        /// Returns only the two end points, since a straight segment needs no samples in between.
        /// </summary>
        private List<BMIT.Point3d> GetPointsFromLineElement(BMIT.LineElement lineElement)
        {
            List<BMIT.Point3d> linePoints = new List<BMIT.Point3d>();
            linePoints.Add(lineElement.StartPoint);
            linePoints.Add(lineElement.EndPoint);
            return linePoints;
        }
        /// <summary>
        /// Returns the start point, evenly spaced samples along the arc, then the end point.
        /// </summary>
        private List<BMIT.Point3d> GetPointsFromArcElement(BMIT.ArcElement arcElement)
        {
            List<BMIT.Point3d> arcPoints = new List<BMIT.Point3d>();
            arcPoints.Add(arcElement.StartPoint);

            BMIT.BsplineCurve bsplineCurve = new BMIT.BsplineCurveClass();
            bsplineCurve.FromElement(arcElement);

            // The arc becomes a B-spline element only so that its Length and PointAtDistance can
            // be used for sampling by distance.
            BMIT.BsplineCurveElement arcElementBsplineElement = Program.microstation.CreateBsplineCurveElement1(null, bsplineCurve);
            
            // Samples fall at 0, S, 2S and so on up to (n-1)S. For an arc 25 long with spacing 10,
            // n is floor(2.5) = 2, giving samples at 0 and 10 before the end point is added.
            var nElements = Math.Floor(arcElementBsplineElement.Length / SeparationSpacing);
            for (int i = 0; i < nElements; i++)
            {
                arcPoints.Add(arcElementBsplineElement.PointAtDistance(SeparationSpacing * i));
            }

            arcPoints.Add(arcElement.EndPoint);
            return arcPoints;
        }
        /// <summary>
        /// Concatenates the points of each line and arc segment in order. A segment of any other
        /// kind adds no points.
        /// </summary>
        private List<BMIT.Point3d> GetPointsFromComplexStringElement(BMIT.ComplexStringElement complexStringElement)
        {
            List<BMIT.Point3d> complexStringPoints = new List<BMIT.Point3d>();
            BMIT.ElementEnumerator ee = complexStringElement.GetSubElements();
            ee.Reset();
            while (ee.MoveNext())
            {
                if (ee.Current.IsLineElement())
                {
                    complexStringPoints.AddRange(GetPointsFromLineElement(ee.Current.AsLineElement()));
                }
                else if (ee.Current.IsArcElement())
                {
                    complexStringPoints.AddRange(GetPointsFromArcElement(ee.Current.AsArcElement()));
                }
            }
            return complexStringPoints;
        }
        /// <summary>
        /// Handles any other curve by sampling by distance, like the arc case, but adds neither the
        /// start nor the end point. A curve 5 long with spacing 10 gives floor(0.5) = 0, so no
        /// points at all.
        /// </summary>
        private List<BMIT.Point3d> GetPointsFromGenericElement(BMIT.Element element)
        {
            List<BMIT.Point3d> genericPoints = new List<BMIT.Point3d>();

            BMIT.BsplineCurve bsplineCurve = new BMIT.BsplineCurveClass();
            bsplineCurve.FromElement(element);

            BMIT.BsplineCurveElement bsplineElement = Program.microstation.CreateBsplineCurveElement1(null, bsplineCurve);

            var nElements = Math.Floor(bsplineElement.Length / SeparationSpacing);
            for (int i = 0; i < nElements; i++)
            {
                genericPoints.Add(bsplineElement.PointAtDistance(SeparationSpacing * i));
            }
            return genericPoints;
        }
        /// <summary>
        /// Chooses the sampler from the element's own type, so the polygon outline follows arcs and
        /// curves instead of just joining their end points.
        /// </summary>
        private List<BMIT.Point3d> GetPointsFromElement(BMIT.Element element)
        {
            List<BMIT.Point3d> points = new List<BMIT.Point3d>();
            if (element.IsLineElement())
            {
                points = GetPointsFromLineElement(element.AsLineElement());
            }
            else if (element.IsArcElement())
            {
                points = GetPointsFromArcElement(element.AsArcElement());
            }
            else if (element.IsComplexStringElement())
            {
                points = GetPointsFromComplexStringElement(element.AsComplexStringElement());
            }
            else
            {
                points = GetPointsFromGenericElement(element);
            }
            return points;
        }
        #endregion

        #region Polygon Logic
        /// <summary>
        /// The first line's points are followed by the second line's points in reverse order, so
        /// the outline runs down one side and back up the other without crossing. A second line that
        /// runs the other way is turned first.
        /// </summary>
        private BMIT.Point3d[] GetSelectedElementsEnclosedPolygon()
        {
            // Both sides are sampled at SeparationSpacing, so a change to that setting also
            // changes how finely the outline follows curved boundaries.
            List<BMIT.Point3d> linePoints = GetPointsFromElement(Program.fdotpmt.separation_firstline);
            List<BMIT.Point3d> secondLinePoints = GetPointsFromElement(Program.fdotpmt.separation_secondline);

            if (!SeparationLinesHaveSameDirection)
                secondLinePoints.Reverse();
            // Saving the second element points in reverse order
            for (int i=secondLinePoints.Count-1; i >= 0; i--)
            {
                linePoints.Add(secondLinePoints[i]);
            }

            return linePoints.ToArray();
        }
        /// <summary>
        /// Filled on the first data point. Only the preview path reads it, through
        /// IsValidPointToAppendToFitPoints, so the normal-mode drawing done in Reset never needs
        /// it.
        /// </summary>
        BMIT.Point3d[] SelectedElementsPolygon;
        private bool PointInSelectedElementsPolygon(BMIT.Point3d point)
        {
            // Only a result of 1 counts as inside. Any other return value rejects the point.
            int check = Program.microstation.Point3dInPolygonXY(ref point, ref SelectedElementsPolygon, 0);
            if (check == 1)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Linework
        /// <summary>
        /// Projects the point onto each boundary and returns the middle of the segment joining the
        /// two feet. For example, feet at (0,0) and (0,10) give (0,5).
        /// </summary>
        private BMIT.Point3d ProjectPointMidwayBetweenSelectedElements(BMIT.Point3d point)
        {
            BMIT.Point3d v0, v1;
            v0 = ProjectPointToElement(point, Program.fdotpmt.separation_firstline);
            v1 = ProjectPointToElement(point, Program.fdotpmt.separation_secondline);
            BMIT.LineElement lineElement = Program.microstation.CreateLineElement2(null, ref v0, ref v1);
            return lineElement.PointAtDistance(0.5 * lineElement.Length);
        }
        /// <summary>
        /// Every click is stored without the checks used during dynamics, so the stored fit points
        /// follow the clicks in order.
        /// </summary>
        public void DataPoint(ref BMIT.Point3d Point, BMIT.View View)
        {
            fitPoints.Add(ProjectPointMidwayBetweenSelectedElements(Point));

            // Building the polygon and starting dynamics here ensures that
            // PointInSelectedElementsPolygon has a polygon before the first Dynamics call reaches
            // it.
            if (fitPoints.Count == 1)
            {
                SelectedElementsPolygon = GetSelectedElementsEnclosedPolygon();
                Program.microstation.ShowPrompt("Select chevron center points");
                Program.microstation.CommandState.StartDynamics();
            }
        }

        #region Reset
        /// <summary>
        /// Ends the placement: it clears highlights, commits the stripes, and hands control back to
        /// the default command.
        /// </summary>
        public void Reset()
        {
            ElementUtility.RemoveAllHighlightsFromDrawing();
            // In normal mode the point argument is not used, so the committed stripes come only
            // from the stored fitPoints.
            DrawStripesBetweenElements(default(BMIT.Point3d), BMIT.MsdDrawingMode.msdDrawingModeNormal);
            Program.microstation.CommandState.StartDefaultCommand();
        }
        #endregion

        #region Cleanup
        public void Cleanup()
        {
        }
        #endregion

        /// <summary>
        /// Runs on each cursor move. The cursor is snapped midway between the boundaries in the
        /// same way as a data point before the preview is drawn.
        /// </summary>
        public void Dynamics(ref BMIT.Point3d Point, BMIT.View View, BMIT.MsdDrawingMode DrawMode)
        {
            var tempPoint = ProjectPointMidwayBetweenSelectedElements(Point);
            DrawStripesBetweenElements(tempPoint, DrawMode);
        }

        public void Start()
        {
            // Turns snap lock off and AccuSnap on, so clicks can snap to elements without being
            // locked to a grid.
            Program.microstation.ActiveSettings.SnapLockEnabled = false;
            Program.microstation.CommandState.EnableAccuSnap();
            Program.microstation.ShowCommand("Draw Stripes");
            Program.microstation.ShowPrompt("Select First Point");
        }
        #endregion
        /// <summary>
        /// Start of the first boundary. The kind is read from the stored firstelementtype, not from
        /// the element, and any kind other than line or arc is read as a complex string, so that
        /// field must match the element.
        /// </summary>
        private BMIT.Point3d P0
        {
            get
            {
                return (Program.fdotpmt.firstelementtype == mainuserform.ElementType.line) ? Program.fdotpmt.separation_firstline.AsLineElement().StartPoint
                    : (Program.fdotpmt.firstelementtype == mainuserform.ElementType.arc) ? ((BMIT.ChainableElement)Program.fdotpmt.separation_firstline.AsArcElement()).StartPoint
                    : Program.fdotpmt.separation_firstline.AsComplexStringElement().StartPoint; 
            }
        }
        /// <summary>
        /// End of the first boundary, picked in the same way as P0.
        /// </summary>
        private BMIT.Point3d P1
        {
            get
            {
                return (Program.fdotpmt.firstelementtype == mainuserform.ElementType.line) ? Program.fdotpmt.separation_firstline.AsLineElement().EndPoint
                    : (Program.fdotpmt.firstelementtype == mainuserform.ElementType.arc) ? ((BMIT.ChainableElement)Program.fdotpmt.separation_firstline.AsArcElement()).EndPoint
                    : Program.fdotpmt.separation_firstline.AsComplexStringElement().EndPoint;
            }
        }
        /// <summary>
        /// Start of the second boundary, picked by secondelementtype in the same way as P0.
        /// </summary>
        private BMIT.Point3d P2
        {
            get
            {
                return (Program.fdotpmt.secondelementtype == mainuserform.ElementType.line) ? Program.fdotpmt.separation_secondline.AsLineElement().StartPoint
                    : (Program.fdotpmt.secondelementtype == mainuserform.ElementType.arc) ? ((BMIT.ChainableElement)Program.fdotpmt.separation_secondline.AsArcElement()).StartPoint
                    : Program.fdotpmt.separation_secondline.AsComplexStringElement().StartPoint;
            }
        }
        /// <summary>
        /// End of the second boundary, picked by secondelementtype in the same way as P1.
        /// </summary>
        private BMIT.Point3d P3
        {
            get
            {
                return (Program.fdotpmt.secondelementtype == mainuserform.ElementType.line) ? Program.fdotpmt.separation_secondline.AsLineElement().EndPoint
                    : (Program.fdotpmt.secondelementtype == mainuserform.ElementType.arc) ? ((BMIT.ChainableElement)Program.fdotpmt.separation_secondline.AsArcElement()).EndPoint
                    : Program.fdotpmt.separation_secondline.AsComplexStringElement().EndPoint;
            }
        }
        /// <summary>
        /// Finds the foot of the perpendicular from the point on a line, arc or complex string,
        /// using an identity view matrix. For any other element kind the point is returned
        /// unchanged.
        /// </summary>
        private BMIT.Point3d ProjectPointToElement(BMIT.Point3d point, BMIT.Element element)
        {
            BMIT.Point3d proj = point;
            if (element.IsLineElement())
            {
                BMIT.LineElement lineElement = element.AsLineElement();
                BMIT.Point3d projectionPoint = point;
                BMIT.Matrix3d identity = Program.microstation.Matrix3dIdentity();
                proj = lineElement.ProjectPointOnPerpendicular(ref projectionPoint, ref identity);
            }
            else if (element.IsArcElement())
            {
                BMIT.ArcElement arcElement = element.AsArcElement();
                BMIT.Point3d projectionPoint = point;
                BMIT.Matrix3d identity = Program.microstation.Matrix3dIdentity();
                proj = arcElement.ProjectPointOnPerpendicular(ref projectionPoint, ref identity);
            }
            else if (element.IsComplexStringElement())
            {
                BMIT.ComplexStringElement complexStringElement = element.AsComplexStringElement();
                BMIT.Point3d projectionPoint = point;
                BMIT.Matrix3d identity = Program.microstation.Matrix3dIdentity();
                proj = complexStringElement.ProjectPointOnPerpendicular(ref projectionPoint, ref identity);
            }

            return proj;
        }
        /// <summary>
        /// True when the second boundary starts nearer the first boundary's start than it ends. For
        /// P0 (0,0), P2 (0,5) and P3 (100,5), 5 is less than about 100.1, so the result is true. A
        /// tie gives false.
        /// </summary>
        private bool SeparationLinesHaveSameDirection
        {
            get
            {
                BMIT.Point3d start0 = P0;
                BMIT.Point3d start1 = P2;
                BMIT.Point3d end1 = P3;

                if (Program.microstation.Point3dDistance(ref start0, ref start1) < Program.microstation.Point3dDistance(ref start0, ref end1))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// One user setting sets both the spacing of the boundary samples and the spacing between
        /// stripes along the centre curve.
        /// </summary>
        private double SeparationSpacing
        {
            get
            {
                return Properties.Settings.Default.userDivergeSpacing;
            }
        }
        /// <summary>
        /// Casts a ray from the point toward one boundary, first on one side and then on the other,
        /// and returns the first hit that Intercept reports.
        /// </summary>
        private BMIT.Point3d GetLineIntercept(BMIT.Point3d point, BMIT.Element interceptelement, BMIT.Point3d v0, BMIT.Point3d v1, mainuserform.ElementType elementtype)
        {
            // Crossing the direction with the Z unit vector is used to get a sideways vector for
            // the ray. The 10000 scale only makes the ray long enough to reach the boundary.
            BMIT.Point3d up = Program.microstation.Point3dFromXYZ(0, 0, 1);
            BMIT.Point3d direction = Program.microstation.Point3dSubtract(ref v1, ref v0);
            // For a direction of (1,0,0) the cross product is (0,-1,0), a vector pointing right of
            // the direction. It keeps the direction's length, so the ray is 10000 times the v0 to
            // v1 distance.
            var perpendicular = Program.microstation.Point3dCrossProduct(ref direction, ref up);
            BMIT.Point3d basePoint = point;
            var intermediateLineStart = Program.microstation.Point3dAddScaled(ref basePoint, ref perpendicular, +10000);
            basePoint = point;
            var intermediateLineEnd = Program.microstation.Point3dAddScaled(ref basePoint, ref perpendicular, -10000);
            basePoint = point;
            var intermediateLine = Program.microstation.CreateLineElement2(null, ref basePoint, ref intermediateLineStart);
            BMIT.Point3d zAxis = Program.microstation.Point3dFromXYZ(0, 0, 1);
            // Turning the sideways ray 45 degrees about Z at the point makes the stripe meet the
            // boundary at a slant. The angle's sign depends on which side the ray was cast.
            BMIT.Matrix3d rotation = Program.microstation.Matrix3dFromVectorAndRotationAngle(ref zAxis, Math.PI / 4);
            basePoint = point;
            BMIT.Transform3d transform = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref rotation, ref basePoint);
            intermediateLine.Transform(ref transform);
            // The element type is passed along so that Intercept can handle the boundary by its
            // kind.
            var identified = new Intercept(interceptelement, intermediateLine, point, elementtype);
            if (identified.Found)
            {
                return identified.Point;
            }

            basePoint = point;
            // Tries the opposite side with the opposite 45-degree turn when the first ray finds
            // nothing.
            intermediateLine = Program.microstation.CreateLineElement2(null, ref basePoint, ref intermediateLineEnd);
            zAxis = Program.microstation.Point3dFromXYZ(0, 0, 1);
            rotation = Program.microstation.Matrix3dFromVectorAndRotationAngle(ref zAxis, -Math.PI / 4);
            basePoint = point;
            transform = Program.microstation.Transform3dFromMatrix3dAndFixedPoint3d(ref rotation, ref basePoint);
            intermediateLine.Transform(ref transform);
            identified = new Intercept(interceptelement, intermediateLine, point, elementtype);
            if (identified.Found)
            {
                return identified.Point;
            }
            // With no hit, the point itself is returned. The stripe then has zero length and the
            // 0.0001 length checks in DrawStripesBetweenElements skip it.
            return point;
        }
        #region Styling
        /// <summary>
        /// Level name taken from the active stripe pay item, or "Default" when none is set.
        /// </summary>
        private string StripeLevel
        {
            get
            {
                if (Program.iStripe != null)
                    return Program.iStripe.PavementPayItem.attributes.Layer;
                else
                    return "Default";
            }
        }
        #endregion
        /// <summary>
        /// Centre-curve points from the clicks, in click order. DataPoint appends to it, the
        /// validity check reads it, and the curve fitting uses it.
        /// </summary>
        private List<BMIT.Point3d> fitPoints = new List<BMIT.Point3d>();
        /// <summary>
        /// Accepts a preview point only if it lies inside the outline, is not already stored, and
        /// moves onward.
        /// </summary>
        private bool IsValidPointToAppendToFitPoints(BMIT.Point3d point)
        {

            // Check Point is in SelectedElements Polygon
            if (PointInSelectedElementsPolygon(point) == false)
            {
                return false;
            }

            // Check fitPoints do not contain
            if (fitPoints.Contains(point))
            {
                return false;
            }

            // Check new chevron point is toward the direction of travel
            // Last point stored in FitPoints is compared to first point, if the new
            // point is further from the first point than the last point was, then it
            // is going in the right direction
            if(fitPoints.Count > 1)
            {
                var firstFitPoint = fitPoints[0];
                var lastFitPoint = fitPoints[fitPoints.Count - 1];
                // For example, with first (0,0), last (10,0) and a new point (8,3), the distance
                // 8.54 is not more than 10, so the point is rejected. With only one stored point
                // this check is skipped.
                if (Math.Abs(Program.microstation.Point3dDistance(ref firstFitPoint, ref point)) <= Math.Abs(Program.microstation.Point3dDistance(ref firstFitPoint, ref lastFitPoint)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Fits a curve through the fit points and, at each spacing step along it, draws one stripe
        /// to each boundary. In normal mode the stripes are also written to the model.
        /// </summary>
        private void DrawStripesBetweenElements(BMIT.Point3d point, BMIT.MsdDrawingMode DrawMode)
        {
            // Do not draw stripes when spacing is zero
            if (Math.Abs(SeparationSpacing) < 0.0001)
            {
                return;
            }

            // By default only the stored points are used. A preview adds the cursor point only
            // when it is valid.
            BMIT.Point3d[] testPoints = fitPoints.ToArray();
            BMIT.BsplineCurve bsplineCurve = new BMIT.BsplineCurveClass();
            BMIT.InterpolationCurve interpolationCurve = new BMIT.InterpolationCurveClass();
            if (DrawMode == BMIT.MsdDrawingMode.msdDrawingModeNormal)
            {
                // Starts a new graphic group before committing, so all stripes from this placement
                // share one group number.
                Program.microstation.UpdateGraphicGroupNumber();
            }
            else if(IsValidPointToAppendToFitPoints(point))
            {
                testPoints = new List<BMIT.Point3d>(fitPoints) { point }.ToArray();
            }

            try {
                // An exception from setting the fit points ends the call with nothing drawn.
                interpolationCurve.SetFitPoints(ref testPoints);
            } catch
            {
                return;
            }

            bsplineCurve.FromInterpolationCurve(interpolationCurve);
            BMIT.BsplineCurveElement bsplineElement = Program.microstation.CreateBsplineCurveElement1(null, bsplineCurve);
            // Stripes sit at S, 2S and so on up to nS. For a curve 35 long with S of 10, n is 3,
            // giving stripes at 10, 20 and 30.
            var nElements = Math.Floor(bsplineElement.Length / SeparationSpacing);
            for (int i = 0; i < nElements; i++)
            {
                // Get Direction From Direction of Travel
                BMIT.Point3d myStart = bsplineElement.StartPoint;
                BMIT.Point3d myEnd = bsplineElement.EndPoint;
                // When the user's diverge type contains "Diverge", the travel direction is
                // reversed, which changes which way the slanted rays lean.
                if (Properties.Settings.Default.userDivergeType.Contains("Diverge"))
                {
                    myStart = bsplineElement.EndPoint;
                    myEnd = bsplineElement.StartPoint;
                }
                BMIT.Point3d v0 = bsplineElement.PointAtDistance(SeparationSpacing * (i + 1));
                // The first boundary's stored type is passed with it, and the second boundary's
                // stored type on the later call.
                BMIT.Point3d v1 = GetLineIntercept(v0, Program.fdotpmt.separation_firstline, myStart, myEnd, Program.fdotpmt.firstelementtype);


                BMIT.LineElement myLine = Program.microstation.CreateLineElement2(null, ref v0, ref v1);
                // Zero-length stripes, where no intercept was found, are neither drawn nor saved.
                if (myLine.Length > 0.0001)
                {
                    myLine.Level = Levels.LevelFromName(StripeLevel);
                    // In the preview mode this only draws on screen. In normal mode the same line
                    // is also added to the model below.
                    myLine.Redraw(DrawMode);
                }

                BMIT.Point3d v3 = GetLineIntercept(v0, Program.fdotpmt.separation_secondline, myStart, myEnd, Program.fdotpmt.secondelementtype);
                BMIT.LineElement myLine2 = Program.microstation.CreateLineElement2(null, ref v0, ref v3);
                if (myLine2.Length > 0.0001)
                {
                    myLine2.Level = Levels.LevelFromName(StripeLevel);
                    myLine2.Redraw(DrawMode);
                }

                // Draw
                if (DrawMode == BMIT.MsdDrawingMode.msdDrawingModeNormal) {
                    // One pay item type object tags both stripes at this sample.
                    PayItemItemTypes iStripeTypes = new PayItemItemTypes("inside");
                    if(myLine.Length > 0.0001)
                    {
                        Program.microstation.ActiveModelReference.AddElement(myLine);
                        // The graphic group is set after AddElement, and Rewrite then saves that
                        // change to the element in the model.
                        myLine.GraphicGroup = Program.microstation.CurrentGraphicGroup;
                        myLine.Rewrite();
                        iStripeTypes.Attach(myLine);
                    }
                    if(myLine2.Length > 0.0001)
                    {
                        Program.microstation.ActiveModelReference.AddElement(myLine2);
                        myLine2.GraphicGroup = Program.microstation.CurrentGraphicGroup;
                        myLine2.Rewrite();
                        iStripeTypes.Attach(myLine2);
                    }
                } 
            }
        }
    }
}
