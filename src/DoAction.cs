using UnityEngine;

public abstract class DoAction : MonoBehaviour
{
    [SerializeField]
    private Trigger trigger;
    [SerializeField]
    private bool onTriggerEnter;
    [SerializeField]
    private bool onTriggerExit;

    protected abstract void OnTriggerEnter();
    protected abstract void OnTriggerExit();

    /// <summary>
    /// Subscribes in Awake. The flags are read when the event fires, so changing them later in the
    /// Inspector still takes effect.
    /// </summary>
    private void Awake()
    {
        trigger.onTriggerEnter += () => {
            if (onTriggerEnter)
            {
                OnTriggerEnter();
            }
        };
        trigger.onTriggerExit += () =>
        {
            if (onTriggerExit)
            {
                OnTriggerExit();
            }
        };
    }
}
