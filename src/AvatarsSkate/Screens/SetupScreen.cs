#if FRB_MDX
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using P16 = Microsoft.DirectX.Direct3D.Pool;
using T16 = Microsoft.DirectX.Direct3D.Texture;
#else
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using T16 = Microsoft.Xna.Framework.Graphics.Texture2D;
#endif

using System;
using System.Collections.Generic;
using System.Linq;
using FlatRedBall;
using FlatRedBall.Graphics;
using FlatRedBall.Input;
using FlatRedBall.Instructions;
using LORDELIO;

namespace Screens
{
    class gcSetupScreen : Screen
    {
        int _curSelectorIndex = 0;
        int curSelectorIndex
        {
            set
            {
                if (_curSelectorIndex != value)
                {
                    _curSelectorIndex = value;
                    MoveSelector();
                }
            }
            get
            {
                return _curSelectorIndex;
            }
        }

        float maxMenuY = 1000;
        float minMenuY = -1000;
        bool editing = false;
        bool nameChanged = false;
        Vector3 textMaxWidth;
        float timeToRepeat = 100;

        List<Vector3> menuItems = new List<Vector3>();
        int curP = 0;

        Sprite highlight;

        public gcSetupScreen()
            : base("gcSetupScreen")
        {
        }

        public override void Initialize()
        {
            this.LoadScene("Content\\gcStatisticsScreen", mLayer);
            
            Sprite mySprite = null;
            mySprite = this.mSprites.FindByName("background1");
            mySprite.ScaleX = SpriteManager.Camera.OrthogonalWidth / 2;
            mySprite.ScaleY = SpriteManager.Camera.OrthogonalHeight / 2;
            mySprite.Y = 0;
            mySprite.X = 0;
            mySprite.Z = -10;

            mTexts.FindByName("Title").DisplayText = GameData.title;
            mTexts.FindByName("TagLine").DisplayText = GameData.tagline;
            mTexts.FindByName("Status").DisplayText = "SETUP PLAYERS";
            mTexts.FindByName("Proceed").DisplayText = "START GAME";
            mTexts.FindByName("Upgrade").Visible = false;

            textMaxWidth = Vector3.Zero;
            Text t = mTexts.FindByName("Title");
            textMaxWidth.X = t.Scale * (t.DisplayText.Length+1);

            minMenuY = mTexts.FindByName("Proceed").Y;
            maxMenuY = mTexts.FindByName("Player1").Y;

            mTexts.FindByName("lblScore").DisplayText = "Player Type";
            mTexts.FindByName("lblFunds").DisplayText = "Color";
            mTexts.FindByName("lblDestroyed").DisplayText = "Ranking";

            mTexts.FindByName("Player1").DisplayText = GameData.Player[0].Name;
            mTexts.FindByName("Score1").DisplayText = GameData.Player[0].GetPlayerType(0);
            mTexts.FindByName("Funds1").DisplayText = GameData.Player[0].color.ToString();
            mTexts.FindByName("Destroyed1").DisplayText = GameData.Player[0].GetRanking(0);

            mTexts.FindByName("Player1").Red = GameData.Player[0].color.R;
            mTexts.FindByName("Player1").Green = GameData.Player[0].color.G;
            mTexts.FindByName("Player1").Blue = GameData.Player[0].color.B;

            mTexts.FindByName("Score1").Red = GameData.Player[0].color.R;
            mTexts.FindByName("Score1").Green = GameData.Player[0].color.G;
            mTexts.FindByName("Score1").Blue = GameData.Player[0].color.B;

            mTexts.FindByName("Funds1").Red = GameData.Player[0].color.R;
            mTexts.FindByName("Funds1").Green = GameData.Player[0].color.G;
            mTexts.FindByName("Funds1").Blue = GameData.Player[0].color.B;

            mTexts.FindByName("Destroyed1").Red = GameData.Player[0].color.R;
            mTexts.FindByName("Destroyed1").Green = GameData.Player[0].color.G;
            mTexts.FindByName("Destroyed1").Blue = GameData.Player[0].color.B;


            for (int i = 1; i < GameData.Player.Count; i++)
            {
                Text t1 = new Text();
                t1 = mTexts.FindByName("Player1").Clone();
                t1.Name = "Player" + (i + 1);

                t1.Red = GameData.Player[i].color.R;
                t1.Green = GameData.Player[i].color.G;
                t1.Blue = GameData.Player[i].color.B;

                t1.DisplayText = GameData.Player[i].Name;
                t1.Y -= GameData.menuLineSize * i;

                mTexts.Add(t1);
                TextManager.AddText(t1);

                if (GameData.gameType != GameType.Local)
                {
                    Sprite mySprite2 = SpriteManager.AddSprite("Content\\redball");
                    mySprite2.Name = "Ready" + (i + 1);
                    mySprite2.ScaleX = mySprite2.ScaleY = GameData.menuLineSize / 2;
                    mySprite2.X = t1.X-(GameData.menuLineSize*1.25f);
                    mySprite2.Y = t1.Y;
                    mySprite2.Z = -9;
                    this.mSprites.Add(mySprite2);
                }

                t1 = new Text();
                t1 = mTexts.FindByName("Score1").Clone();
                t1.Name = "Score" + (i + 1);

                t1.Red = GameData.Player[i].color.R;
                t1.Green = GameData.Player[i].color.G;
                t1.Blue = GameData.Player[i].color.B;

                t1.DisplayText = GameData.Player[i].GetPlayerType(0);
                t1.Y -= GameData.menuLineSize * i;

                mTexts.Add(t1);
                TextManager.AddText(t1);


                t1 = new Text();
                t1 = mTexts.FindByName("Funds1").Clone();
                t1.Name = "Funds" + (i + 1);

                t1.Red = GameData.Player[i].color.R;
                t1.Green = GameData.Player[i].color.G;
                t1.Blue = GameData.Player[i].color.B;

                t1.DisplayText = GameData.Player[i].color.ToString();
                t1.Y -= GameData.menuLineSize * i;

                mTexts.Add(t1);
                TextManager.AddText(t1);


                t1 = new Text();
                t1 = mTexts.FindByName("Destroyed1").Clone();
                t1.Name = "Destroyed" + (i + 1);

                t1.Red = GameData.Player[i].color.R;
                t1.Green = GameData.Player[i].color.G;
                t1.Blue = GameData.Player[i].color.B;

                t1.DisplayText = GameData.Player[i].GetRanking(0);
                t1.Y -= GameData.menuLineSize * i;

                mTexts.Add(t1);
                TextManager.AddText(t1);
            }

            GameData.console.Initialize();
            
            InitializeGameParameters();


            InitializeMenu();

            for (int i = 0; i < this.mTexts.Count; i++)
                this.mTexts[i].Font = MyFonts.FindByName("Arial");

            UpdateAllPlayers();

            base.Initialize();
        }

