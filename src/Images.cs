using UnityEngine;

/// <summary>
/// Read through Game.Images with GetComponent, so it must sit on the Game object.
/// </summary>
public class Images : MonoBehaviour
{
    public Sprite Understanding;
    public Sprite Arrow;
}
