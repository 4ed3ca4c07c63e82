/*
 * Maps each sound Type to a set of clips with volumes, loaded from Resources when the class is
 * first used, and plays one at random through PlaySingleSound.SpawnSound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager
{
    public class SoundEntry
    {
        public readonly AudioClip AudioClip;
        public readonly float Volume;
        public SoundEntry(AudioClip ac, float volume = 1)
        {
            this.AudioClip = ac;
            this.Volume = volume;
        }
    }

    public enum Type {
			Click
		}

    public static Dictionary<Type, List<SoundEntry>> Sounds = new Dictionary<Type, List<SoundEntry>> {
			{Type.Click, new List<SoundEntry>{
					new SoundEntry(Resources.Load<AudioClip>("sounds/paper1"), 0.1f),
					new SoundEntry(Resources.Load<AudioClip>("sounds/paper2"), 0.1f),
					new SoundEntry(Resources.Load<AudioClip>("sounds/paper3"), 0.1f),
					new SoundEntry(Resources.Load<AudioClip>("sounds/paper4"), 0.1f),
					new SoundEntry(Resources.Load<AudioClip>("sounds/paper5"), 0.1f),
				}
			},
		};

    internal static void Play(Type sound)
    {
        var seList = Sounds[sound];
        var se = seList.Random();

        PlaySingleSound.SpawnSound(se.AudioClip, se.Volume);
    }
}

public static class ListExtension {
    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so the index runs from
    /// 0 to Count - 1; five click clips give indices 0 to 4.
    /// </summary>
    public static T Random<T>(this List<T> l) {
        return l[UnityEngine.Random.Range(0, l.Count)];
    }
}
