using UnityEngine;

public class SoundAction : DoAction
{
    [SerializeField]
    private AudioClip sound;

    /// <summary>
    /// Plays the same clip on enter and on exit, for whichever flags are set.
    /// </summary>
    protected override void OnTriggerEnter()
    {
        LorviRio.SoundService.Play(sound);
    }

    protected override void OnTriggerExit()
    {
        LorviRio.SoundService.Play(sound);
    }
}
