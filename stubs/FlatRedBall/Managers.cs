// Stand-in for the FlatRedBall engine (not available): FlatRedBallServices, SpriteManager, TimeManager and the content
// managers. Each frame Update moves every managed object and updates the drawable batches; Draw clears the screen and
// lets the drawable batches draw themselves (sprites and texts are not drawn).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Math.Geometry;

namespace FlatRedBall
{
    public static class FlatRedBallServices
    {
        static Dictionary<string, ContentManager> sContentManagers = new Dictionary<string, ContentManager>();

        public static Game Game { get; private set; }
        public static GraphicsDevice GraphicsDevice { get; private set; }
        public static Random Random { get; private set; }
        internal static Texture2D BlankTexture { get; private set; }

        public static void InitializeFlatRedBall(Game game, GraphicsDeviceManager graphics)
        {
            Game = game;
            GraphicsDevice = graphics.GraphicsDevice;
            Random = new Random();
            BlankTexture = new Texture2D(GraphicsDevice, 1, 1);
            BlankTexture.SetData(new[] { Color.White });
            SpriteManager.Cameras.Clear();
            SpriteManager.Camera = new Camera();
            SpriteManager.Cameras.Add(SpriteManager.Camera);
        }

        public static ContentManager GetContentManagerByName(string name)
        {
            if (!sContentManagers.ContainsKey(name))
            {
                sContentManagers[name] = new PlaceholderContentManager(Game.Services);
            }
            return sContentManagers[name];
        }

        public static T Load<T>(string assetName)
        {
            return GetContentManagerByName("Global").Load<T>(assetName);
        }

        public static void Update(GameTime gameTime)
        {
            InputManager.CurrentFrameInputSuspended = false;
            TimeManager.Update(gameTime);
            InputManager.Update();
            List<PositionedObject> all = ManagedObjects();
            foreach (PositionedObject o in all)
            {
                o.TimedActivity(TimeManager.SecondDifference);
            }
            foreach (IDrawableBatch batch in SpriteManager.AllBatches())
            {
                if (batch.UpdateEveryFrame)
                {
                    batch.Update();
                }
            }
            UpdateDependencies(all);
        }

        public static void Draw()
        {
            GraphicsDevice.Clear(SpriteManager.Camera.BackgroundColor);
            UpdateDependencies(ManagedObjects());
            foreach (Camera camera in SpriteManager.Cameras.ToArray())
            {
                if (camera.DrawsWorld)
                {
                    foreach (IDrawableBatch batch in SpriteManager.sBatches.ToArray())
                    {
                        batch.Draw(camera);
                    }
                }
                foreach (Layer layer in camera.Layers)
                {
                    if (camera.DrawsCameraLayer && layer.Visible)
                    {
                        foreach (IDrawableBatch batch in layer.mBatches.ToArray())
                        {
                            batch.Draw(camera);
                        }
                    }
                }
            }
        }

        static List<PositionedObject> ManagedObjects()
        {
            List<PositionedObject> all = new List<PositionedObject>(SpriteManager.sSprites);
            all.AddRange(TextManager.sTexts);
            all.AddRange(ShapeManager.VisibleSpheres);
            all.AddRange(SpriteManager.sPositionedObjects);
            all.AddRange(SpriteManager.Cameras);
            return all;
        }

        static void UpdateDependencies(List<PositionedObject> all)
        {
            PositionedObject.sFrame++;
            foreach (PositionedObject o in all)
            {
                o.UpdateDependencies();
            }
        }

        // Content is not shipped: a missing asset answers a placeholder (Texture2D: a blank texture; any type with a
        // public parameterless constructor, e.g. BitmapFont: a new one; anything else: default). Nothing throws.
        class PlaceholderContentManager : ContentManager
        {
            public PlaceholderContentManager(IServiceProvider services) : base(services, "Content")
            {
            }

            public override T Load<T>(string assetName)
            {
                string name = assetName.Replace('\\', '/');
                try
                {
                    // Asset names that begin with Content/ lose that prefix here, because the root
                    // directory is already Content. MonoGame's own ContentManager joins the root
                    // directory to the name as given, so it would look under Content/Content.
                    return base.Load<T>(name.StartsWith("Content/") ? name.Substring(8) : name);
                }
                catch (Exception)
                {
                    if (typeof(T) == typeof(Texture2D))
                    {
                        return (T)(object)BlankTexture;
                    }
                    return typeof(T).GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance<T>() : default(T);
                }
            }
        }
    }

    public static class TimeManager
    {
        public static double CurrentTime { get; private set; }
        public static float SecondDifference { get; private set; }

