// Stand-in for the FlatRedBall engine (not available): the Camera. View, Projection and BoundingFrustum are made
// from its state when read; it looks along RotationMatrix.Forward (-Z unrotated) and sits at Z = 40 when made.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Graphics;

namespace FlatRedBall
{
    public class Camera : PositionedObject
    {
        #region Fields

        public bool DrawsWorld = true, DrawsCameraLayer = true, Orthogonal;
        public float OrthogonalWidth, OrthogonalHeight;
        public float FieldOfView = MathHelper.PiOver4, NearClipPlane = 1, FarClipPlane = 1000;
        public Color BackgroundColor = Color.Black;
        public CameraCullMode CameraCullMode;
        public CameraModelCullMode CameraModelCullMode;

        #endregion

        #region Properties

        // the camera's own layer, Layers[0]
        public Layer Layer { get; } = new Layer();
        public List<Layer> Layers { get; } = new List<Layer>();

        public Matrix View
        {
            get => Matrix.CreateLookAt(Position, Position + RotationMatrix.Forward, RotationMatrix.Up);
        }

        public Matrix Projection
        {
            get => Orthogonal ? Matrix.CreateOrthographic(OrthogonalWidth, OrthogonalHeight, NearClipPlane, FarClipPlane)
                : Matrix.CreatePerspectiveFieldOfView(FieldOfView, AspectRatio, NearClipPlane, FarClipPlane);
        }

        public BoundingFrustum BoundingFrustum
        {
            get => new BoundingFrustum(View * Projection);
        }

        static float AspectRatio
        {
            get => FlatRedBallServices.GraphicsDevice.Viewport.AspectRatio;
        }

        #endregion

        public Camera(string contentManagerName) : this()
        {
        }

        internal Camera()
        {
            Z = 40;
            Layers.Add(Layer);
            // orthogonal, it shows what it shows in perspective at Z = 0
            OrthogonalHeight = 2 * 40 * (float)System.Math.Tan(FieldOfView / 2);
            OrthogonalWidth = OrthogonalHeight * AspectRatio;
        }

        #region Methods

        public Layer AddLayer()
        {
            Layer layer = new Layer();
            Layers.Add(layer);
            return layer;
        }

        public void RemoveLayer(Layer layer)
        {
            Layers.Remove(layer);
        }

        // orthogonal, one unit a pixel of the viewport (the origin stays in the middle)
        public void UsePixelCoordinates(bool moveCornerToOrigin)
        {
            Viewport viewport = FlatRedBallServices.GraphicsDevice.Viewport;
            Orthogonal = true;
            OrthogonalWidth = viewport.Width;
            OrthogonalHeight = viewport.Height;
        }

        public void SetLookAtRotationMatrix(Vector3 target, Vector3 up)
        {
            RotationMatrix = Matrix.CreateWorld(Vector3.Zero, Vector3.Normalize(target - Position), up);
        }

        // the matrices are made when read, and the aspect ratio always follows the viewport
        public void UpdateViewProjectionMatrix()
        {
        }

        /// <summary>
        /// Does nothing in this stub. In FlatRedBall it keeps OrthogonalWidth and sets
        /// OrthogonalHeight from the aspect ratio.
        /// </summary>
        public void FixAspectRatioXConstant()
        {
        }

        /// <summary>
        /// Does nothing in this stub. In FlatRedBall it keeps OrthogonalHeight and sets
        /// OrthogonalWidth from the aspect ratio.
        /// </summary>
        public void FixAspectRatioYConstant()
        {
        }

        public float AbsoluteLeftXEdgeAt(float z)
        {
            return X - HalfWidthAt(z);
        }

        public float AbsoluteRightXEdgeAt(float z)
        {
            return X + HalfWidthAt(z);
        }

        float HalfWidthAt(float z)
        {
            return Orthogonal ? OrthogonalWidth / 2 : System.Math.Abs(Z - z) * (float)System.Math.Tan(FieldOfView / 2) * AspectRatio;
        }

        #endregion
    }
}
