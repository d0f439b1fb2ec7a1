using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#pragma warning disable CS8981 // the callers name the class 'track'

namespace LORDELIO
{
    // The track of a race (or of the editor), built from TrackSet.customList[number]: point i of the getters is its
    // ExtendedPoints[i] as stored, and the track runs in increasing point order. Sectors of points hold the avatars
    // and power-ups near them. As a drawable batch it draws its road as coloured triangles.
    public class track : IDrawableBatch
    {
        #region Fields
        const int SectorSize = 16;

        public int number;
        public int collideCount;
        public float LapDist;
        public Vector3 boundsCenter;
        public float boundsRadius;
        public Vector3 FarNorth, FarSouth, FarEast, FarWest;

        List<TrackExtendedPoint> points;
        List<int> starts;
        float[] along; // distance from point 0 to point i along the track
        List<TrackSector> sectors = new List<TrackSector>();
        int start;
        bool sideLines;
        BasicEffect effect;
        VertexPositionColor[] vertices; // the road, built on the first Draw after the points or the side lines change
        #endregion

        // width, curvature and the flags are not used: the points come as stored in the track list
        public track(int trackNumber, float width, TrackDirection direction, float curvature, bool flag1, bool flag2, Camera camera,
            ref Texture2D road, List<Sprite> markers, ref SpriteList sprites, bool flag3, bool flag4)
        {
            number = trackNumber;
            points = TrackSet.customList[trackNumber].ExtendedPoints;
            starts = TrackSet.customList[trackNumber].Start;
            Measure();
            for (int i = 0; i < collideCount; i += SectorSize)
            {
                sectors.Add(new TrackSector(i, Math.Min(i + SectorSize, collideCount) - 1));
            }
            if (starts.Count > 0) start = Wrap(starts[0]);
        }

        void Measure()
        {
            vertices = null;
            collideCount = points.Count;
            along = new float[collideCount];
            LapDist = 0;
            Vector3 min = new Vector3(float.MaxValue), max = new Vector3(float.MinValue);
            for (int i = 0; i < collideCount; i++)
            {
                along[i] = LapDist;
                LapDist += Vector3.Distance(points[i].Position, points[Wrap(i + 1)].Position);
                foreach (Vector3 v in new Vector3[] { points[i].Inner, points[i].Outer })
                {
                    if (v.X < min.X) { min.X = v.X; FarWest = v; }
                    if (v.X > max.X) { max.X = v.X; FarEast = v; }
                    if (v.Z < min.Z) { min.Z = v.Z; FarNorth = v; }
                    if (v.Z > max.Z) { max.Z = v.Z; FarSouth = v; }
                }
            }
            boundsCenter = new Vector3((min.X + max.X) / 2, 0, (min.Z + max.Z) / 2);
            boundsRadius = Vector2.Distance(new Vector2(min.X, min.Z), new Vector2(max.X, max.Z)) / 2;
        }

        int Wrap(int i)
        {
            i %= collideCount;
            return i < 0 ? i + collideCount : i;
        }

        static Vector2 XZ(Vector3 v) { return new Vector2(v.X, v.Z); }

        #region Points and distances
        public Vector3 GetPosition(int i) { return points[i].Position; }
        public Vector3 GetInnerPoint(int i) { return points[i].Inner; }
        public Vector3 GetOuterPoint(int i) { return points[i].Outer; }
        public float GetRadius(int i) { return points[i].Radius; }

        public int GetStartNumber { get { return start; } }
        public int GetFinishNumber { get { return start; } }
        public Vector3 GetStart { get { return points[start].Position; } }
        public BoundingSphere Bounds { get { return new BoundingSphere(boundsCenter, boundsRadius); } }

        public float GetTotalDistance() { return LapDist; }

        // distance along the track from point 'from' forward to point 'to'
        public float GetDistanceBetween(int from, int to)
        {
            float d = along[Wrap(to)] - along[Wrap(from)];
            return d < 0 ? d + LapDist : d;
        }

