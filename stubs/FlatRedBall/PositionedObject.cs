// Stand-in for the FlatRedBall engine (not available): PositionedObject, Sprite and SpriteList.
// Objects keep their state; the managers move them each frame (FlatRedBallServices.Update).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Graphics;
using FlatRedBall.Math;

namespace FlatRedBall
{
    public class PositionedObject
    {
        #region Fields

        public Vector3 Position, Velocity, Acceleration;
        public float Drag;
        public string Name;
        public float RotationXVelocity, RotationYVelocity, RotationZVelocity;

        // relative values are used while attached: Position = parent's Position + RelativePosition (rotated with the parent)
        public Vector3 RelativePosition;
        Vector3 mRelativeVelocity, mRelativeAcceleration, mRotation, mRelativeRotation;
        public float RelativeRotationXVelocity, RelativeRotationYVelocity, RelativeRotationZVelocity;
        public bool ParentRotationChangesPosition = true, ParentRotationChangesRotation = true;

        Matrix mRotationMatrix = Matrix.Identity, mRelativeRotationMatrix = Matrix.Identity;
        PositionedObject mParent;
        internal bool mManaged;
        internal Layer mLayer;
        internal static int sFrame;
        int mFrame;

        #endregion

        #region Properties

        public float X { get => Position.X; set => Position.X = value; }
        public float Y { get => Position.Y; set => Position.Y = value; }
        public float Z { get => Position.Z; set => Position.Z = value; }
        public float XVelocity { get => Velocity.X; set => Velocity.X = value; }
        public float YVelocity { get => Velocity.Y; set => Velocity.Y = value; }
        public float ZVelocity { get => Velocity.Z; set => Velocity.Z = value; }
        public float XAcceleration { get => Acceleration.X; set => Acceleration.X = value; }
        public float YAcceleration { get => Acceleration.Y; set => Acceleration.Y = value; }
        public float ZAcceleration { get => Acceleration.Z; set => Acceleration.Z = value; }

        public float RotationX { get => mRotation.X; set => SetRotation(new Vector3(value, mRotation.Y, mRotation.Z)); }
        public float RotationY { get => mRotation.Y; set => SetRotation(new Vector3(mRotation.X, value, mRotation.Z)); }
        public float RotationZ { get => mRotation.Z; set => SetRotation(new Vector3(mRotation.X, mRotation.Y, value)); }

        public Matrix RotationMatrix
        {
            get => mRotationMatrix;
            set { mRotationMatrix = value; mRotation = AnglesOf(value); }
        }

        public float RelativeX { get => RelativePosition.X; set => RelativePosition.X = value; }
        public float RelativeY { get => RelativePosition.Y; set => RelativePosition.Y = value; }
        public float RelativeZ { get => RelativePosition.Z; set => RelativePosition.Z = value; }
        public float RelativeXVelocity { get => mRelativeVelocity.X; set => mRelativeVelocity.X = value; }
        public float RelativeYVelocity { get => mRelativeVelocity.Y; set => mRelativeVelocity.Y = value; }
        public float RelativeZVelocity { get => mRelativeVelocity.Z; set => mRelativeVelocity.Z = value; }
        public float RelativeXAcceleration { get => mRelativeAcceleration.X; set => mRelativeAcceleration.X = value; }
        public float RelativeYAcceleration { get => mRelativeAcceleration.Y; set => mRelativeAcceleration.Y = value; }
        public float RelativeZAcceleration { get => mRelativeAcceleration.Z; set => mRelativeAcceleration.Z = value; }

        public float RelativeRotationX { get => mRelativeRotation.X; set => SetRelativeRotation(new Vector3(value, mRelativeRotation.Y, mRelativeRotation.Z)); }
        public float RelativeRotationY { get => mRelativeRotation.Y; set => SetRelativeRotation(new Vector3(mRelativeRotation.X, value, mRelativeRotation.Z)); }
        public float RelativeRotationZ { get => mRelativeRotation.Z; set => SetRelativeRotation(new Vector3(mRelativeRotation.X, mRelativeRotation.Y, value)); }

        #endregion

        #region Methods

