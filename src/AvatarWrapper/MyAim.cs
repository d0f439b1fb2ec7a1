// The aiming bar shown beside the thrower while a throw is aimed: a marker runs up and down the bar until the
// trigger is released; Accuracy is where it stopped (0 = the middle, a perfect throw; -0.5 .. 0.5).
using System;
using Microsoft.Xna.Framework;
using FlatRedBall;
using LORDELIO;

namespace AvatarWrapper
{
    public class MyAim
    {
        MyAvatar avatar;
        Sprite bar, marker;
        float relativeY;
        bool frozen;
        double startTime;

        public MyAim(MyAvatar avatar)
        {
            this.avatar = avatar;
            bar = SpriteManager.AddSprite("Content\\redball");
            bar.ScaleX = avatar.Scale / 20;
            bar.ScaleY = avatar.Scale / 2;
            marker = SpriteManager.AddSprite("Content\\gclogo_lg");
            marker.ScaleX = avatar.Scale / 10;
            marker.ScaleY = avatar.Scale / 10;
            SetVisible(false, 0);
        }

        public bool Visible
        {
            get { return bar.Visible; }
        }

        public float Accuracy
        {
            get { return relativeY; }
        }

        // showing the bar starts a new aim with the marker at the bottom
        public void SetVisible(bool visible, int player)
        {
            bar.Visible = visible;
            marker.Visible = visible;
            if (visible)
            {
                frozen = false;
                startTime = TimeManager.CurrentTime;
                Update();
            }
        }

        public void UpdateColor(GCColor color)
        {
            bar.Red = color.R;
            bar.Green = color.G;
            bar.Blue = color.B;
        }

        // the marker goes up and down the bar once a second; the bar stays at the avatar's right
        public void Update()
        {
            if (!frozen)
            {
                relativeY = -0.5f * (float)Math.Cos((TimeManager.CurrentTime - startTime) * MathHelper.TwoPi);
            }
            bar.Position = avatar.Position + (avatar.RotationMatrix.Right + Vector3.Up) * avatar.Scale;
            marker.Position = bar.Position + Vector3.Up * relativeY * 2 * bar.ScaleY;
        }

        public void SetCurrentRelativeY()
        {
            frozen = true;
        }

        public void Destroy()
        {
            SpriteManager.RemoveSprite(bar);
            SpriteManager.RemoveSprite(marker);
        }
    }
}