        private void InitializeGameParameters()
        {
            Text t1 = new Text();
            t1 = mTexts.FindByName("Player1").Clone();
            t1.Name = "Game Parameters";

            t1.Red = 1;
            t1.Green = 1;
            t1.Blue = 1;

            t1.DisplayText = "Game Parameters: ";
            t1.Y -= GameData.menuLineSize * 9;

            mTexts.Add(t1);
            TextManager.AddText(t1);

            t1.DisplayText += GameData.numRounds +" Rounds in "+ GameData.GetGameMode()+" mode";
        }

        private void InitializeMenu()
        {
            menuItems = new List<Vector3>();
            menuItems.Add(new Vector3(50, -200, 0));

            for (int i = 0; i < GameData.Player.Count; i++)
            {
                menuItems.Add(new Vector3(-250, mTexts.FindByName("Player1").Y - (GameData.menuLineSize * i), 0));
                menuItems.Add(new Vector3(-150, mTexts.FindByName("Player1").Y - (GameData.menuLineSize * i), 0));
                menuItems.Add(new Vector3(-50, mTexts.FindByName("Player1").Y - (GameData.menuLineSize * i), 0));
                menuItems.Add(new Vector3(50, mTexts.FindByName("Player1").Y - (GameData.menuLineSize * i), 0));
            }

            Sprite selector = mSprites.FindByName("selector");
            highlight = SpriteManager.AddSprite("Content\\highlight");
            highlight.Position = selector.Position;
            highlight.ScaleX = selector.ScaleX;
            highlight.ScaleY = selector.ScaleY;
            mSprites.Add(highlight);

            MoveSelector();
        }

