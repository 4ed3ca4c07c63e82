using UnityEngine;

namespace LorviRio
{
    public static class SoundService
    {
        public static void Play(AudioClip clip)
        {
            // SpawnSound does all the playing; no volume is chosen here.
            PlaySingleSound.SpawnSound(clip);
        }
    }
}
