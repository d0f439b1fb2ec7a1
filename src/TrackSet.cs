/*
 * Builds racing tracks from hand-placed points and turns each one into a dense closed ring of
 * samples, each with a width and left and right edge positions. CustomTrack holds the coarse
 * TrackPoints, and GenerateTrackPoints walks them as a loop, Catmull-Rom interpolating between
 * neighbours and fitting a radius spline over the samples. TrackSet owns the shared static
 * customList: Initialize deserializes it from XML, InitializeFromSplineList builds it from
 * FlatRedBall splines and saves it, and AddNewTrack appends a copy of an existing track.
 * SaveTrackList writes to the file name last passed to Initialize, or to the default name.
 */
#region Using Statements 

using System;
using System.Collections.Generic;
using System.Linq;

using FlatRedBall.Graphics.Particle;
using FlatRedBall.AI.Pathfinding;
using FlatRedBall.Content.Particle;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Model;
using FlatRedBall.Instructions;
using FlatRedBall.Input;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FlatRedBall;
using FlatRedBall.Gui;
using FlatRedBall.Math.Geometry;
using FlatRedBall.Math.Splines;
using FlatRedBall.Math;
using System.IO;
#endregion

namespace LORDELIO
{
    public class TrackPoint
    {
        public Vector3 Position;
        public float Radius;
        /// <summary>
        /// Where along this point's run of samples the width reaches the next point's radius: 1
        /// spreads the change over the whole run, while 0.5 reaches it halfway and then holds it.
        /// </summary>
        public float ChangeRatio;

        public TrackPoint()
        {
        }

        public TrackPoint(Vector3 pos, float radius, float changeRatio)
        {
            Position = pos;
            Radius = radius;
            ChangeRatio = changeRatio;
        }
    }

    public class TrackExtendedPoint
    {
        public Vector3 Position;
        public float Radius;
        public Vector3 Inner;
        public Vector3 Outer;

        public TrackExtendedPoint()
        {
        }
        public TrackExtendedPoint(Vector3 pos, float radius)
        {
            Position = pos;
            Radius = radius;
        }
    }

    public class CustomTrack
    {
        public string Name = "Custom Track";
        public Color PathColor = Color.Red;
        public Color PointColor = Color.Blue;
      
        public List<TrackPoint> Points = new List<TrackPoint>();
        public List<TrackExtendedPoint> ExtendedPoints = new List<TrackExtendedPoint>();
        
        public List<int> Start = new List<int>();
        
        public CustomTrack()
        {
        }

        /// <summary>
        /// Deep copy: new TrackPoint and TrackExtendedPoint objects are made, so editing the copy's
        /// points leaves the source's point objects untouched; the vectors and colors are value
        /// types and copy by assignment.
        /// </summary>
        public CustomTrack(CustomTrack copyFrom)
        {
            Name = copyFrom.Name;
            PathColor = copyFrom.PathColor;
            PointColor = copyFrom.PointColor;

            Points = new List<TrackPoint>();
            for (int i = 0; i < copyFrom.Points.Count; i++)
            {
                TrackPoint temp = new TrackPoint(copyFrom.Points[i].Position, copyFrom.Points[i].Radius, copyFrom.Points[i].ChangeRatio);
                Points.Add(temp);

            }

            ExtendedPoints = new List<TrackExtendedPoint>();
            for (int i = 0; i < copyFrom.ExtendedPoints.Count; i++)
            {
                TrackExtendedPoint temp = new TrackExtendedPoint(copyFrom.ExtendedPoints[i].Position, copyFrom.ExtendedPoints[i].Radius);
                temp.Inner = copyFrom.ExtendedPoints[i].Inner;
                temp.Outer = copyFrom.ExtendedPoints[i].Outer;
                ExtendedPoints.Add(temp);
            }

            Start = new List<int>();
            for (int i = 0; i < copyFrom.Start.Count; i++)
            {
                Start.Add(copyFrom.Start[i]);
            }
        }

        /// <summary>
        /// With SwapYZ, each spline point's Y and Z are exchanged. Every point gets the default
        /// radius and change ratio, and the extended points are built at the end.
        /// </summary>
        public CustomTrack(Spline spline, bool SwapYZ )
        {
            Name = spline.Name;
            PathColor = spline.PathColor;
            PointColor = spline.PointColor;

            for (int i = 0; i < spline.Count; i++)
            {
                if (SwapYZ)
                {
                    Points.Add((new TrackPoint(new Vector3(spline[i].Position.X, spline[i].Position.Z, spline[i].Position.Y), TrackSet.DefaultRadius, TrackSet.DefaultChangeRatio)));
                }
                else
                {
                    Points.Add((new TrackPoint(spline[i].Position, TrackSet.DefaultRadius, TrackSet.DefaultChangeRatio)));
                }
            }

            CalculateExtendedPoints();
        }

