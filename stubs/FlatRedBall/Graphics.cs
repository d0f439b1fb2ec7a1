// Stand-in for the FlatRedBall engine (not available): FlatRedBall.Graphics. Texts are kept and moved, not drawn.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FlatRedBall.Math;

namespace FlatRedBall.Graphics
{
    public enum ColorOperation
    {
        Add,
        ColorTextureAlpha,
        Modulate
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top
    }

    public enum CameraCullMode
    {
        None
    }

    public enum CameraModelCullMode
    {
        Frustum,
        FrustumCull
    }

    // own code that updates and draws itself (the track, the avatars)
    public interface IDrawableBatch
    {
        float X { get; set; }
        float Y { get; set; }
        float Z { get; set; }
        bool UpdateEveryFrame { get; }
        void Update();
        void Draw(Camera camera);
        void Destroy();
    }

    // the placeholder font (fonts are not drawn)
    public class BitmapFont
    {
    }

    public class Layer
    {
        public SpriteList Sprites { get; } = new SpriteList();
        public PositionedObjectList<Text> Texts { get; } = new PositionedObjectList<Text>();
        public bool Visible = true;
        internal List<IDrawableBatch> mBatches = new List<IDrawableBatch>();
    }

    public class Text : PositionedObject
    {
        public string DisplayText = "";
        public bool Visible = true;
        public float Red = 1, Green = 1, Blue = 1, AlphaRate, Scale = 1, Spacing = 1, NewLineDistance = 1.4f;
        public BitmapFont Font;
        public HorizontalAlignment HorizontalAlignment;
        public VerticalAlignment VerticalAlignment;
        float mAlpha = 1;

        public Text()
        {
        }

        public Text(BitmapFont font)
        {
            Font = font;
        }

        public float Alpha
        {
            get => mAlpha;
            set => mAlpha = MathHelper.Clamp(value, 0, 1);
        }

        public Text Clone()
        {
            return Clone<Text>();
        }

        public override string ToString()
        {
            return DisplayText;
        }

        internal override void TimedActivity(float dt)
        {
            base.TimedActivity(dt);
            if (AlphaRate != 0)
            {
                Alpha += AlphaRate * dt;
            }
        }
    }

    public static class TextManager
    {
        internal static List<Text> sTexts = new List<Text>();

        public static Text AddText(Text text)
        {
            SpriteManager.Manage(sTexts, text);
            return text;
        }

        public static Text AddText(Text text, Layer layer)
        {
            AddText(text);
            if (text.mLayer != layer)
            {
                text.mLayer?.Texts.Remove(text);
                text.mLayer = layer;
                layer?.Texts.Add(text);
            }
            return text;
        }

        public static void RemoveText(Text text)
        {
            SpriteManager.Unmanage(sTexts, text);
            text.mLayer?.Texts.Remove(text);
            text.mLayer = null;
        }
    }
}