        private void MoveSelector()
        {
            mSprites.FindByName("selector").Position = menuItems[curSelectorIndex];

            if (curSelectorIndex == 0)
            {
                UpdateHighlight(mSprites.FindByName("selector"), menuItems[curSelectorIndex]+textMaxWidth);
            }
            else if ((curSelectorIndex-1) % 4 == 3)
            {
                UpdateHighlight(mSprites.FindByName("selector"), menuItems[curSelectorIndex] + textMaxWidth);
                
            }
            else
            {
                UpdateHighlight(mSprites.FindByName("selector"), menuItems[curSelectorIndex + 1]);
            }
            
        }

        private void UpdateHighlight(Vector3 start, Vector3 finish)
        {
            highlight.Position = start + (finish - start) / 2;
            highlight.ScaleX = Math.Abs(start.X - finish.X) / 2;
        }

        private void UpdateHighlight(Sprite selector, Vector3 finish)
        {
            Vector3 start = selector.Position;
            start.Z -= 1;
            highlight.Position = start + (finish - start) / 2;
            highlight.ScaleX = Math.Abs(start.X - finish.X) / 2;
        }
        
        private Text GetTextItemAtMouse()
        {
            foreach (Text t in mTexts)
            {
            }
            return null;
        }

        private void AlignCurSelectorToMouse(Vector3 pos)
        {
            int selector = GetSelectorFromPosition(pos);
            if (selector != -1)
            {
                curSelectorIndex = selector;
                MoveSelector();
            }
        }

        private int GetSelectorFromPosition(Vector3 pos)
        {
            float minDis = 99999;
            int minIndex = -1;
            for (int i = 0; i < menuItems.Count; i++)
            {
                float dis = Vector3.Distance(pos, menuItems[i]);
                if (dis < minDis)
                {
                    minDis = dis;
                    minIndex = i;
                }
            }
            return minIndex;
        }

        private void ProcessMouse()
        {
            int mouseSelector = -1;
            Text t = GetTextItemAtMouse();
            if (t != null)
            {
                mouseSelector = GetSelectorFromPosition(t.Position);
            }
            

            if (mouseSelector != -1)
            {
                if (editing == false)
                {
                    //if the selector moves, finish editing first
                    curSelectorIndex = mouseSelector;
                    ProcessMenu();

                    //start editing after the selector has been set
                    EditingPlayer(curSelectorIndex-1, 1);
                }
                else
                {
                    //if the selector moves, finish editing first
                    if (menuItems[mouseSelector].Y == menuItems[curSelectorIndex].Y)
                    {
                        curSelectorIndex = mouseSelector;
                        EditingPlayer(curSelectorIndex - 1, 1);
                    }
                    else
                    {
                        ProcessMenu();

                        curSelectorIndex = mouseSelector;
                        //start editing after the selector has been set
                        ProcessMenu();

                        EditingPlayer(curSelectorIndex-1, 1);
                    }
                }
            }
            else//clicked away from the menu, go back
            {
                if (editing)
                {
                    ProcessMenu();
                }
            }
        }

        private void ProcessMenu()
        {
            if (editing == false)
            {
                switch (curSelectorIndex)
                {
                    case 0:
                        {
                            //start game option
                            switch (GameData.gameType)
                            {
                                case GameType.Local:
                                    ActivityIsOver();
                                    break;

                                case GameType.Host_Network:
                                    if (mTexts.FindByName("Proceed").DisplayText == "START GAME")
                                    {
                                        ActivityIsOver();
                                    }
                                    break;

                                case GameType.Join_Network:
                                case GameType.Observe_Network:
                                    if (mTexts.FindByName("Proceed").DisplayText.Contains("Ready"))
                                    {
                                        GameData.Player[GameData.myPlayer].status = PlayerStatus.Ready;
                                        NetworkFunctions.SendMessage(XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(GameData.Player[GameData.myPlayer], null, true)));

                                        UpdateAllPlayers();
                                    }
                                    break;
                            }


                            break;
                        }
                    default:
                        //player options
                        EditPlayer(curSelectorIndex-1);
                        break;
                }
            }
            else
            {
                //editing a player
                if (GameData.gameType != GameType.Local)
                {
                    //send change info
                    if (nameChanged)
                    {
                        NetworkFunctions.SendMessage(XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(GameData.Player[curP], null, true)));


                        if (GameData.gameType == GameType.Host_Network)
                        {
                            GameData.Player[curP].status = PlayerStatus.Ready;
                        }
                        else
                        {
                            GameData.Player[curP].status = PlayerStatus.Waiting_For_Host;
                        }
                        UpdateAllPlayers();
                    }
                }

