/*
 * After Prepare, fades the sibling AudioSource over two seconds, up to the given volume when
 * enabled or down from 1 to 0 otherwise, then removes this component.
 */
using UnityEngine;

public class SlowlyMuteAudioSource : MonoBehaviour {

    private float StartTime;
    private float DeltaTime;
    private bool Enable;
    private float Volume;

	// Update is called once per frame
	void Update () {
        // Destroy takes effect after this frame, so the clamped end volume below is still applied
        // once.
        if (Time.time > StartTime + DeltaTime) {
            Destroy(this);
        }
        float volume = Mathf.Clamp01((Time.time - StartTime) / DeltaTime);
        if (!Enable) {
            volume = 1 - volume;
        }
        GetComponent<AudioSource>().volume = volume * (Enable ? Volume : 1);
    }

    internal void Prepare(bool enable, float volume) {
        this.StartTime = Time.time;
        this.DeltaTime = 2f;
        this.Enable = enable;
        this.Volume = volume;
    }
}
