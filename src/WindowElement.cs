using UnityEngine;

/// <summary>
/// Child lookups by name, forwarded to the GameObject extension helpers.
/// </summary>
public class WindowElement : MonoBehaviour {

    private GameObject GetElementByName(string name)
    {
        return gameObject.GetElementByName(name);
    }
    private T GetElementByName<T>(string name) where T : Component
    {
        return gameObject.GetElementByName<T>(name);
    }
}
