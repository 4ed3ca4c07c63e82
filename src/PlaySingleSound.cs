/*
 * Starts clip playback through one shared OneSound per clip, and each spawned object destroys
 * itself once its AudioSource clip has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlaySingleSound : MonoBehaviour {
    private float SoundStart;
    private static Dictionary<AudioClip, OneSound> Sounds = new Dictionary<AudioClip, OneSound>();
    public OneSound MySound;

    public static void SpawnSound(AudioClip clip, float volume = 1f)
    {
        if (clip != null)
        {
            if (!Sounds.ContainsKey(clip))
            {
                Sounds.Add(clip, new OneSound(clip, volume));
            }
            Sounds[clip].PlayAnother();
        }
    }

    private void Update()
    {
        // The start time is taken on the first Update after MySound is set.
        if (SoundStart == 0 && MySound != null)
        {
            SoundStart = Time.realtimeSinceStartup;
        }

        if (GetComponent<AudioSource>() != null && Time.realtimeSinceStartup - SoundStart > GetComponent<AudioSource>().clip.length)
        {
            // Lowers the shared count for this clip before the object is removed.
            MySound.ActuallyPlaying--;

            GameObject.Destroy(this.gameObject);
        }
    }
}
