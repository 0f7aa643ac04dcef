// Stand-in for the host: plane and solid geometry behind the interop elements (segments and arcs
// in plan), computed from the input.
using System;
using System.Collections.Generic;
using Bentley.Interop.MicroStationDGN;

namespace Bentley.StandIn
{
    internal static class V
    {
        public static Point3d P(double x, double y, double z) => new Point3d { X = x, Y = y, Z = z };
        public static Point3d Add(Point3d a, Point3d b) => P(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d Sub(Point3d a, Point3d b) => P(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d Scale(Point3d a, double s) => P(a.X * s, a.Y * s, a.Z * s);
        public static double Dot(Point3d a, Point3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Point3d Cross(Point3d a, Point3d b) => P(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double Length(Point3d a) => Math.Sqrt(Dot(a, a));
        public static double Distance(Point3d a, Point3d b) => Length(Sub(a, b));
        public static double DistanceXY(Point3d a, Point3d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        public static Point3d Normalize(Point3d a) { var l = Length(a); return l == 0 ? a : Scale(a, 1 / l); }
        public static Point3d Lerp(Point3d a, Point3d b, double t) => Add(a, Scale(Sub(b, a), t));

        public static Point3d Multiply(Matrix3d m, Point3d p) => P(Dot(m.RowX, p), Dot(m.RowY, p), Dot(m.RowZ, p));
        public static Point3d Apply(Transform3d t, Point3d p) => Add(Multiply(t.Matrix, p), t.Translation);

        /// <summary>Right-hand rotation about the axis by the angle (Rodrigues).</summary>
        public static Matrix3d Rotation(Point3d axis, double angle)
        {
            var u = Normalize(axis);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            return new Matrix3d
            {
                RowX = P(t * u.X * u.X + c, t * u.X * u.Y - s * u.Z, t * u.X * u.Z + s * u.Y),
                RowY = P(t * u.X * u.Y + s * u.Z, t * u.Y * u.Y + c, t * u.Y * u.Z - s * u.X),
                RowZ = P(t * u.X * u.Z - s * u.Y, t * u.Y * u.Z + s * u.X, t * u.Z * u.Z + c)
            };
        }

        /// <summary>Angle from a to b turning counter-clockwise, in [0, 2π).</summary>
        public static double CcwAngle(double from, double to)
        {
            var d = (to - from) % (2 * Math.PI);
            return d < 0 ? d + 2 * Math.PI : d;
        }
    }

    /// <summary>A straight segment A-B, or an arc in plan about Center from angle Start by Sweep
    /// (positive counter-clockwise) at the height of Center.</summary>
    internal sealed class Piece
    {
        /// <summary>
        /// Arcs here are always circular and lie flat at the centre's height, while the host's arc
        /// elements may be elliptical and lie in any plane.
        /// </summary>
        public bool IsArc;
        public Point3d A, B, Center;
        public double Radius, Start, Sweep;

        public static Piece Segment(Point3d a, Point3d b) => new Piece { A = a, B = b };

        public static Piece Arc(Point3d center, double radius, double start, double sweep) =>
            new Piece { IsArc = true, Center = center, Radius = radius, Start = start, Sweep = sweep };

        /// <summary>The arc from start about center to end, the shorter way round.</summary>
        public static Piece ArcStartCenterEnd(Point3d start, Point3d center, Point3d end)
        {
            double a0 = Math.Atan2(start.Y - center.Y, start.X - center.X);
            double a1 = Math.Atan2(end.Y - center.Y, end.X - center.X);
            var sweep = V.CcwAngle(a0, a1);
            if (sweep > Math.PI) sweep -= 2 * Math.PI;
            return Arc(V.P(center.X, center.Y, start.Z), V.DistanceXY(start, center), a0, sweep);
        }

        /// <summary>The arc from start through the middle point to end.</summary>
        public static Piece ArcThroughPoints(Point3d s, Point3d m, Point3d e)
        {
            double d = 2 * (s.X * (m.Y - e.Y) + m.X * (e.Y - s.Y) + e.X * (s.Y - m.Y));
            if (Math.Abs(d) < 1e-12) throw new ArgumentException("The three points of the arc are collinear.");
            double s2 = s.X * s.X + s.Y * s.Y, m2 = m.X * m.X + m.Y * m.Y, e2 = e.X * e.X + e.Y * e.Y;
            var center = V.P((s2 * (m.Y - e.Y) + m2 * (e.Y - s.Y) + e2 * (s.Y - m.Y)) / d,
                             (s2 * (e.X - m.X) + m2 * (s.X - e.X) + e2 * (m.X - s.X)) / d, s.Z);
            double a0 = Math.Atan2(s.Y - center.Y, s.X - center.X);
            double am = V.CcwAngle(a0, Math.Atan2(m.Y - center.Y, m.X - center.X));
            double ae = V.CcwAngle(a0, Math.Atan2(e.Y - center.Y, e.X - center.X));
            return Arc(center, V.DistanceXY(s, center), a0, am < ae ? ae : ae - 2 * Math.PI);
        }

        public double Length => IsArc ? Radius * Math.Abs(Sweep) : V.Distance(A, B);
        public Point3d StartPoint => IsArc ? OnArc(Start) : A;
        public Point3d EndPoint => IsArc ? OnArc(Start + Sweep) : B;

        Point3d OnArc(double angle) => V.P(Center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle), Center.Z);

        /// <summary>The point at a distance from the start, within the piece.</summary>
        public Point3d At(double distance)
        {
            var length = Length;
            var t = length == 0 ? 0 : Math.Max(0, Math.Min(1, distance / length));
            return IsArc ? OnArc(Start + Sweep * t) : V.Lerp(A, B, t);
        }

        /// <summary>The point of the piece nearest p in plan, clamped to its ends.</summary>
        public Point3d Closest(Point3d p)
        {
            if (!IsArc)
            {
                var d = V.Sub(B, A);
                var dd = d.X * d.X + d.Y * d.Y;
                var t = dd == 0 ? 0 : ((p.X - A.X) * d.X + (p.Y - A.Y) * d.Y) / dd;
                return V.Lerp(A, B, Math.Max(0, Math.Min(1, t)));
            }
            var along = AlongArc(Math.Atan2(p.Y - Center.Y, p.X - Center.X));
            if (along <= Math.Abs(Sweep)) return OnArc(Start + Math.Sign(Sweep) * along);
            return V.DistanceXY(p, StartPoint) <= V.DistanceXY(p, EndPoint) ? StartPoint : EndPoint;
        }

        /// <summary>The angle turned from the start, in the arc's own direction, to reach angle.</summary>
        double AlongArc(double angle) => Sweep >= 0 ? V.CcwAngle(Start, angle) : V.CcwAngle(angle, Start);

        bool ContainsAngle(double angle) => AlongArc(angle) <= Math.Abs(Sweep) + 1e-9;

        /// <summary>Points where this piece and the other cross in plan, on this piece, each with
        /// its distance from this piece's start.</summary>
        public List<KeyValuePair<double, Point3d>> IntersectXY(Piece other)
        {
            var result = new List<KeyValuePair<double, Point3d>>();
            if (!IsArc && !other.IsArc)
            {
                double rx = B.X - A.X, ry = B.Y - A.Y, sx = other.B.X - other.A.X, sy = other.B.Y - other.A.Y;
                double den = rx * sy - ry * sx;
                if (Math.Abs(den) < 1e-12) return result;
                double qx = other.A.X - A.X, qy = other.A.Y - A.Y;
                double t = (qx * sy - qy * sx) / den, u = (qx * ry - qy * rx) / den;
                if (t >= -1e-9 && t <= 1 + 1e-9 && u >= -1e-9 && u <= 1 + 1e-9)
                    result.Add(new KeyValuePair<double, Point3d>(t * Length, V.Lerp(A, B, t)));
                return result;
            }
            if (!IsArc || !other.IsArc)
            {
                var seg = IsArc ? other : this;
                var arc = IsArc ? this : other;
                double dx = seg.B.X - seg.A.X, dy = seg.B.Y - seg.A.Y, fx = seg.A.X - arc.Center.X, fy = seg.A.Y - arc.Center.Y;
                double a = dx * dx + dy * dy, b = 2 * (fx * dx + fy * dy), c = fx * fx + fy * fy - arc.Radius * arc.Radius;
                double disc = b * b - 4 * a * c;
                if (a == 0 || disc < 0) return result;
                foreach (var t in new[] { (-b - Math.Sqrt(disc)) / (2 * a), (-b + Math.Sqrt(disc)) / (2 * a) })
                {
                    if (t < -1e-9 || t > 1 + 1e-9) continue;
                    var onSeg = V.Lerp(seg.A, seg.B, t);
                    var angle = Math.Atan2(onSeg.Y - arc.Center.Y, onSeg.X - arc.Center.X);
                    if (!arc.ContainsAngle(angle)) continue;
                    result.Add(IsArc
                        ? new KeyValuePair<double, Point3d>(AlongArc(angle) * Radius, OnArc(angle))
                        : new KeyValuePair<double, Point3d>(t * Length, onSeg));
                }
                return result;
            }
            // two arcs: the crossings of their circles that lie on both
            double cx = other.Center.X - Center.X, cy = other.Center.Y - Center.Y, dist = Math.Sqrt(cx * cx + cy * cy);
            if (dist == 0 || dist > Radius + other.Radius || dist < Math.Abs(Radius - other.Radius)) return result;
            double along = (Radius * Radius - other.Radius * other.Radius + dist * dist) / (2 * dist);
            double h = Math.Sqrt(Math.Max(0, Radius * Radius - along * along));
            foreach (var sign in new[] { 1.0, -1.0 })
            {
                var px = Center.X + along * cx / dist - sign * h * cy / dist;
                var py = Center.Y + along * cy / dist + sign * h * cx / dist;
                var angle = Math.Atan2(py - Center.Y, px - Center.X);
                if (ContainsAngle(angle) && other.ContainsAngle(Math.Atan2(py - other.Center.Y, px - other.Center.X)))
                    result.Add(new KeyValuePair<double, Point3d>(AlongArc(angle) * Radius, OnArc(angle)));
            }
            return result;
        }

        /// <summary>
        /// An arc is rebuilt as the circle through its three transformed points, so a non-uniform
        /// scale still yields a circular arc here, where the host would yield an ellipse.
        /// </summary>
        public Piece Transformed(Transform3d t) => IsArc
            ? ArcThroughPoints(V.Apply(t, StartPoint), V.Apply(t, At(Length / 2)), V.Apply(t, EndPoint))
            : Segment(V.Apply(t, A), V.Apply(t, B));
    }
}
