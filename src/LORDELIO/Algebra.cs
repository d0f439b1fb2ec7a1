/*
 * Finds where two line segments cross, looking only at X and Z.
 */
using Microsoft.Xna.Framework;

namespace LORDELIO
{
    public static class Algebra
    {
        // True when the segments a1-a2 and b1-b2 cross in the XZ plane; hit is the crossing.
        public static bool IntersectionOfTwoLinesXZ(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector3 hit)
        {
            hit = GameData.Vector3Max;
            // d is the cross product of the two directions. Zero means the segments are parallel
            // or collinear, which reports no crossing and leaves hit at GameData.Vector3Max.
            float d = (a2.X - a1.X) * (b2.Z - b1.Z) - (a2.Z - a1.Z) * (b2.X - b1.X);
            if (d == 0)
            {
                return false;
            }
            float t = ((b1.X - a1.X) * (b2.Z - b1.Z) - (b1.Z - a1.Z) * (b2.X - b1.X)) / d;
            float u = ((b1.X - a1.X) * (a2.Z - a1.Z) - (b1.Z - a1.Z) * (a2.X - a1.X)) / d;
            // t and u are the fractions along a and b, and a value outside 0..1 lies beyond a
            // segment's end. hit takes its Y from segment a.
            if (t < 0 || t > 1 || u < 0 || u > 1)
            {
                return false;
            }
            hit = a1 + (a2 - a1) * t;
            return true;
        }
    }
}
