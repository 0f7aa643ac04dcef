/*
 * Lets the user draw stripes along part of a complex string picked earlier. Start splits the
 * string into line and arc elements and stores the first data point. After that, each cursor move
 * redraws the stripes between the first point and the cursor, and the second data point draws them
 * in normal mode and returns to the default command. AdjustFirstAndLastPoints keeps the run of
 * elements from the one nearest the first point to the one nearest the second, and rebuilds the
 * end elements so they start and stop at the points' perpendicular feet. Reset clears the stripe
 * utility's element data and also ends the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.MicroStation.InteropServices;
using Bentley.DgnPlatformNET;

namespace PavementMarkingTool
{
    public class StripeComplexStringPlacement : Bentley.Interop.MicroStationDGN.IPrimitiveCommandEvents
    {
        /// <summary>
        /// Filled once in Start from the selected complex string and not reassigned afterwards. Its
        /// order is the order that ElementsNearPoints slices by index.
        /// </summary>
        private List<Bentley.Interop.MicroStationDGN.Element> ElementCollection;
        /// <summary>
        /// Initialized once when the command object is constructed, so every Draw call of this
        /// instance passes the same graphic group number.
        /// </summary>
        private int GraphicGroup { get; } = Program.microstation.UpdateGraphicGroupNumber();

        /// <summary>
        /// Set false in Start and true on the first data point; until then Draw returns at once, so
        /// dynamics show no stripes before the first click.
        /// </summary>
        private bool FirstPointEntered { get; set; }
        private Bentley.Interop.MicroStationDGN.Point3d FirstPoint { get; set; }
        /// <summary>
        /// Read anew on each access from separation_firstline, which must be a complex string when
        /// Start and GetOffsetPoint use it.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.ComplexStringElement SelectedElement => Program.fdotpmt.separation_firstline.AsComplexStringElement();

        public void Keyin(string Keyin)
        {

        }

        /// <summary>
        /// The first click only records the point and changes the prompt. The second click draws
        /// the final stripes in normal mode with that click as the end point and then leaves the
        /// command, so one command instance places one set of stripes.
        /// </summary>
        public void DataPoint(ref Bentley.Interop.MicroStationDGN.Point3d dataPoint, Bentley.Interop.MicroStationDGN.View View)
        {
            if (!FirstPointEntered)
            {
                FirstPointEntered = true;
                FirstPoint = dataPoint;
                Program.microstation.ShowPrompt("Select Second Point");
                return;
            }

            Draw(ref dataPoint, View, Bentley.Interop.MicroStationDGN.MsdDrawingMode.MsdDrawingModeNormal);
            Program.microstation.CommandState.StartDefaultCommand();
        }

        /// <summary>
        /// Clears the shared stripe data and ends the command without placing anything.
        /// </summary>
        public void Reset()
        {
            StripeUtility.ClearElementData();
            Program.microstation.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {

        }

        /// <summary>
        /// Called for each cursor move; it passes the host's drawing mode straight to Draw, which
        /// ignores moves made before the first click.
        /// </summary>
        public void Dynamics(ref Bentley.Interop.MicroStationDGN.Point3d point, Bentley.Interop.MicroStationDGN.View view, Bentley.Interop.MicroStationDGN.MsdDrawingMode DrawMode)
        {
            Draw(ref point, view, DrawMode);
        }

        /// <summary>
        /// Resets the first-point flag and splits the selected complex string before dynamics
        /// start, so Dynamics never runs with an unset ElementCollection. Snap lock is turned off
        /// for the command.
        /// </summary>
        public void Start()
        {
            FirstPointEntered = false;
            ElementCollection = ElementUtility.GetElementsFromComplexString(SelectedElement, true);
            Program.microstation.ActiveSettings.SnapLockEnabled = false;

            Program.microstation.ShowCommand("Draw Stripes");
            Program.microstation.ShowPrompt("Select First Point");
            Program.microstation.CommandState.StartDynamics();
        }

        /// <summary>
        /// Rebuilds the trimmed element list on every call from the untouched ElementCollection, so
        /// each dynamics frame starts from the same elements. The current point is also passed on
        /// to the stripe utility.
        /// </summary>
        private void Draw(ref Bentley.Interop.MicroStationDGN.Point3d point, Bentley.Interop.MicroStationDGN.View view, Bentley.Interop.MicroStationDGN.MsdDrawingMode drawMode)
        {
            if (!FirstPointEntered)
            {
                return;
            }

            StripeUtility.DrawElementListStripes(AdjustFirstAndLastPoints(ElementCollection, FirstPoint, point), point, drawMode, GraphicGroup);
        }

        /// <summary>
        /// Finds the foot of the perpendicular from point on the selected complex string. It
        /// returns the point scale units from that foot along the unit vector that
        /// ElementUtility.UnitVector builds from the point and the foot.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Point3d GetOffsetPoint(Bentley.Interop.MicroStationDGN.Point3d point, double scale)
        {
            var origin = SelectedElement.ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity());
            var unitVector = ElementUtility.UnitVector(point, origin);

            return Program.microstation.Point3dAddScaled(ref origin, ref unitVector, scale);
        }

        /// <summary>
        /// Returns elements only for the run between the two points, and drops any that are neither
        /// arcs nor lines; an empty input or an empty run gives an empty list. With one element
        /// both ends are projected. With several, only the first one's start and the last one's end
        /// move, and the middle ones are added as they are.
        /// </summary>
        public List<Bentley.Interop.MicroStationDGN.Element> AdjustFirstAndLastPoints(List<Bentley.Interop.MicroStationDGN.Element> elementCollection, Bentley.Interop.MicroStationDGN.Point3d firstPoint, Bentley.Interop.MicroStationDGN.Point3d secondPoint)
        {
            var newCollection = new List<Bentley.Interop.MicroStationDGN.Element>();

            if (elementCollection.Count < 1)
            {
                return newCollection;
            }
           
            // Slices by index between the elements nearest each point, so a second point whose
            // nearest element comes earlier in the list than the first point's gives an empty run.
            var collection = ElementsNearPoints(elementCollection, firstPoint, secondPoint);

            if (collection.Count == 0)
            {
                return newCollection;
            }

            if (collection.Count == 1)
            {
                var element = collection[0];

                if (element.IsArcElement())
                {
                    var arc = element.AsArcElement();
                    arc = ProjectEndPoints(arc, firstPoint, secondPoint);

                    newCollection.Add(arc);
                }
                else if (element.IsLineElement())
                {
                    var line = element.AsLineElement();
                    line = ProjectEndPoints(line, firstPoint, secondPoint);

                    newCollection.Add(line);
                }
              
            }
            else
            {
                // index counts every element of the run, including skipped ones, so 0 and Count -
                // 1 always mean the run's first and last positions. For line, arc, line: the first
                // line's start moves to firstPoint, the arc is kept unchanged, and the last line's
                // end moves to secondPoint.
                var index = 0;

                foreach (var element in collection)
                {
                    if (element.IsArcElement())
                    {
                        var arc = element.AsArcElement();

                        if (index == 0)
                        {
                            arc = ProjectStartPoint(arc, firstPoint);

                            newCollection.Add(arc);
                        }
                        else if (index == collection.Count - 1)
                        {
                            arc = ProjectEndPoint(arc, secondPoint);

                            newCollection.Add(arc);
                        }
                        else
                        {
                            newCollection.Add(arc);
                        }

                    }
                    else if (element.IsLineElement())
                    {
                        var line = element.AsLineElement();

                        if (index == 0)
                        {
                            line = ProjectStartPoint(line, firstPoint);

                            newCollection.Add(line);
                        }
                        else if (index == collection.Count - 1)
                        {
                            line = ProjectEndPoint(line, secondPoint);

                            newCollection.Add(line);
                        }
                        else
                        {
                            newCollection.Add(line);
                        }
                    }

                    index++;
                }
            }

            return newCollection;
        }

        /// <summary>
        /// Keeps the elements whose index lies between the two nearest-element indices, inclusive.
        /// For nearest indices 1 and 3 in a list of 5 it returns elements 1, 2 and 3; for 3 and 1
        /// it returns none.
        /// </summary>
        private List<Bentley.Interop.MicroStationDGN.Element> ElementsNearPoints(List<Bentley.Interop.MicroStationDGN.Element> elementCollection, Bentley.Interop.MicroStationDGN.Point3d firstPoint, Bentley.Interop.MicroStationDGN.Point3d secondPoint)
        {
            var newList = new List<Bentley.Interop.MicroStationDGN.Element>();
            var firstElementIndex = FindClosestElementIndexToPoint(elementCollection, firstPoint);
            var secondElementIndex = FindClosestElementIndexToPoint(elementCollection, secondPoint);

            for (var i = 0; i < elementCollection.Count; i++)
            {
                if (i >= firstElementIndex && i <= secondElementIndex)
                {
                    newList.Add(elementCollection[i]);
                }
            }

            return newList;
        }

        /// <summary>
        /// Each element's distance is the distance from the point to its perpendicular foot on that
        /// element, and anything that is not a line is read as an arc. The strict comparison keeps
        /// the earlier index on a tie, and an empty list gives 0.
        /// </summary>
        private int FindClosestElementIndexToPoint(List<Bentley.Interop.MicroStationDGN.Element> elements, Bentley.Interop.MicroStationDGN.Point3d point)
        {
            var returnValue = 0;
            var distanceList = new List<double>();

            foreach (var element in elements)
            {
                if (element.IsLineElement())
                {
                    distanceList.Add(Program.microstation.Point3dDistance(element.AsLineElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity()), point));
                }
                else
                {
                    distanceList.Add(Program.microstation.Point3dDistance(element.AsArcElement().ProjectPointOnPerpendicular(ref point, Program.microstation.Matrix3dIdentity()), point));
                }
            }

            if (distanceList.Count < 1)
            {
                return 0;
            }

            var distance = distanceList[0];

            for (var i = 1; i < distanceList.Count; i++)
            {
                if (distance > distanceList[i])
                {
                    distance = distanceList[i];
                    returnValue = i;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A point of the original arc between two of its points, so that an arc rebuilt through
        /// the three keeps to the original: the original arc's midpoint when it lies between them,
        /// else the arc point across the middle of their chord (the span then lies within one half
        /// of the arc). A point's distance to the start, less its distance to the end, grows along
        /// the arc and is zero at its midpoint.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.Point3d PointBetween(Bentley.Interop.MicroStationDGN.ArcElement arc, Bentley.Interop.MicroStationDGN.Point3d fromPoint, Bentley.Interop.MicroStationDGN.Point3d toPoint)
        {
            var arcStartPoint = ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).StartPoint;
            var arcEndPoint = ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).EndPoint;
            var fromAlong = Program.microstation.Point3dDistance(ref fromPoint, ref arcStartPoint) - Program.microstation.Point3dDistance(ref fromPoint, ref arcEndPoint);
            var toAlong = Program.microstation.Point3dDistance(ref toPoint, ref arcStartPoint) - Program.microstation.Point3dDistance(ref toPoint, ref arcEndPoint);
            // Worked case: a point at the arc start has a value of minus the start-to-end
            // distance, and one at the arc end has plus that distance. Their product is negative,
            // so the arc's midpoint is returned.
            if (fromAlong * toAlong < 0)
            {
                return arc.PointAtDistance(.5 * arc.Length);
            }

            var chord = Program.microstation.Point3dSubtract(ref toPoint, ref fromPoint);
            var chordMiddle = Program.microstation.Point3dAddScaled(ref fromPoint, ref chord, .5);
            return arc.ProjectPointOnPerpendicular(ref chordMiddle, Program.microstation.Matrix3dIdentity());
        }

        /// <summary>
        /// Rebuilds the arc through three points: the projected start, a point of the original arc
        /// between it and the end, and the original end, so the new arc keeps to the original.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.ArcElement ProjectStartPoint(Bentley.Interop.MicroStationDGN.ArcElement arc, Bentley.Interop.MicroStationDGN.Point3d startPoint)
        {
            var startpoint = arc.ProjectPointOnPerpendicular(ref startPoint, Program.microstation.Matrix3dIdentity());
            var intersect = PointBetween(arc, startpoint, ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).EndPoint);
            var arcEndPoint = ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).EndPoint;

            Bentley.Interop.MicroStationDGN.ArcElement newArc = Program.microstation.CreateArcElement3(null, ref startpoint, ref intersect, ref arcEndPoint);
            // The arc is created without a template, so the original's level is copied across; no
            // other property of the original is set here.
            newArc.Level = arc.Level;

            return newArc;
        }

        /// <summary>
        /// The original start stays, and the end moves to the perpendicular foot of endPoint. The
        /// through point is taken between the original start and that foot, so the rebuilt arc
        /// follows the original.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.ArcElement ProjectEndPoint(Bentley.Interop.MicroStationDGN.ArcElement arc, Bentley.Interop.MicroStationDGN.Point3d endPoint)
        {
            var endpoint = arc.ProjectPointOnPerpendicular(ref endPoint, Program.microstation.Matrix3dIdentity());
            var intersect = PointBetween(arc, ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).StartPoint, endpoint);
            var arcStartPoint = ((Bentley.Interop.MicroStationDGN.ChainableElement)arc).StartPoint;

            Bentley.Interop.MicroStationDGN.ArcElement newArc = Program.microstation.CreateArcElement3(null, ref arcStartPoint, ref intersect, ref endpoint);
            newArc.Level = arc.Level;

            return newArc;
        }

        /// <summary>
        /// Both ends are projected, and a point of the original arc between them is the through point.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.ArcElement ProjectEndPoints(Bentley.Interop.MicroStationDGN.ArcElement arc, Bentley.Interop.MicroStationDGN.Point3d startPoint, Bentley.Interop.MicroStationDGN.Point3d endPoint)
        {
            var startpoint = arc.ProjectPointOnPerpendicular(ref startPoint, Program.microstation.Matrix3dIdentity());
            var endpoint = arc.ProjectPointOnPerpendicular(ref endPoint, Program.microstation.Matrix3dIdentity());
            var intersect = PointBetween(arc, startpoint, endpoint);

            Bentley.Interop.MicroStationDGN.ArcElement newArc = Program.microstation.CreateArcElement3(null, ref startpoint, ref intersect, ref endpoint);
            newArc.Level = arc.Level;

            return newArc;
        }

        /// <summary>
        /// Keeps the line's end point and replaces its start with the perpendicular foot of
        /// startPoint, giving a new two-point line on the original level.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.LineElement ProjectStartPoint(Bentley.Interop.MicroStationDGN.LineElement line, Bentley.Interop.MicroStationDGN.Point3d startPoint)
        {
            var startpoint = line.ProjectPointOnPerpendicular(ref startPoint, Program.microstation.Matrix3dIdentity());
            var lineEndPoint = line.EndPoint;
           
            Bentley.Interop.MicroStationDGN.LineElement newLine = Program.microstation.CreateLineElement2(null, ref startpoint, ref lineEndPoint);
            newLine.Level = line.Level;

            return newLine;
        }

        /// <summary>
        /// Keeps the line's start point and replaces its end with the perpendicular foot of
        /// endPoint.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.LineElement ProjectEndPoint(Bentley.Interop.MicroStationDGN.LineElement line, Bentley.Interop.MicroStationDGN.Point3d endPoint)
        {
            var endpoint = line.ProjectPointOnPerpendicular(ref endPoint, Program.microstation.Matrix3dIdentity());
            var lineStartPoint = line.StartPoint;

            Bentley.Interop.MicroStationDGN.LineElement newLine = Program.microstation.CreateLineElement2(null, ref lineStartPoint, ref endpoint);
            newLine.Level = line.Level;

            return newLine;
        }

        /// <summary>
        /// Both ends become perpendicular feet; AdjustFirstAndLastPoints uses this when the run
        /// holds a single line.
        /// </summary>
        private Bentley.Interop.MicroStationDGN.LineElement ProjectEndPoints(Bentley.Interop.MicroStationDGN.LineElement line, Bentley.Interop.MicroStationDGN.Point3d startPoint, Bentley.Interop.MicroStationDGN.Point3d endPoint)
        {
            var startpoint = line.ProjectPointOnPerpendicular(ref startPoint, Program.microstation.Matrix3dIdentity());
            var endpoint = line.ProjectPointOnPerpendicular(ref endPoint, Program.microstation.Matrix3dIdentity());

            Bentley.Interop.MicroStationDGN.LineElement newLine = Program.microstation.CreateLineElement2(null, ref startpoint, ref endpoint);
            newLine.Level = line.Level;

            return newLine;
        }
    }
}
