// Stand-in for XNA's Xbox Live profiles (Microsoft.Xna.Framework.GamerServices): local profiles signed in by
// Guide.ShowSignIn; no gamer pictures.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class Gamer
    {
        // the signed-in local profiles; empty at start
        public static readonly List<SignedInGamer> SignedInGamers = new List<SignedInGamer>();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; private set; }
        public AvatarDescription Avatar { get; private set; }

        public SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Avatar = AvatarDescription.CreateRandom();
        }

        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }
    }

    public class GamerProfile
    {
        // profiles have no picture
        public Texture2D GamerPicture
        {
            get { return null; }
        }
    }
}
