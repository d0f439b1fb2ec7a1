// Stand-in for the FlatRedBall engine (not available): the scenes. Engine scene files are not written; each scene a
// screen loads answers blank placeholder sprites and texts with exactly the names that screen's code looks up, placed
// where its code needs them. Menu scenes are in pixels (the screens use UsePixelCoordinates on a 1280 x 720 view, the
// origin in the middle, Y up); the race scenes' sprites are placed by the screens' own code.
using FlatRedBall.Graphics;
using FlatRedBall.Math;

namespace FlatRedBall
{
    public static class SceneTable
    {
        const HorizontalAlignment Center = HorizontalAlignment.Center;

        // creates the scene's placeholders under the managers on the layer and adds them to the two lists
        public static void Load(string sceneName, Layer layer, SpriteList sprites, PositionedObjectList<Text> texts)
        {
            void S(string name, float x, float y, float scaleX, float scaleY, bool visible = true)
            {
                Sprite sprite = new Sprite { Name = name, X = x, Y = y, ScaleX = scaleX, ScaleY = scaleY, Visible = visible };
                sprite.Texture = FlatRedBallServices.BlankTexture;
                SpriteManager.AddToLayer(sprite, layer);
                sprites.Add(sprite);
            }

            void T(string name, float x, float y, float scale, string text = null, HorizontalAlignment alignment = HorizontalAlignment.Left)
            {
                Text placeholder = new Text { Name = name, X = x, Y = y, DisplayText = text ?? name, HorizontalAlignment = alignment };
                placeholder.Scale = placeholder.Spacing = scale;
                placeholder.NewLineDistance = scale * 1.5f;
                TextManager.AddText(placeholder, layer);
                texts.Add(placeholder);
            }

            switch (sceneName)
            {
                // menu rows are Menu.Y - 50 i (whole numbers); the selector starts on the first row; Title and TagLine
                // sit above the rows, so no other text shares a row's Y
                case @"Content\gcMenuScreen":
                case @"Content\gcNetworkScreen":
                    S("background1", 0, 0, 640, 360);
                    S("selector", -70, 100, 16, 16);
                    if (sceneName == @"Content\gcMenuScreen")
                    {
                        S("help1", 0, 0, 640, 360, false);
                        S("help2", 0, 0, 640, 360, false);
                        S("helpBack", 0, 0, 640, 360, false);
                    }
                    T("Title", 0, 200, 24, null, Center);
                    T("TagLine", 0, 175, 14, null, Center);
                    T("Menu", -50, 100, 12);
                    break;

                // player 1's column (only its names hold a "1"): the code clones it 158 (+50) pixels to the right for
                // players 2-4, over the avatars; players 5-8 and 9-12 are listed down from Player5/Score5, Player9/Score9
                case @"Content\gcStatisticsAvatarScreen":
                    S("background", 0, 0, 640, 360);
                    S("highlightC", 265, 185, 115, 85);
                    S("highlightD", 495, 185, 115, 85);
                    S("xboxcontrollerback", -265, -335, 12, 12);
                    S("xboxcontrollerbuttonx", 55, -335, 12, 12);
                    S("xboxcontrollerbuttony", 355, -335, 12, 12);
                    T("Title", 0, 330, 24, null, Center);
                    T("Status", 0, 300, 18, null, Center);
                    T("Proceed", -560, -335, 14);
                    T("Upgrade", -240, -335, 14);
                    T("Difficulty", 80, -335, 14);
                    T("Edit", 380, -335, 14);
                    T("Start2", -302, 0, 14, "Press START", Center);
                    T("Start3", -94, 0, 14, "Press START", Center);
                    T("Start4", 64, 0, 14, "Press START", Center);
                    T("Player1", -460, 150, 14, null, Center);
                    T("Ranking1", -460, 125, 12, "", Center);
                    string[] abilities = { "Abilities", "Speed", "Accelerate", "Endurance", "Cornering", "Sprint", "Jump", "Throw", "Available" };
                    for (int i = 0; i < abilities.Length; i++)
                    {
                        T("lbl" + abilities[i] + "1", -530, -100 - 25 * i, 12, abilities[i] + ": ");
                        if (i > 0)
                        {
                            T(abilities[i] + "1", -400, -100 - 25 * i, 12, "00");
                        }
                    }
                    T("Player5", 200, 250, 12);
                    T("Score5", 330, 250, 12);
                    T("Player9", 430, 250, 12);
                    T("Score9", 560, 250, 12);
                    break;

                // the rows are clones of Player1/Score1/Funds1/Destroyed1 at Y - 50 i
                case @"Content\gcStatisticsScreen":
                    S("background1", 0, 0, 640, 360);
                    S("selector", -330, 100, 16, 16);
                    T("Title", 0, 300, 24, null, Center);
                    T("TagLine", 0, 275, 14, null, Center);
                    T("Status", 0, 230, 18, null, Center);
                    T("lblScore", 100, 140, 12);
                    T("lblFunds", 250, 140, 12);
                    T("lblDestroyed", 400, 140, 12);
                    T("Player1", -300, 100, 12);
                    T("Score1", 100, 100, 12, "0");
                    T("Funds1", 250, 100, 12, "0");
                    T("Destroyed1", 400, 100, 12, "0");
                    T("Proceed", -300, -250, 12);
                    T("Upgrade", -300, -300, 12);
                    break;

                case @"Content\gcHelpScreen":
                    S("background1", 0, 0, 640, 360);
                    T("Title", 0, 300, 24, null, Center);
                    T("TagLine", 0, 275, 14, null, Center);
                    T("Status", 0, 230, 18, null, Center);
                    T("Proceed", 0, -300, 14, null, Center);
                    break;

                case @"Content\CreditsScreen":
                    T("Header", 0, 120, 14, "", Center);
                    T("Text", 0, 60, 14, "", Center);
                    break;

                // world units; the race and the editor place these themselves
                case @"Content\MatterhornScreen":
                case @"Content\FijiScreen":
                    S("oldspiceL", 0, 0, 1, 1);
                    S("oldspiceR", 0, 0, 1, 1);
                    S("start1", 0, 0, 1, 1);
                    S("ground", 0, 0, 1, 1);
                    break;

                // the editor's read-outs, top left of its HUD camera (pixels)
                case @"Content\TrackEditorScene":
                    T("TrackInfoNumber", -620, 330, 12, "00");
                    T("TrackInfoName", -570, 330, 12, "");
                    T("TrackPointsNumber", -620, 305, 12, "00");
                    T("TrackPointsExtended", -620, 280, 12, "00");
                    T("TrackDistanceTotal", -620, 255, 12, "0");
                    T("SelectedPoint", -620, 220, 12, "00");
                    T("SelectedPosition", -620, 195, 12, "");
                    T("WidthNumber", -620, 170, 12, "");
                    T("WidthRatio", -620, 145, 12, "");
                    break;

                // Content\TrackEditorMenu holds nothing the code looks up; unknown scenes hold nothing either
                default:
                    break;
            }
        }
    }
}
