using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Instantiates the prefab as an active child of parent and returns it.
    /// </summary>
    public static GameObject AddChildFromPrefab(this GameObject parent, GameObject prefab, bool worldPositionStays)
    {
        var child = Object.Instantiate(prefab);
        child.transform.SetParent(parent.transform, worldPositionStays);
        child.SetActive(true);
        return child;
    }

    /// <summary>
    /// The first descendant with that name, active or not; null when there is none.
    /// </summary>
    public static GameObject GetElementByName(this GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            var found = child.name == name ? child.gameObject : child.gameObject.GetElementByName(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static T GetElementByName<T>(this GameObject parent, string name) where T : Component
    {
        return parent.GetElementByName(name).GetComponent<T>();
    }
}

public static class RectTransformExtensions
{
    public static void SetHeight(this RectTransform rectTransform, float height)
    {
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);
    }
}