        // -1 picks one of the track's start lines at random
        public void PickStartLine(int which)
        {
            if (starts.Count == 0) return;
            if (which < 0 || which >= starts.Count) which = FlatRedBallServices.Random.Next(starts.Count);
            start = Wrap(starts[which]);
        }

        // the kerbs along both edges are drawn with the road
        public void GenerateSideLines(Camera camera, ref List<Sprite> markers, ref SpriteList sprites, bool flag1, bool flag2, bool show)
        {
            sideLines = show;
            vertices = null;
        }

        // grid spot behind the start line, place 0 in front
        public Vector3 PolePosition(int place, int perRow, float radius)
        {
            int i = start;
            float back = (place / perRow + 1) * radius * 4;
            for (int k = 0; k < collideCount && GetDistanceBetween(i, start) < back; k++) i = Wrap(i - 1);
            return Vector3.Lerp(points[i].Inner, points[i].Outer, (place % perRow + .5f) / perRow);
        }

        public Vector3 GetLaneAtPointAhead(int trackPos, int pointsAhead, float lane)
        {
            TrackExtendedPoint p = points[Wrap(trackPos + pointsAhead)];
            return Vector3.Lerp(p.Inner, p.Outer, lane);
        }

        // a random point on the road, margin inside its edges
        public Vector3 GetPointOnTrack(float margin)
        {
            int i = FlatRedBallServices.Random.Next(collideCount);
            TrackExtendedPoint a = points[i], b = points[Wrap(i + 1)];
            float m = Math.Min(margin / Vector3.Distance(a.Inner, a.Outer), .5f);
            float lane = m + (float)FlatRedBallServices.Random.NextDouble() * (1 - 2 * m);
            return Vector3.Lerp(Vector3.Lerp(a.Inner, a.Outer, lane), Vector3.Lerp(b.Inner, b.Outer, lane), (float)FlatRedBallServices.Random.NextDouble());
        }
        #endregion

        #region Bounds
        // nearest point to pos: around 'from' when it is a point of the track, else (or when far off) on the whole track
        int Nearest(Vector3 pos, int from)
        {
            bool near = from >= 0 && from < collideCount;
            int best = -1, first = near ? from - 20 : 0, last = near ? from + 20 : collideCount - 1;
            float bestD = float.MaxValue;
            for (int k = first; k <= last; k++)
            {
                float d = Vector2.Distance(XZ(pos), XZ(points[Wrap(k)].Position));
                if (d < bestD) { bestD = d; best = Wrap(k); }
            }
            if (near && bestD > points[best].Radius * 2) return Nearest(pos, -1);
            return best;
        }

        // how far p lies outside the road between point i and the next (negative inside)
        float Outside(Vector3 p, int i)
        {
            TrackExtendedPoint a = points[i], b = points[Wrap(i + 1)];
            Vector2 pa = XZ(a.Position), ab = XZ(b.Position) - pa;
            float t = ab == Vector2.Zero ? 0 : MathHelper.Clamp(Vector2.Dot(XZ(p) - pa, ab) / ab.LengthSquared(), 0, 1);
            float half = MathHelper.Lerp(Vector3.Distance(a.Inner, a.Outer), Vector3.Distance(b.Inner, b.Outer), t) / 2;
            return Vector2.Distance(XZ(p), pa + ab * t) - half;
        }

        // 1 when pos + move is on the road (tolerance: distance allowed past the edge), else 0; trackPos becomes the
        // point nearest to it (-1 when there is none)
        public int IsInBounds(Vector3 pos, Vector3 move, ref int trackPos, float tolerance)
        {
            Vector3 p = pos + move;
            trackPos = Nearest(p, trackPos);
            if (trackPos < 0) return 0;
            return Math.Min(Outside(p, Wrap(trackPos - 1)), Outside(p, trackPos)) <= tolerance ? 1 : 0;
        }

