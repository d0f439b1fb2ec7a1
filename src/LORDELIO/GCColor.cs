using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace LORDELIO
{
    // A player colour: R, G, B as 0..1 floats (they go into Text/Sprite Red/Green/Blue); named after the XNA colour.
    public class GCColor
    {
        public float R, G, B;

        // for the XML of a player sent over the network
        public GCColor()
        {
        }

        public GCColor(Color color)
        {
            Vector3 v = color.ToVector3();
            R = v.X;
            G = v.Y;
            B = v.Z;
        }

        public override string ToString()
        {
            Color color = new Color(R, G, B);
            PropertyInfo named = typeof(Color).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .LastOrDefault(p => p.PropertyType == typeof(Color) && (Color)p.GetValue(null) == color);
            return named != null ? named.Name : color.ToString();
        }

        public override bool Equals(object obj)
        {
            GCColor other = obj as GCColor;
            return other != null && other.R == R && other.G == G && other.B == B;
        }
    }
}