        public void CalculateExtendedPoints()
        {
            ExtendedPoints = GenerateTrackPoints(Points);
        }
          

        /// <summary>
        /// Runs scalar Catmull-Rom on each axis: amount 0 gives v2 and amount 1 gives v3, with v1
        /// and v4 shaping the curve.
        /// </summary>
        static Vector3 CR3D(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float amount)
        {
            return new Vector3()
            {
                X = MathHelper.CatmullRom(v1.X, v2.X, v3.X, v4.X, amount),
                Y = MathHelper.CatmullRom(v1.Y, v2.Y, v3.Y, v4.Y, amount),
                Z = MathHelper.CatmullRom(v1.Z, v2.Z, v3.Z, v4.Z, amount),
            };
        }

        static List<Vector3> InterpolateCR(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float radius)
        {
            List<Vector3> Results = new List<Vector3>();

            float totalLength = 
                Vector3.Distance(v1,v2) + 
                Vector3.Distance(v2,v3) +
                Vector3.Distance(v3, v4);                

            // The sample count grows with the summed chord lengths of all three spans, not only v2
            // to v3. For example, a length of 12 and a radius of 2.5 give iterVal 5.8, so i runs
            // 0..5 and yields six samples at amounts 0 to about 0.86. v3 itself is left out,
            // because it starts the next segment.
            float iterVal = totalLength / radius + 1;

            for (int i = 0; i < iterVal; i++)
            {
                Vector3 newpos = CR3D(v1, v2, v3, v4, i / iterVal);
                Results.Add(newpos);
            }

            return Results;
        }

        
        public static List<TrackExtendedPoint> GenerateTrackPoints(List<TrackPoint> basePoints)
        {
            // calculate radius of track
            SplinePoint temp = new SplinePoint();
            temp.Position = Vector3.Zero;

            temp.Time = 0;
            // The radius is stored in Y and the sample index in Time. This first key sets point
            // 0's radius at sample 0.
            temp.Position.Y = basePoints[0].Radius;
            Spline radiusSpline = new Spline();
            radiusSpline.Add(temp);
            List<TrackExtendedPoint> extendedPoints = new List<TrackExtendedPoint>();

            for (int i = 0; i < basePoints.Count; i++)
            {
                // Later points that sit exactly on point 0 are skipped, so a track whose last
                // point repeats its first doesn't get a duplicated segment.
                if ( (i == 0) || 
                        ((i != 0) && (basePoints[i].Position != basePoints[0].Position))
                   )
                {

                    // Neighbour indices wrap around the loop. With 5 points, i=0 takes first=4,
                    // and i=4 takes second=0 and third=1.
                    int first = i - 1;
                    int second = i + 1;
                    int third = i + 2;

                    if (second >= (basePoints.Count))
                    {
                        second -= (basePoints.Count);
                    }

                    if (third >= (basePoints.Count))
                    {
                        third -= (basePoints.Count);
                    }
                    
                    if (first < 0)
                    {
                        first += (basePoints.Count);
                    }

                    // The spacing is half this point's radius, so wider parts of the track get
                    // fewer samples for the same length.
                    List<Vector3> results = InterpolateCR(basePoints[first].Position, basePoints[i].Position, basePoints[second].Position, basePoints[third].Position, basePoints[i].Radius / 2);

                    for (int k = 0; k < results.Count; k++)
                    {
                        extendedPoints.Add(new TrackExtendedPoint(results[k], basePoints[i].Radius));
                    }

                    if (basePoints[i].ChangeRatio != 1)
                    {
                        temp = new SplinePoint();
                        // For example, 20 samples already exist, this segment adds 10, and the
                        // ratio is 0.5. The count is now 30, so the key lands at 30-(10-5)=25 with
                        // the next point's radius. The width then blends from sample 20 to 25 and
                        // stays flat from 25 to 30.
                        temp.Position = new Vector3(extendedPoints.Count - (results.Count - results.Count * basePoints[i].ChangeRatio), basePoints[second].Radius, 0);
                        temp.Time = extendedPoints.Count - (results.Count - results.Count * basePoints[i].ChangeRatio);
                        radiusSpline.Add(temp);
                    }

                    temp = new SplinePoint();
                    // The key at the end of this segment's samples carries the next point's
                    // radius, so the width moves from this point's radius to the next one's.
                    temp.Position = new Vector3(extendedPoints.Count, basePoints[second].Radius, 0);
                    temp.Time = extendedPoints.Count ;
                    radiusSpline.Add(temp);

                }

            }

            // This runs once every key has been added, so the sampling below works with the full
            // set of radius keys.
            radiusSpline.CalculateAccelerations();
            radiusSpline.CalculateVelocities();

            // Calculate Inner and Outer Way points based on the radius and position
            float halfWidth = 1;
            for (int i = 0; i < extendedPoints.Count; i++)
            {
                // The spline is sampled at the sample index because key times are sample counts.
                extendedPoints[i].Radius = radiusSpline.GetPositionAtTime(i).Y;

                halfWidth = extendedPoints[i].Radius / 2;

                Vector3 trackForward = Vector3.Zero;

                // The last sample looks ahead to sample 0, which closes the loop.
                if ( (i + 1) >= extendedPoints.Count )
                {
                    trackForward = extendedPoints[i + 1 - extendedPoints.Count].Position - extendedPoints[i].Position;
                }
                else
                {
                    trackForward = extendedPoints[i + 1].Position - extendedPoints[i].Position;
                }
                trackForward.Normalize();
                // Crossing world up with the forward direction gives a horizontal sideways vector.
                // Inner and Outer each sit half the radius away on either side, so they end up
                // Radius apart.
                Vector3 DirInPlane = Vector3.Cross(new Vector3(0, 1, 0), trackForward);
                DirInPlane.Normalize();

                extendedPoints[i].Outer = extendedPoints[i].Position + (DirInPlane * halfWidth);
                extendedPoints[i].Inner = extendedPoints[i].Position - (DirInPlane * halfWidth);
            }
            return extendedPoints;
        }        
    }
       
