using System;
using UnityEngine;

/// <summary>
/// Watches the keyboard for the cheat sequence (the version followed by the build number) and runs
/// the callbacks once it is typed.
/// </summary>
public class DeveloperMode : MonoBehaviour
{
    private string CheatSequence;
    private string Typed = "";
    private Action OnActivated;

    public void InitCheatSequence(string version, int buildNumber)
    {
        CheatSequence = version + buildNumber;
        Typed = "";
    }

    public void AddOnActivatedCallback(Action callback)
    {
        OnActivated += callback;
    }

    void Update()
    {
        Typed += Input.inputString;
        if (CheatSequence != null && Typed.EndsWith(CheatSequence))
        {
            Typed = "";
            OnActivated.SafeInvoke();
        }
    }
}
