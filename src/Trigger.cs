using System;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class Trigger : MonoBehaviour
{

    public Action onTriggerEnter;
    public Action onTriggerExit;

    /// <summary>
    /// Fails at startup, because Unity sends OnTriggerEnter/Exit only to colliders marked
    /// isTrigger.
    /// </summary>
    void Awake()
    {
        if (!GetComponent<Collider>().isTrigger)
        {
            throw new Exception("Collider attached to trigger must have isTrigger selected.");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        onTriggerEnter.SafeInvoke();
    }
    private void OnTriggerExit(Collider other)
    {
        onTriggerExit.SafeInvoke();
    }
}