        public int InBoundsAnywhere(Vector3 pos, Vector3 move, ref int trackPos)
        {
            trackPos = -1;
            return IsInBounds(pos, move, ref trackPos, 0);
        }
        #endregion

        #region Sectors
        public int GetSectorEntityIsIn(int trackPos)
        {
            return trackPos < 0 ? -1 : Wrap(trackPos) / SectorSize;
        }

        public int UpdateEntitiesSector(int trackPos, int curSector, int sgnDir)
        {
            return GetSectorEntityIsIn(trackPos);
        }

        public void AddAvatarToSector(int player, int sector) { sectors[sector].AddAvatarToSector(player); }
        public void RemoveAvatarFromSector(int player, int sector) { sectors[sector].RemoveAvatarFromSector(player); }
        public void CheckCollisionOnSector(int sector) { sectors[sector].CheckCollision(); }

        // also in the neighbouring sectors, so that an avatar just across a sector's edge picks it up
        public void AddPowerUpToSector(PowerUp powerUp)
        {
            for (int k = -1; k <= 1; k++)
            {
                sectors[(powerUp.trackSector + k + sectors.Count) % sectors.Count].AddPowerUpToSector(powerUp);
            }
        }
        #endregion

        // the editor moves point index's centre (with its edges, to width radius), inner or outer edge
        public void UpdatePoint(TrackEditorSelection which, int index, Vector3 pos, float radius)
        {
            TrackExtendedPoint p = points[index];
            if (which == TrackEditorSelection.Inner) p.Inner = pos;
            else if (which == TrackEditorSelection.Outer) p.Outer = pos;
            else
            {
                Vector3 across = Vector3.Normalize(p.Outer - p.Inner);
                p.Position = pos;
                p.Inner = pos - across * radius / 2;
                p.Outer = pos + across * radius / 2;
            }
            p.Radius = radius;
            Measure();
        }

        #region IDrawableBatch
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public bool UpdateEveryFrame { get { return false; } }
        public void Update() { }
        public void Destroy() { }

        public void Draw(Camera camera)
        {
            if (collideCount < 2) return;
            GraphicsDevice device = FlatRedBallServices.GraphicsDevice;
            if (effect == null) effect = new BasicEffect(device) { VertexColorEnabled = true };
            effect.View = camera.View;
            effect.Projection = camera.Projection;

            if (vertices == null)
            {
                List<VertexPositionColor> v = new List<VertexPositionColor>(collideCount * 18);
                for (int i = 0; i < collideCount; i++)
                {
                    TrackExtendedPoint a = points[i], b = points[Wrap(i + 1)];
                    Quad(v, a.Inner, a.Outer, b.Outer, b.Inner, Color.DimGray);
                    if (sideLines)
                    {
                        Color kerb = i / 2 % 2 == 0 ? Color.Red : Color.White;
                        Quad(v, a.Outer, Kerb(a.Outer, a.Inner), Kerb(b.Outer, b.Inner), b.Outer, kerb);
                        Quad(v, a.Inner, Kerb(a.Inner, a.Outer), Kerb(b.Inner, b.Outer), b.Inner, kerb);
                    }
                }
                vertices = v.ToArray();
            }
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length / 3);
        }

        static Vector3 Kerb(Vector3 edge, Vector3 otherEdge)
        {
            return edge + Vector3.Normalize(edge - otherEdge) * .3f;
        }

        static void Quad(List<VertexPositionColor> v, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Color color)
        {
            v.Add(new VertexPositionColor(a, color));
            v.Add(new VertexPositionColor(b, color));
            v.Add(new VertexPositionColor(c, color));
            v.Add(new VertexPositionColor(a, color));
            v.Add(new VertexPositionColor(c, color));
            v.Add(new VertexPositionColor(d, color));
        }
        #endregion
    }
}
