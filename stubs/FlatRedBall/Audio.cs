// Stand-in for the FlatRedBall engine (not available): FlatRedBall.Audio. Sounds are silent.
namespace FlatRedBall.Audio
{
    public class Sound
    {
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void StopAsAuthored()
        {
        }

        public void StopImmediately()
        {
        }
    }

    public static class AudioManager
    {
        public static Sound GetSound(string cueName)
        {
            return new Sound();
        }
    }
}
