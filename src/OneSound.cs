using UnityEngine;

/// <summary>
/// One clip at one volume; every PlayAnother plays it once more on an object of its own.
/// </summary>
public class OneSound
{
    private readonly AudioClip Clip;
    private readonly float Volume;
    public int ActuallyPlaying;

    public OneSound(AudioClip clip, float volume)
    {
        Clip = clip;
        Volume = volume;
    }

    public void PlayAnother()
    {
        var soundObject = new GameObject("Sound " + Clip.name);
        var audioSource = soundObject.AddComponent<AudioSource>();
        audioSource.clip = Clip;
        audioSource.volume = Volume;
        // PlaySingleSound lowers the count and destroys the object once the clip has played.
        soundObject.AddComponent<PlaySingleSound>().MySound = this;
        audioSource.Play();
        ActuallyPlaying++;
    }
}
