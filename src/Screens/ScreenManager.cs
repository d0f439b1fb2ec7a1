namespace Screens
{
    // Runs the current screen each frame and switches to its NextScreen when its activity is finished.
    public static class ScreenManager
    {
        #region Fields

        static Screen mCurrentScreen;

        #endregion

        public static Screen CurrentScreen
        {
            get { return mCurrentScreen; }
        }

        public static void Start(string screenName)
        {
            mCurrentScreen = Screen.Load(screenName);
            mCurrentScreen.Activity(true);
        }

        public static void Activity()
        {
            mCurrentScreen.Activity(false);
            if (mCurrentScreen.IsActivityFinished)
            {
                string nextScreen = mCurrentScreen.NextScreen;
                mCurrentScreen.Destroy();
                Start(nextScreen);
            }
        }
    }
}