        internal static void Update(GameTime gameTime)
        {
            SecondDifference = (float)gameTime.ElapsedGameTime.TotalSeconds;
            CurrentTime = gameTime.TotalGameTime.TotalSeconds;
        }
    }

    public static class SpriteManager
    {
        #region Fields

        internal static List<Sprite> sSprites = new List<Sprite>();
        internal static List<PositionedObject> sPositionedObjects = new List<PositionedObject>();
        internal static List<IDrawableBatch> sBatches = new List<IDrawableBatch>();

        public static Camera Camera { get; internal set; }
        public static List<Camera> Cameras { get; } = new List<Camera>();
        public static SpriteList ZBufferedSprites { get; } = new SpriteList();

        #endregion

        #region Sprites

        public static Sprite AddSprite(string textureName)
        {
            return AddSprite(FlatRedBallServices.Load<Texture2D>(textureName));
        }

        public static Sprite AddSprite(Texture2D texture)
        {
            return AddSprite(texture, null);
        }

        public static Sprite AddSprite(Texture2D texture, Layer layer)
        {
            Sprite sprite = new Sprite();
            sprite.Texture = texture;
            AddToLayer(sprite, layer);
            return sprite;
        }

        public static void AddSprite(Sprite sprite)
        {
            Manage(sSprites, sprite);
        }

        public static Sprite AddZBufferedSprite(Texture2D texture)
        {
            Sprite sprite = AddSprite(texture);
            ConvertToZBufferedSprite(sprite);
            return sprite;
        }

        public static void AddZBufferedSprite(Sprite sprite)
        {
            ConvertToZBufferedSprite(sprite);
        }

        public static void ConvertToZBufferedSprite(Sprite sprite)
        {
            Manage(sSprites, sprite);
            if (!ZBufferedSprites.Contains(sprite))
            {
                ZBufferedSprites.Add(sprite);
            }
        }

        // moves the sprite to the layer (null: no layer) and puts it (back) under management
        public static void AddToLayer(Sprite sprite, Layer layer)
        {
            Manage(sSprites, sprite);
            if (sprite.mLayer != layer)
            {
                sprite.mLayer?.Sprites.Remove(sprite);
                sprite.mLayer = layer;
                layer?.Sprites.Add(sprite);
            }
        }

        public static void RemoveSprite(Sprite sprite)
        {
            Unmanage(sSprites, sprite);
            ZBufferedSprites.Remove(sprite);
            sprite.mLayer?.Sprites.Remove(sprite);
            sprite.mLayer = null;
        }

        public static void RemoveSpriteList(SpriteList sprites)
        {
            foreach (Sprite sprite in sprites.ToArray())
            {
                RemoveSprite(sprite);
            }
        }

        public static void AddPositionedObject(PositionedObject positionedObject)
        {
            Manage(sPositionedObjects, positionedObject);
        }

        public static void RemovePositionedObject(PositionedObject positionedObject)
        {
            Unmanage(sPositionedObjects, positionedObject);
        }

        internal static void Manage<T>(List<T> list, T item) where T : PositionedObject
        {
            if (!item.mManaged)
            {
                item.mManaged = true;
                list.Add(item);
            }
        }

        internal static void Unmanage<T>(List<T> list, T item) where T : PositionedObject
        {
            if (item.mManaged)
            {
                item.mManaged = false;
                list.Remove(item);
            }
        }

        #endregion

        #region Drawable batches

        public static void AddDrawableBatch(IDrawableBatch batch)
        {
            if (!sBatches.Contains(batch))
            {
                sBatches.Add(batch);
            }
        }

        public static void AddToLayer(IDrawableBatch batch, Layer layer)
        {
            if (!layer.mBatches.Contains(batch))
            {
                layer.mBatches.Add(batch);
            }
        }

        public static void RemoveDrawableBatch(IDrawableBatch batch)
        {
            sBatches.Remove(batch);
            foreach (Camera camera in Cameras)
            {
                foreach (Layer layer in camera.Layers)
                {
                    layer.mBatches.Remove(batch);
                }
            }
            batch.Destroy();
        }

        // the world's batches and those on the layers of the cameras in use, each once
        internal static List<IDrawableBatch> AllBatches()
        {
            List<IDrawableBatch> all = new List<IDrawableBatch>(sBatches);
            foreach (Camera camera in Cameras)
            {
                foreach (Layer layer in camera.Layers)
                {
                    foreach (IDrawableBatch batch in layer.mBatches)
                    {
                        if (!all.Contains(batch))
                        {
                            all.Add(batch);
                        }
                    }
                }
            }
            return all;
        }

        #endregion
    }
}
