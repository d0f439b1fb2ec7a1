/*
 * Cycles through credit entries, fading each title and body text in and then slowly out before
 * showing the next, and ends when Enter or Back is pressed on any controller. The constructor
 * builds two parallel lists that share one index, Initialize loads the scene and styles the two
 * texts, and Activity drives the fade and moves the index on, wrapping to the first entry after
 * the last. Entering and leaving the screen forces a garbage collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using FlatRedBall;
using FlatRedBall.Input;
using FlatRedBall.IO;
using FlatRedBall.Graphics;
using FlatRedBall.Graphics.Animation;
using FlatRedBall.Utilities;
using FlatRedBall.Screens;
using FlatRedBall.Instructions;

namespace Screens
{
    class CreditsScreen : Screen
    {
        Text Header;
        Text Detail;

        /// <summary>
        /// headers and details have to stay the same length because one index selects from both;
        /// the constructor fills seven of each.
        /// </summary>
        List<String> headers;
        List<String> details;

        int currentCredit = 0;

        /// <summary>
        /// Temporary values used to store screen data for when branching to additional screens
        /// </summary>
        /// 
        Vector3 mOldCameraPosition;
        Vector3 mOldCameraVelocity;
        Vector3 mOldCameraRotation;
        Vector3 mOldCameraAcceleration;
        Vector3 mOldCameraRotVel;
        Vector3 mOldCameraRelativePos;
        Vector3 mOldCameraRelativeAccel;
        Vector3 mOldCameraRelativeVel;
        Vector3 mOldCameraRelativeRot;
        Vector3 mOldCameraRelativeRotVel;
        float mFieldOfView;
        bool mOrthogonal;

        public static string NextScreen = null;

        /// <summary>
        /// isUp is true from Initialize until ActivityIsOver runs.
        /// </summary>
        public static bool isUp = false;
        public double StartTime = 0;

        public CreditsScreen()
            : base("CreditsScreen")
        {
            List<String> header = new List<string>();
            header.Add("Avatars Skate");
            header.Add("Game Design");
            header.Add("Programming");
            header.Add("Graphics");
            header.Add("Sound");
            header.Add("Level Design");
            header.Add("Special Thanks");

            headers = header;

            List<String> detail = new List<string>();
            detail.Add("Brightwave Championship");
            detail.Add("Dana Miller");
            detail.Add("Dana Miller");
            detail.Add("Brightwave Dream Build Play\nDana Miller\nRobin Vale");
            detail.Add("Dana Miller");
            detail.Add("Dana Miller\nRobin Vale");
            detail.Add("Sample Games Studio - portions Avatar code\nLee Parker - portions Track code");
            
            details = detail;
        }

        public override void Initialize()
        {
            LoadScene("Content\\CreditsScreen", mLayer);
            isUp = true;
            this.Header = mTexts.FindByName("Header");
            this.Detail = mTexts.FindByName("Text");
            Header.Visible = true;
            Header.DisplayText = headers[0];
            // Each entry starts nearly transparent and brightens at 3 alpha per second; Activity
            // then lowers this rate every frame.
            Header.Alpha = 0.15f;
            Header.AlphaRate = 3.0f;
            Header.Red = 0.0f;
            Header.Green = 1.0f;
            Header.Blue = 0.0f;

            Detail.Visible = true;
            Detail.DisplayText = details[0];
            Detail.Alpha = 0.15f;
            Detail.AlphaRate = 3.0f;
            Detail.NewLineDistance = 30;

            Detail.Font = LORDELIO.MyFonts.FindByName("Traktor");
            // Scale, spacing and line distance grow together so the text keeps its proportions;
            // NewLineDistance is set to 30 above and then multiplied to 45 here.
            Detail.Scale *= 1.5f;
            Detail.Spacing *= 1.5f;
            Detail.NewLineDistance *= 1.5f;
            Detail.VerticalAlignment = VerticalAlignment.Top;

            Header.Font = LORDELIO.MyFonts.FindByName("GingerMint");
            Header.Scale *= 2.5f;
            Header.Spacing *= 2.5f;

            // for some reason, the memory bloats as you enter
            // and exit screens. call the GC from here to try
            // and prevent this from happening
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Enter and Back both close the screen; the return only leaves this method, so the rest of
        /// Activity still runs that frame.
        /// </summary>
        void UpdateStates()
        {
            if (LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Enter, LORDELIO.Controller.Any))
            {
                ActivityIsOver();
                return;
            }

            if (LORDELIO.ControllerInput.IsEquivalentPressed(Keys.Back, LORDELIO.Controller.Any))
            {
                ActivityIsOver();
                return;
            }


        }

        private void ActivityIsOver()
        {
            // for some reason, the memory bloats as you enter
            // and exit screens. call the GC from here to try
            // and prevent this from happening
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
         
            IsActivityFinished = true;
            isUp = false;
        }

        /// <summary>
        /// The header's alpha rate drops by the frame's elapsed seconds and bottoms out at -0.25,
        /// and the detail text copies it. Starting at 3.0, the rate reaches 0 after 3 seconds and
        /// -0.25 after 3.25, after which both texts fade at 0.25 alpha per second until the
        /// header's alpha is 0.1 or less.
        /// </summary>
        public override void Activity(bool firstTimeCalled)
        {
            base.Activity(firstTimeCalled);
            UpdateStates();

            Header.AlphaRate = Header.AlphaRate - TimeManager.SecondDifference;
            if (Header.AlphaRate < -.25f)
                Header.AlphaRate = -.25f;

            Detail.AlphaRate = Header.AlphaRate;

            // this decides to when to change text
            // works good enough for now
            if (Header.Alpha <= .1f)
            {
                currentCredit = currentCredit + 1;
                // Wraps to the first entry after the seventh; resetting the alpha and rate below
                // starts the next fade-in.
                if (currentCredit == headers.Count)
                    currentCredit = 0;

                Header.Alpha = 0.15f;
                Header.AlphaRate = 3.0f;
                Header.DisplayText = headers[currentCredit];

                Detail.Alpha = 0.15f;
                Detail.AlphaRate = 3.0f;
                Detail.DisplayText = details[currentCredit];
            }
        }

        // this function will be called from the base class when the screen is being destroyed through ChangeScreen
        public override void Destroy()
        {
            base.Destroy();
 
        }
    }
}
