using System;
using System.Collections.Generic;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Math;

namespace Screens
{
    // The project template's screen base: a screen loads a scene onto a layer of its own, runs its Activity each frame and
    // removes what it added when destroyed. Popups are ticked by their parent and destroyed when finished.
    public class Screen
    {
        #region Fields

        protected SpriteList mSprites = new SpriteList();
        protected PositionedObjectList<Text> mTexts = new PositionedObjectList<Text>();
        protected Layer mLayer;

        bool mActivityStarted;
        List<Screen> mPopups = new List<Screen>();

        #endregion

        #region Properties

        public bool IsActivityFinished { get; set; }

        public string NextScreen { get; set; }

        #endregion

        public Screen(string contentManagerName)
        {
            mLayer = new Layer();
        }

        #region Methods

        // Creates a screen by its type name ("Screens.gcMenuScreen") from the game assembly and initializes it.
        // Input is suspended for the rest of the frame so that the key that opened it isn't read by it.
        public static Screen Load(string typeName)
        {
            Screen screen = Create(typeName);
            InputManager.CurrentFrameInputSuspended = true;
            screen.Initialize();
            return screen;
        }

        static Screen Create(string typeName)
        {
            return (Screen)Activator.CreateInstance(typeof(Screen).Assembly.GetType(typeName, true));
        }

        public virtual void Initialize()
        {
        }

        public virtual void Activity(bool firstTimeCalled)
        {
            foreach (Screen popup in mPopups.ToArray())
            {
                popup.Activity(!popup.mActivityStarted);
                popup.mActivityStarted = true;
                if (popup.IsActivityFinished)
                {
                    popup.Destroy();
                    mPopups.Remove(popup);
                }
            }
        }

        public virtual void Destroy()
        {
            foreach (Screen popup in mPopups)
            {
                popup.Destroy();
            }
            mPopups.Clear();
            for (int i = mSprites.Count - 1; i >= 0; i--)
            {
                SpriteManager.RemoveSprite(mSprites[i]);
            }
            for (int i = mTexts.Count - 1; i >= 0; i--)
            {
                TextManager.RemoveText(mTexts[i]);
            }
            mSprites.Clear();
            mTexts.Clear();
        }

        public void LoadScene(string sceneName, Layer layer)
        {
            SceneTable.Load(sceneName, layer, mSprites, mTexts);
        }

        public void LoadPopup(string popupTypeName, bool useNewLayer)
        {
            Screen popup = Create(popupTypeName);
            if (!useNewLayer)
            {
                popup.mLayer = mLayer;
            }
            InputManager.CurrentFrameInputSuspended = true;
            popup.Initialize();
            mPopups.Add(popup);
        }

        #endregion
    }
}