    public class TrackSet
    {
        /// <summary>
        /// Once this is non-null, InitializeFromSplineList does nothing more.
        /// </summary>
        static List<Spline> splineList = null;
        public static List<CustomTrack> customList = null;
        
        public static float DefaultRadius = 5f;        
        public static float DefaultChangeRatio = 1f;
        static string fileName = "Content\\gcTracks.gct";

        public static void Initialize(string filename, bool reload)
        {
            fileName = filename;
            // The XML is only read on the first call or when reload is set. The file name is
            // stored either way, which changes where SaveTrackList writes.
            if (customList == null || reload)
            {
                using System.IO.StreamReader sr = new StreamReader(TitleContainer.OpenStream(filename));
                customList = (List<CustomTrack>)XmlFunctions.XmlDeserialize(typeof(List<CustomTrack>), sr);
            }
        }

        public static void InitializeFromSplineList(string filename)
        {
            if (splineList == null)
            {
                // This replaces any list loaded by Initialize. The converted tracks are then
                // written straight out through SaveTrackList.
                customList = new List<CustomTrack>();
                splineList = FlatRedBallServices.Load<List<Spline>>(filename);
                foreach (Spline s in splineList)
                {
                    s.CalculateAccelerations();
                }

                ConvertSplinesToCustomTrack();

                SaveTrackList();
            }

        }

        public static void ConvertSplinesToCustomTrack()
        {
            foreach (Spline s in splineList)
            {                
                // true swaps Y and Z for every spline.
                customList.Add(new CustomTrack(s, true));
            }
        }


        public static void SaveTrackList()
        {
            // back to the file Initialize reads (TitleContainer only reads: write it under the program's folder)
            XmlFunctions.XmlSerialize(customList, Path.Combine(AppContext.BaseDirectory, fileName.Replace('\\', Path.DirectorySeparatorChar)), false);
        }

        public static int AddNewTrack()
        {
            // This copies track 1 when there are at least two tracks, otherwise track 0, so the
            // list must hold at least one track.
            customList.Add(new CustomTrack(customList[Math.Min(1, customList.Count - 1)]));
            // The name uses the new count: a fourth track becomes "track4". The return value is
            // the new track's index.
            customList[customList.Count - 1].Name = "track" + customList.Count;
            
            return customList.Count - 1;
        }
    }
}