                StopEditing(curSelectorIndex-1);
            }
        }

        private void NameChanges()
        {
            if (FlatRedBall.Input.InputManager.Keyboard.KeyDown(Microsoft.Xna.Framework.Input.Keys.Back) ||
                FlatRedBall.Input.InputManager.Keyboard.KeyDown(Microsoft.Xna.Framework.Input.Keys.Delete))
            {
                timeToRepeat -= TimeManager.SecondDifference * 1000;
                if (timeToRepeat <= 0)
                {
                    if (GameData.Player[curP].Name.Length > 0)
                    {
                        GameData.Player[curP].Name = GameData.Player[curP].Name.Remove(GameData.Player[curP].Name.Length - 1, 1);
                        nameChanged = true;
                    }
                    timeToRepeat = 100;
                }
            }
            else
            {
                string added = FlatRedBall.Input.InputManager.Keyboard.GetStringTyped();
                if (added.Length > 0)
                {
                    GameData.Player[curP].Name += added; 
                    nameChanged = true;
                }
            }
        
            mTexts.FindByName("Player" + (curP + 1)).DisplayText = GameData.Player[curP].Name + "_";
        }

        private void EditingPlayer(int csi, int moved)
        {
            switch (csi % 4)
            {
                case 0:
                    if (GameData.gameType != GameType.Host_Network ||
                        GameData.gameType == GameType.Host_Network && curP != 0)
                        NameChanges();
                    break;
                case 1:
                    if (moved != 0)
                    {
                        mTexts.FindByName("Score" + (curP + 1)).DisplayText = GameData.Player[curP].GetPlayerType(moved);
                        nameChanged = true;
                    }
                    break;
                case 2:
                    if (moved != 0)
                    {
                        mTexts.FindByName("Destroyed" + (curP + 1)).DisplayText = GameData.Player[curP].GetRanking(moved);
                        nameChanged = true;
                    }
                    break;
                case 3:
                    if (moved != 0)
                    {
                        //check if good color first
                        GCColor newColor = GetNextAvailableColor(curP, moved);
                        if (newColor != null)
                        {
                            GameData.Player[curP].color = newColor;
                            mTexts.FindByName("Funds" + (curP + 1)).DisplayText = newColor.ToString();

                            UpdateTextColor(curP);

                            nameChanged = true;
                        }

                    }
                    break;
            }
        }

        private void EditPlayer(int csi)
        {
            int p = (int)Math.Floor((double)csi / 4);
            curP = p;
            switch (GameData.gameType)
            {
                case GameType.Local:
                    if (csi % 4 == 0)
                        mTexts.FindByName("Player" + (p + 1)).DisplayText += "_";

                    editing = true;
                    break;

                case GameType.Host_Network:
                    if (GameData.myPlayer == curP ||
                        GameData.Player[curP].playerType == PlayerType.AI)
                    {
                        if (csi % 4 == 0)
                            mTexts.FindByName("Player" + (p + 1)).DisplayText += "_";

                        editing = true;
                    }
                    break;

                case GameType.Join_Network:
                    if (GameData.myPlayer == curP)
                    {
                        if (csi % 4 == 0)
                            mTexts.FindByName("Player" + (p + 1)).DisplayText += "_";

                        editing = true;
                    }
                    break;
            }
        }

        private void StopEditing(int csi)
        {
            int p = (int)Math.Floor((double)csi / 4);
            curP = -1;
            mTexts.FindByName("Player" + (p + 1)).DisplayText = GameData.Player[p].Name;

            editing = false;
            nameChanged = false;
            curSelectorIndex = p * 4 + 1;

            if (GameData.gameType != GameType.Local &&
                GameData.myPlayer == p)
            {
                NetworkFunctions.curUserName = GameData.Player[p].Name;
            }
        }

        private GCColor GetNextAvailableColor(int player, int moved)
        {
            //get currently used color, see if it is available, if not,
            //subtract 1 to get the next color
            int color = -1;
            for (int x = 0; x < GameData.GameColors.Count; x++)
            {
                if (GameData.Player[player].color.Equals(GameData.GameColors[x]))
                {
                    color = x;
                    break;
                }
            }

            if (color != -1)
            {
                bool goodColor = false;
                while (goodColor == false)
                {
                    color = (color - moved + GameData.GameColors.Count) % GameData.GameColors.Count;
                    if (color < 0)
                        color = GameData.GameColors.Count - 1;

                    bool colorTaken = false;
                    for (int i = 0; i < GameData.Player.Count; i++)
                    {
                        if (GameData.Player[i].color.Equals(GameData.GameColors[color]))
                        {
                            colorTaken = true;
                        }
                    }

                    if (colorTaken == false)
                    {
                        goodColor = true;
                        return GameData.GameColors[color];
                    }
                }
            }


            return null;
        }

        private void UpdateTextColor(int player)
        {
            GCColor col = GameData.Player[player].color;
            //update player colors

            Text t = mTexts.FindByName("Player" + (player + 1));
            t.Red = col.R;
            t.Green = col.G;
            t.Blue = col.B;

            t = mTexts.FindByName("Score" + (player + 1));

            t.Red = col.R;
            t.Green = col.G;
            t.Blue = col.B;

            t = mTexts.FindByName("Funds" + (player + 1));

            t.Red = col.R;
            t.Green = col.G;
            t.Blue = col.B;

            t = mTexts.FindByName("Destroyed" + (player + 1));

            t.Red = col.R;
            t.Green = col.G;
            t.Blue = col.B;
        }

        private void UpdateAllPlayers()
        {
            for (int i = 0; i < GameData.Player.Count; i++)
            {
                Text t = mTexts.FindByName("Player" + (i + 1));
                t.Red = GameData.Player[i].color.R;
                t.Green = GameData.Player[i].color.G;
                t.Blue = GameData.Player[i].color.B;

                t.DisplayText = GameData.Player[i].Name;


                t = mTexts.FindByName("Score" + (i + 1));

                t.Red = GameData.Player[i].color.R;
                t.Green = GameData.Player[i].color.G;
                t.Blue = GameData.Player[i].color.B;

                t.DisplayText = GameData.Player[i].GetPlayerType(0);

                t = mTexts.FindByName("Funds" + (i + 1));

                t.Red = GameData.Player[i].color.R;
                t.Green = GameData.Player[i].color.G;
                t.Blue = GameData.Player[i].color.B;

                t.DisplayText = GameData.Player[i].color.ToString();

                t = mTexts.FindByName("Destroyed" + (i + 1));

                t.Red = GameData.Player[i].color.R;
                t.Green = GameData.Player[i].color.G;
                t.Blue = GameData.Player[i].color.B;

                t.DisplayText = GameData.Player[i].GetRanking(0);

                if(i!=0 && GameData.gameType != GameType.Local)
                {
                    if (NetworkFunctions.networkStatus == NetworkStatus.Host_Setting_up_Level && GameData.gameType != GameType.Host_Network)
                    {
                        GameData.Player[i].status = PlayerStatus.Ready;
                    }

                    Sprite s = mSprites.FindByName("Ready"+(i+1));

                    if (GameData.Player[i].status == PlayerStatus.Ready ||
                        GameData.Player[i].playerType == PlayerType.AI)
                    {
                        s.ColorOperation = FlatRedBall.Graphics.ColorOperation.ColorTextureAlpha;

                        s.Red = 0;
                        s.Green = 1;
                        s.Blue = 0;
                    }
                    else
                    {
                        s.ColorOperation = FlatRedBall.Graphics.ColorOperation.ColorTextureAlpha;

                        s.Red = 1;
                        s.Green = 1;
                        s.Blue = 1;
                    }
                }
            }

            UpdateProceed();
        }

        private void UpdateProceed()
        {
            switch (GameData.gameType)
            {
                case GameType.Local:
                    mTexts.FindByName("Proceed").DisplayText = "START GAME";
                    break;

                case GameType.Host_Network:
                    mTexts.FindByName("Proceed").DisplayText = "START GAME";
                    for (int i = 1; i < GameData.Player.Count; i++)
                    {
                        if (GameData.Player[i].status != PlayerStatus.Ready)
                        {
                            mTexts.FindByName("Proceed").DisplayText = "Waiting for Players";
                        }
                    }
                    break;

                case GameType.Join_Network:
                case GameType.Observe_Network:
                    //are they done connecting yet for joining players?
                    if (GameData.myPlayer != -1)
                    {
                        if (GameData.Player[GameData.myPlayer].status == PlayerStatus.Waiting_For_Players || GameData.Player[GameData.myPlayer].status == PlayerStatus.Unknown)
                        {//you aren't ready yet, let's get ready
                            mTexts.FindByName("Proceed").DisplayText = "Ready";
                        }
                        else if (GameData.Player[GameData.myPlayer].status == PlayerStatus.Ready)
                        {
                            //you are ready and need to wait
                            if (NetworkFunctions.networkStatus == NetworkStatus.Host_Setting_up_Level)
                            {
                                mTexts.FindByName("Proceed").DisplayText = "Loading Game...";
                            }
                            else
                            {
                                mTexts.FindByName("Proceed").DisplayText = "Getting Game Info...";
                            }
                        }
                    }
                    break;
            }
        }

        private void PrepareForHostingFirstLevel()
        {
            //transfer status of host players to other players
            for (int i = 0; i < GameData.Player.Count; i++)
            {
                NetworkFunctions.SendMessage(XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(GameData.Player[i], null, true)));

            }

            PrepareForHostingNextLevel();
        }

        private void PrepareForHostingNextLevel()
        {
            //create game room for future joiners
            if (NetworkFunctions.LastMessage != 0)
                GameData.gameInProgress = NetworkFunctions.LastMessage;

            NetworkFunctions.UpdateGameRoom(GameData.gameInProgress, false);

            //host command to start game
            JoinRequest j = new JoinRequest(NetworkFunctions.curUserName, GameData.gamePass, "Start");
            NetworkFunctions.SendMessage(XmlFunctions.base64Encode(XmlFunctions.XmlSerialize(j, null, true)));


            NetworkFunctions.networkStatus = NetworkStatus.Host_Setting_up_Level;
        }

        private void EndOfGameForHost()
        {
        }

        private void ActivityIsOver()
        {
            switch (GameData.status)
            {
                case LORDELIO.GameStatus.PlayerSetup:
                    GameData.status = LORDELIO.GameStatus.LoadingRound;
                    NextScreen = "Screens.MatterhornScreen";
                    Competition.MakeRandomCompetition(GameData.numRounds, GameData.Difficulty, GameData.Venue, GameData.MinLaps, GameData.MaxLaps);
                    for (int i = 0; i < GameData.Player.Count; i++)
                    {
                        GameData.Player[i].LoadAvatar(SpriteManager.Camera, false, i);
                        GameData.Player[i].avatar.LoadAttributes(GameData.Player[i].ranking, true, GameData.Player[i].playerType);
                    }

                    if (GameData.gameType == GameType.Host_Network)
                    {
                        PrepareForHostingFirstLevel();
                    }
                    
                    GameData.CurrentMenu = "Main";
                    break;
                
                case LORDELIO.GameStatus.BetweenRounds:
                    GameData.status = LORDELIO.GameStatus.LoadingRound;
                    NextScreen = "Screens.MatterhornScreen";

                    if (GameData.gameType == GameType.Host_Network)
                    {
                        PrepareForHostingNextLevel();
                    }

                    GameData.CurrentMenu = "Main";
                    break;

                case LORDELIO.GameStatus.EndOfGame:
                    GameData.status = LORDELIO.GameStatus.Loading;
                    GameData.CurrentMenu = "Main";
                    NextScreen = "Screens.gcMenuScreen";

                    if (GameData.gameType == GameType.Host_Network)
                    {
                        EndOfGameForHost();
                    }
                    break;
            }


            GameData.SortPlayers = PlayerSort.None;

            IsActivityFinished = true;
                NextScreen = NextScreen;
        }

        private void BackOneScreen()
        {
            //shut down network game
            if (GameData.gameType != GameType.Local)
            {
                NetworkFunctions.ResetNetworkInfo(true);
            }
            
            LORDELIO.GameData.ResetInfo();
            IsActivityFinished = true;
            NextScreen = "Screens.gcMenuScreen";
            NextScreen = NextScreen;
        }

        public override void Activity(bool firstTimeCalled)
        {
            // what the room's other players sent
            int lastMessage = NetworkFunctions.LastMessage;
            NetworkFunctions.Activity();
            if (lastMessage != NetworkFunctions.LastMessage)
            {
                UpdateAllPlayers();
            }

            bool processingGamePad = false;
            if (Guide.IsVisible || GuideState.wasVisible)
            {
                processingGamePad = true;
            }
            else
            {
                bool forceGuideRerun = false;
                if (GuideState.curGuide == GuideScreen.ShowSignIn ||
                    GuideState.curGuide == GuideScreen.Unknown)
                {
                    //lock down any controllers that don't have active players
                    List<string> signedInPlayers = new List<string>();
                    for (int i = 0; i < 4; i++)
                    {
                        try
                        {
                            SignedInGamer sig = Gamer.SignedInGamers[i];

                            if (sig != null)
                                signedInPlayers.Add(sig.Gamertag);
                        }
                        catch
                        {
                            //do nothing, we already covered this situation
                        }
                    }

                    //cycle through all the players, those that are sign-able and are
                    //not showing up on the controller menu, boot out of menu
                    for (int i = 0; i < GameData.Player.Count; i++)
                    {
                        if (GameData.Player[i].assignedIndex)
                        {
                            bool isInGame = false;
                            //is this player still signed in?
                            for (int x = 0; x < signedInPlayers.Count; x++)
                            {
                                if (GameData.Player[i].Name == signedInPlayers[x])
                                {
                                    isInGame = true;
                                }
                            }

                            //if they are not in game, kick them out!
                            if (!isInGame)
                            {
                                if (i == 0)
                                {
                                    BackOneScreen();
                                }
                                else
                                {
                                    GameData.Player[i].Name = "Player" + (i + 1);

                                    GameData.Player[i].playerType = PlayerType.AI;
                                    GameData.Player[i].assignedIndex = false;

                                    if (ControllerInput.usedControllers.Contains((int)GameData.Player[i].pIndex))
                                    {
                                        ControllerInput.usedControllers.Remove((int)GameData.Player[i].pIndex);
                                    }

                                    UpdateAllPlayers();
                                }
                            }
                        }
                    }

                    if (GameData.usingController)
                    {
                        SignedInGamer sig = null;
                        for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                        {
                            //can't just grab at index because controllers don't need to be in order
                            if (Gamer.SignedInGamers[i].PlayerIndex == GameData.controllingPlayer)
                                sig = Gamer.SignedInGamers[i];
                        }

                        if (sig != null)
                        {
                            GameData.Player[0].Name = sig.Gamertag;
                            GameData.Player[0].pIndex = sig.PlayerIndex;
                            GameData.Player[0].assignedIndex = true;

                            if (!ControllerInput.usedControllers.Contains((int)GameData.Player[0].pIndex))
                            {
                                ControllerInput.usedControllers.Add((int)GameData.Player[0].pIndex);
                            }

                            UpdateAllPlayers();
                        }
                    }

                    if (GuideState.curGuide == GuideScreen.ShowSignIn)
                    {
                        if (GuideState.lastChange != "gcMenuScreen")
                            forceGuideRerun = true;

                        GuideState.ClearGuideScreen(GuideScreen.ShowSignIn);
                    }
                    else
                    {
                        forceGuideRerun = false;
                        GuideState.ClearGuideScreen(GuideScreen.Unknown);
                    }
                }

                //check to see if our controllers have changed
                for (int i = 0; i < 4; i++)
                {
                    if (FlatRedBall.Input.InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Back))
                    {
                        //don't let anyone with a gamertag get control of start button!
                        //only first player should pass, or start will not work
                        if (i != (int)GameData.controllingPlayer)
                            processingGamePad = true;

                        //if the index value that sent the back button is
                        //assigned to a character send them back to the menu
                        for (int x = 0; x < GameData.Player.Count; x++)
                        {
                            if (GameData.Player[x].assignedIndex &&
                                i == (int)GameData.Player[x].pIndex)
                            {
                                GameData.Player[x].Name = "Player" + (x + 1);
                                GameData.Player[x].playerType = PlayerType.AI;
                                GameData.Player[x].assignedIndex = false;

                                if (ControllerInput.usedControllers.Contains((int)GameData.Player[x].pIndex))
                                {
                                    ControllerInput.usedControllers.Remove((int)GameData.Player[x].pIndex);
                                }

                                UpdateAllPlayers();
                                break;
                            }
                        }
                    }
                    if (FlatRedBall.Input.InputManager.Xbox360GamePads[i].ButtonPushed(Xbox360GamePad.Button.Start) ||
                        forceGuideRerun)
                    {
                        processingGamePad = true;
                        bool foundPlayer = false;
                        //was this an existing player?
                        for (int x = 0; x < GameData.Player.Count; x++)
                        {
                            if (GameData.Player[x].assignedIndex &&
                                i == (int)GameData.Player[x].pIndex)
                            {
                                foundPlayer = true;
                            }
                        }

                        if (!foundPlayer)
                        {
                            //start looking for empty playerstatus to plug in new player
                            for (int x = 0; x < GameData.Player.Count; x++)
                            {
                                if (!GameData.Player[x].assignedIndex)
                                {
                                    try
                                    {
                                        SignedInGamer sig = null;
                                        for (int s = 0; s < Gamer.SignedInGamers.Count; s++)
                                        {
                                            //can't just grab at index because controllers don't need to be in order
                                            if ((int)Gamer.SignedInGamers[s].PlayerIndex == i)
                                                sig = Gamer.SignedInGamers[s];
                                        }

                                        if (sig != null)
                                        {
                                            GameData.Player[x].Name = sig.Gamertag;
                                            GameData.Player[x].playerType = PlayerType.Local;
                                            GameData.Player[x].pIndex = sig.PlayerIndex;

                                            GameData.Player[x].assignedIndex = true;

                                            if (!ControllerInput.usedControllers.Contains((int)GameData.Player[x].pIndex))
                                            {
                                                ControllerInput.usedControllers.Add((int)GameData.Player[x].pIndex);
                                            }

                                            UpdateAllPlayers();
                                        }
                                        else if (!forceGuideRerun)
                                        {
                                            GuideState.RunGuideScreen(GuideScreen.ShowSignIn, Controller.None);
                                        }
                                    }
                                    catch
                                    {
                                        if (!forceGuideRerun)
                                        {
                                            GuideState.RunGuideScreen(GuideScreen.ShowSignIn, Controller.None);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            //the if is to check for new controllers plugged in,
            //without this new players can't press start to join!
            if (!processingGamePad)
            {
                //move cursor down
                if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Down) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Down, GameData.controllingPlayer))
                {
                    if (editing)
                    {
                        if ((curSelectorIndex - 1) % 4 == 0)
                            ProcessMenu();
                        else
                            EditingPlayer(curSelectorIndex - 1, 1);
                    }

                    if (!editing)
                    {
                        if (curSelectorIndex + 4 >= menuItems.Count)
                            curSelectorIndex = 0;
                        else if (curSelectorIndex == 0)
                            curSelectorIndex = 1;
                        else
                            curSelectorIndex += 4;

                        if ((curSelectorIndex - 1) % 4 == 0)
                            ProcessMenu();
                    }
                }
                //move cursor right
                else if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Right) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Right, GameData.controllingPlayer))
                {
                    if (editing)
                    {
                        if (curSelectorIndex % 4 == 0)//done
                        {
                            curSelectorIndex -= 3;
                        }
                        else//running through
                        {
                            curSelectorIndex += 1;
                            mTexts.FindByName("Player" + (curP + 1)).DisplayText = GameData.Player[curP].Name;
                        }
                    }
                }
                //move cursor up
                else if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Up) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Up, GameData.controllingPlayer))
                {
                    if (editing)
                    {
                        if ((curSelectorIndex - 1) % 4 == 0)
                            ProcessMenu();
                        else
                            EditingPlayer(curSelectorIndex - 1, -1);
                    }

                    if (!editing)
                    {
                        if (curSelectorIndex <= 0)
                            curSelectorIndex = menuItems.Count-4;
                        else if (curSelectorIndex == 1)
                            curSelectorIndex = 0;
                        else
                            curSelectorIndex -= 4;

                        if ((curSelectorIndex - 1) % 4 == 0)
                            ProcessMenu();
                    }
                }
                else if (FlatRedBall.Input.InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Left) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Left, GameData.controllingPlayer))
                {
                    if (editing)
                    {
                        if (curSelectorIndex % 4 == 1)//done
                        {
                            curSelectorIndex += 3;
                            mTexts.FindByName("Player" + (curP + 1)).DisplayText = GameData.Player[curP].Name;
                        }
                        else//running through
                        {
                            curSelectorIndex -= 1;
                            
                        }
                    }
                }
                else if (InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Enter) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Enter, GameData.controllingPlayer))
                {
                    ProcessMenu();
                }
                else if (editing)
                {
                    EditingPlayer(curSelectorIndex - 1, 0);
                }

                if (InputManager.Keyboard.KeyPushed(Microsoft.Xna.Framework.Input.Keys.Escape) ||
                    ControllerInput.IsEquivalentPressed(Microsoft.Xna.Framework.Input.Keys.Escape, GameData.controllingPlayer))
                {
                    BackOneScreen();
                }
            }

            base.Activity(firstTimeCalled);
        }

        public override void Destroy()
        {
            GameData.console.DeInitialize();
            base.Destroy();
        }
    }
}