        // AttachTo(parent, true) keeps the object where it is and computes its relative values from there
        public void AttachTo(PositionedObject parent, bool changeRelative)
        {
            mParent = parent;
            if (changeRelative)
            {
                Matrix inverse = Matrix.Invert(parent.mRotationMatrix);
                RelativePosition = ParentRotationChangesPosition ? Vector3.Transform(Position - parent.Position, inverse) : Position - parent.Position;
                mRelativeRotationMatrix = mRotationMatrix * inverse;
                mRelativeRotation = AnglesOf(mRelativeRotationMatrix);
            }
        }

        public void AttachTo(PositionedObject parent)
        {
            AttachTo(parent, true);
        }

        public void Detach()
        {
            mParent = null;
        }

        // a copy that is not attached and not under any manager
        public T Clone<T>() where T : PositionedObject
        {
            T clone = (T)MemberwiseClone();
            clone.mParent = null;
            clone.mManaged = false;
            clone.mLayer = null;
            return clone;
        }

        internal virtual void TimedActivity(float dt)
        {
            Velocity += Acceleration * dt;
            Velocity -= Velocity * Drag * dt;
            Position += Velocity * dt;
            if (RotationXVelocity != 0 || RotationYVelocity != 0 || RotationZVelocity != 0)
            {
                SetRotation(mRotation + new Vector3(RotationXVelocity, RotationYVelocity, RotationZVelocity) * dt);
            }
            mRelativeVelocity += mRelativeAcceleration * dt;
            RelativePosition += mRelativeVelocity * dt;
            if (RelativeRotationXVelocity != 0 || RelativeRotationYVelocity != 0 || RelativeRotationZVelocity != 0)
            {
                SetRelativeRotation(mRelativeRotation + new Vector3(RelativeRotationXVelocity, RelativeRotationYVelocity, RelativeRotationZVelocity) * dt);
            }
        }

        // places an attached object from its parent (the parent first), once per sFrame
        internal void UpdateDependencies()
        {
            if (mParent == null || mFrame == sFrame)
            {
                return;
            }
            mFrame = sFrame;
            mParent.UpdateDependencies();
            Position = mParent.Position + (ParentRotationChangesPosition ? Vector3.Transform(RelativePosition, mParent.mRotationMatrix) : RelativePosition);
            if (ParentRotationChangesRotation)
            {
                RotationMatrix = mRelativeRotationMatrix * mParent.mRotationMatrix;
            }
        }

        void SetRotation(Vector3 rotation)
        {
            mRotation = rotation;
            mRotationMatrix = Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z);
        }

        void SetRelativeRotation(Vector3 rotation)
        {
            mRelativeRotation = rotation;
            mRelativeRotationMatrix = Matrix.CreateRotationX(rotation.X) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateRotationZ(rotation.Z);
        }

        // the X, Y, Z angles of a rotation made as RotationX * RotationY * RotationZ
        static Vector3 AnglesOf(Matrix m)
        {
            float y = (float)System.Math.Asin(MathHelper.Clamp(-m.M13, -1, 1));
            if (System.Math.Abs(m.M13) < 0.9999f)
            {
                return new Vector3((float)System.Math.Atan2(m.M23, m.M33), y, (float)System.Math.Atan2(m.M12, m.M11));
            }
            return new Vector3((float)System.Math.Atan2(-m.M32, m.M22), y, 0);
        }

        #endregion
    }

    public class Sprite : PositionedObject
    {
        public float ScaleX = 1, ScaleY = 1, ScaleXVelocity, ScaleYVelocity, AlphaRate;
        public float Red, Green, Blue, RightTextureCoordinate = 1;
        public bool Visible = true;
        public ColorOperation ColorOperation;
        public Texture2D Texture;
        public TextureAddressMode TextureAddressMode;
        float mAlpha = 1;

        public float Alpha
        {
            get => mAlpha;
            set => mAlpha = MathHelper.Clamp(value, 0, 1);
        }

        public Sprite Clone()
        {
            return Clone<Sprite>();
        }

        internal override void TimedActivity(float dt)
        {
            base.TimedActivity(dt);
            ScaleX += ScaleXVelocity * dt;
            ScaleY += ScaleYVelocity * dt;
            if (AlphaRate != 0)
            {
                Alpha += AlphaRate * dt;
            }
        }
    }

    public class SpriteList : PositionedObjectList<Sprite>
    {
    }
}
