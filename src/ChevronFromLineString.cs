/*
 * Builds an offset copy of a picked line string. The string is split into one line per vertex
 * pair, and each line is shifted sideways by the distance from the picked point to the first
 * element chosen in DivergeCommand. The shifted lines are then rejoined at mitred corners into one
 * line string held in mergeline. Which side the shift goes to comes from a cross product between
 * the picked point and the segment nearest it. Construct with the string and point, call Draw,
 * then read mergeline; nothing is added to the model here.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Bentley.Interop.MicroStationDGN;
using Bentley.DgnPlatformNET;
using System.Collections.Generic;
using System.Linq;
using PavementMarkingTool;

namespace PavementMarkingTool
{
    public class ChevronFromLineString
    {
        LineElement linestring { get; set; }
        /// <summary>
        /// Picked point; it sets both the offset distance and the side of the string the offset
        /// lands on.
        /// </summary>
        Point3d point { get; set; }
        /// <summary>
        /// Result of Draw; keeps its previous value when Draw returns early.
        /// </summary>
        public LineElement mergeline { get; set; }


        /// <summary>
        /// Perpendicular distance from the picked point to the first element selected by
        /// DivergeCommand, recomputed on every read; a point 3 units off that line gives an offset
        /// of 3.
        /// </summary>
        double insidescale
        {
            get
            {
                LineElement line = Program.fdotpmt.separation_firstline.AsLineElement(); //store this while working on it.
                Point3d perpendicular = line.ProjectPointOnPerpendicular(point, Program.microstation.Matrix3dIdentity());
                return Program.microstation.Point3dDistance(perpendicular, point);
            }
        }
        /// <summary>
        /// Turns n vertices into n - 1 two-point lines, so 4 vertices yield 3 lines and a single
        /// vertex yields none.
        /// </summary>
        private List<LineElement> LinesFromLineString(LineElement linestring)
        {
            List<LineElement> lines = new List<LineElement>();
            Point3d[] vertices = linestring.GetVertices();
            for (int i = 1; i < linestring.VerticesCount; i++)
            {
                lines.Add(Program.microstation.CreateLineElement2(null, vertices[i - 1], vertices[i]));
            }
            return lines;
        }

        /// <summary>
        /// Horizontal normal of the line, from the cross product of a unit Z step with the line's
        /// direction. A line from (0,0,0) to (10,0,0) gives (0,1,0), the left side looking along
        /// the line.
        /// </summary>
        Point3d UnitVector(LineElement line)
        {
            Point3d point = line.StartPoint;
            point.Z += 1;
            point = Program.microstation.Point3dCrossProduct3Points(line.StartPoint, point, line.EndPoint);
            return Program.microstation.Point3dNormalize(point);
        }

        /// <summary>
        /// The segment whose start point is nearest the picked point wins; on a tie the earlier
        /// segment is kept.
        /// </summary>
        LineElement FindClosestLine2Point()
        {
            int index = 0;
            List<LineElement> lines = LinesFromLineString(linestring);
            List<double> distances = new List<double>();
            foreach (LineElement line in lines)
            {
                distances.Add(Program.microstation.Point3dDistance(line.StartPoint, point));
            }
            if (distances.Count < 1) { return lines[0]; }
            double mindist = distances[0];
            for (int i = 1; i < distances.Count; i++)
            {
                if (mindist > distances[i])
                {
                    mindist = distances[i];
                    index = i;
                }
            }
            return lines[index];
        }

        /// <summary>
        /// Cross product taken at the perpendicular foot on the nearest segment, of the
        /// foot-to-point and foot-to-end vectors; only its Z sign is used, and that sign depends on
        /// which side of the segment the point lies.
        /// </summary>
        Point3d UnitVectorFromLine2Point()
        {
            LineElement line = FindClosestLine2Point();
            Point3d point = line.ProjectPointOnPerpendicular(this.point, Program.microstation.Matrix3dIdentity());
            point = Program.microstation.Point3dCrossProduct3Points(point, this.point, line.EndPoint);
            return Program.microstation.Point3dNormalize(point);
        }
        /// <summary>
        /// Pay item layer when a stripe is set, otherwise the level named Default.
        /// </summary>
        private string insidelevel
        {
            get
            {
                if(Program.iStripe != null)
                {
                    return Program.iStripe.PavementPayItem.attributes.Layer;
                }
                else { return "Default"; }
                
            }
        }
        /// <summary>
        /// insidescale is re-evaluated for each segment; any exception is logged rather than
        /// reaching the caller.
        /// </summary>
        public void Draw()
        {
            try
            {
                List<LineElement> lines = LinesFromLineString(linestring);
                if (lines.Count < 1) { return; }
                Program.Log("line count = " + lines.Count);
                List<LineElement> linesatoffset = new List<LineElement>();
                foreach (LineElement line in lines)
                {
                    LineElement lineatoffset = CreateLineAtOffset(line, insidescale);
                    linesatoffset.Add(lineatoffset);
                }
                RebuildLinesWithMiter(linesatoffset, insidelevel);
            }
            catch (Exception ex)
            {
                Program.LogEx(ex);
            }
        }

        /// <summary>
        /// Keeps the first start point and the last end point, and replaces each inner corner by
        /// the intersection of the two neighbouring lines extended, which closes gaps or overlaps
        /// left by offsetting. A corner is dropped when its neighbours do not intersect, as with
        /// parallel lines.
        /// </summary>
        void RebuildLinesWithMiter(List<LineElement> lines, string level)
        {
            if (lines.Count == 0) return;

            List<Point3d> points = new List<Point3d> { lines[0].StartPoint };

            for (int i = 1; i < lines.Count; i++)
            {
                LineElement previousLineProjection = ProjectLineAtStartPoint(lines[i - 1]);
                LineElement currentLineProjection = ProjectLineAtEndPoint(lines[i]);
                Point3d[] intersections = previousLineProjection.GetIntersectionPoints(currentLineProjection, Program.microstation.Matrix3dIdentity());
                if(intersections.Length > 0)
                {
                    points.Add(intersections[0]);
                }
                
                

            }

            points.Add(lines[lines.Count - 1].EndPoint);

            // With fewer than two points no merge line can be built and the previous value stays.
            if (points.Count < 2)
            {
                return;
            }
            mergeline = Program.microstation.CreateLineElement1(null, points.ToArray());
            mergeline.Level = Levels.LevelFromName(level);
        }

        LineElement ProjectLineAtEndPoint(LineElement line)
        {
            Point3d lineend = line.StartPoint;
            Point3d linebegin = line.EndPoint;
            Point3d uv = Program.microstation.Point3dSubtract(lineend, linebegin);

            Point3d unitVector = Program.microstation.Point3dNormalize(uv);
            LineElement projection = Program.microstation.CreateLineElement2(null, Program.microstation.Point3dAddScaled(linebegin, unitVector, -10000.0), Program.microstation.Point3dAddScaled(linebegin, unitVector, 10000.0));
            return projection;
        }
        /// <summary>
        /// Same extension, but centred on the start point: (0,0)-(10,0) becomes
        /// (-10000,0)-(10000,0).
        /// </summary>
        LineElement ProjectLineAtStartPoint(LineElement line)
        {
            Point3d lineend = line.StartPoint;
            Point3d linebegin = line.EndPoint;
            Point3d uv = Program.microstation.Point3dSubtract(linebegin, lineend);

            Point3d unitVector = Program.microstation.Point3dNormalize(uv);
            LineElement projection = Program.microstation.CreateLineElement2(null, Program.microstation.Point3dAddScaled(lineend, unitVector, -10000.0), Program.microstation.Point3dAddScaled(lineend, unitVector, 10000.0));
            return projection;
        }

        /// <summary>
        /// Checked case by case, this returns 1 when the side vector's Z is negative and -1
        /// otherwise, including a Z of zero; the sign of uv.Y does not change the outcome.
        /// </summary>
        private double GetDirectionFactor(Point3d uv)
        {
            Point3d uvOriginOfTool = UnitVectorFromLine2Point();
            if (uv.Y >= 0 && uvOriginOfTool.Z > 0)
            {
                return -1;
            }
            else if (uv.Y >= 0 && uvOriginOfTool.Z < 0)
            {
                return 1;
            }
            else if (uv.Y <= 0 && uvOriginOfTool.Z < 0)
            {
                return 1;
            }
            else { return -1; }
        }
        /// <summary>
        /// Moves both ends along the normal by direction times scale; with normal (0,1,0),
        /// direction 1 and scale 3, (0,0)-(10,0) becomes (0,3)-(10,3).
        /// </summary>
        LineElement CreateLineAtOffset(LineElement line, double scale)
        {
            Point3d uv = this.UnitVector(line);
            double direction_scale = this.GetDirectionFactor(uv);
            Point3d newstartpoint = Program.microstation.Point3dAddScaled(line.StartPoint, uv, direction_scale * scale);
            Point3d newendpoint = Program.microstation.Point3dAddScaled(line.EndPoint, uv, direction_scale * scale);
            return Program.microstation.CreateLineElement2(null, newstartpoint, newendpoint);

        }


        /// <summary>
        /// Redraws the element, adds it to the active model and rewrites it, then returns the same
        /// element.
        /// </summary>
        LineElement AddLineToDrawing(LineElement line)
        {
            line.Redraw(MsdDrawingMode.Normal);
            Program.microstation.ActiveModelReference.AddElement(line);
            line.Rewrite();
            return line;
        }




        public ChevronFromLineString(LineElement linestring, Point3d point)
        {
            this.linestring = linestring;
            this.point = point;
        }
    }
}
