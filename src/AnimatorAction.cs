using LorviRio;
using UnityEngine;

public class AnimatorAction : DoAction
{
    [SerializeField]
    private string boolName;

    /// <summary>
    /// Needs an Animator on this same object. The bool is set on enter and cleared on exit.
    /// </summary>
    protected override void OnTriggerEnter()
    {
        GetComponent<Animator>().SetBool(boolName, true);
    }

    protected override void OnTriggerExit()
    {
        GetComponent<Animator>().SetBool(boolName, false);
    }
}
