namespace LORDELIO
{
    // The network lobby's functions (the lobby is not in the build yet): only what the offline screens call.
    public static class NetworkFunctions
    {
        // the local player's lobby name and the game's id sent with a room
        public static string curUserName = "";
        public const string GameName = "AvatarsSkate";

        // forgets the network game; offline there is nothing to forget
        public static void ResetNetworkInfo(bool clearAll)
        {
        }
    }
}
