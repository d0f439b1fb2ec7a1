// Stand-in for the FlatRedBall engine (not available): FlatRedBall.Math, .Math.Geometry and .Math.Splines.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FlatRedBall.Graphics;

namespace FlatRedBall.Math
{
    public class AttachableList<T> : List<T> where T : PositionedObject
    {
        public T FindByName(string name)
        {
            return Find(item => item.Name == name);
        }

        public IEnumerable<T> FindAllWithNameContaining(string text)
        {
            return FindAll(item => item.Name != null && item.Name.Contains(text));
        }
    }

    public class PositionedObjectList<T> : AttachableList<T> where T : PositionedObject
    {
    }

    public static class MathFunctions
    {
        // the angle in 0..2π
        public static float RegulateAngle(float angle)
        {
            angle %= MathHelper.TwoPi;
            return angle < 0 ? angle + MathHelper.TwoPi : angle;
        }

        // the signed shortest turn from one angle to the other, in -π..π
        public static float AngleToAngle(float angleFrom, float angleTo)
        {
            float turn = RegulateAngle(angleTo - angleFrom);
            return turn > MathHelper.Pi ? turn - MathHelper.TwoPi : turn;
        }

        public static float RoundFloat(float valueToRound, float multipleOf)
        {
            return (float)System.Math.Round(valueToRound / multipleOf) * multipleOf;
        }
    }
}

namespace FlatRedBall.Math.Geometry
{
    public class Sphere : PositionedObject
    {
        public bool Visible = true;
        public float Radius = 1;
        public Color Color = Color.White;
    }

    public class Line : PositionedObject
    {
        public Vector3 AbsolutePoint1, AbsolutePoint2;
        public Color Color = Color.White;

        public void SetFromAbsoluteEndpoints(Vector3 point1, Vector3 point2)
        {
            AbsolutePoint1 = point1;
            AbsolutePoint2 = point2;
            Position = (point1 + point2) / 2;
        }
    }

    // spheres are moved each frame like sprites; lines are only kept
    public static class ShapeManager
    {
        public static PositionedObjectList<Sphere> VisibleSpheres { get; } = new PositionedObjectList<Sphere>();
        public static PositionedObjectList<Line> VisibleLines { get; } = new PositionedObjectList<Line>();

        public static Sphere AddSphere()
        {
            Sphere sphere = new Sphere();
            AddSphere(sphere);
            return sphere;
        }

        public static void AddSphere(Sphere sphere)
        {
            if (!VisibleSpheres.Contains(sphere))
            {
                VisibleSpheres.Add(sphere);
            }
        }

        /// <summary>
        /// This stub ignores the layer argument and only lists the line in VisibleLines, whereas
        /// FlatRedBall places the line on that layer to be drawn.
        /// </summary>
        public static void AddToLayer(Line line, Layer layer)
        {
            if (!VisibleLines.Contains(line))
            {
                VisibleLines.Add(line);
            }
        }

        public static void Remove(Sphere sphere)
        {
            VisibleSpheres.Remove(sphere);
        }

        public static void Remove(Line line)
        {
            VisibleLines.Remove(line);
        }
    }
}

namespace FlatRedBall.Math.Splines
{
    public class SplinePoint
    {
        public Vector3 Position;
        public double Time;
    }

    // a path through its points by their Time: cubic Hermite between neighbouring points, with the slopes taken from
    // the points on either side (Catmull-Rom), so it passes through every point
    public class Spline : List<SplinePoint>
    {
        public string Name;
        public Color PathColor, PointColor;

        // the slopes are taken from the points when a position is asked for
        public void CalculateVelocities()
        {
        }

        public void CalculateAccelerations()
        {
        }

        public Vector3 GetPositionAtTime(double time)
        {
            int i = 0;
            while (i + 1 < Count && this[i + 1].Time <= time)
            {
                i++;
            }
            if (time <= this[0].Time || i + 1 >= Count)
            {
                return this[i].Position;
            }
            double span = this[i + 1].Time - this[i].Time;
            float amount = (float)((time - this[i].Time) / span);
            return Vector3.Hermite(this[i].Position, SlopeAt(i) * (float)span, this[i + 1].Position, SlopeAt(i + 1) * (float)span, amount);
        }

        Vector3 SlopeAt(int i)
        {
            SplinePoint before = this[System.Math.Max(i - 1, 0)], after = this[System.Math.Min(i + 1, Count - 1)];
            double span = after.Time - before.Time;
            return span > 0 ? (after.Position - before.Position) / (float)span : Vector3.Zero;
        }
    }
}
