/*
 * Fixed set of swipe results, each with a display name and a flag telling Popup whether the
 * selected element handles it; ToLeft and Cancelled are not passed to that element.
 */
using UnityEngine;

public class Gesture
{
    public readonly string Name;
    public readonly bool ElementShouldHandle;
    private Gesture(string name, bool isMove)
    {
        this.Name = name;
        this.ElementShouldHandle = isMove;
    }
    public override string ToString()
	{
		return Name;
	}

    public static readonly Gesture Cancelled = new Gesture("cancelled", false);
    public static readonly Gesture ToUp = new Gesture("to up", true);
    public static readonly Gesture ToDown = new Gesture("to down", true);
    public static readonly Gesture ToRight = new Gesture("to right", true);
    public static readonly Gesture ToLeft = new Gesture("to left", false);
}
