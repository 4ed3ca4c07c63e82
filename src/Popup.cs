/*
 * Popup window that shows a list of Element items, with an optional default button in the bottom
 * bar, and lets the player move through them by swipes. Init must be called once after creation:
 * it starts the show animation, subscribes to Game.Me.SwipeChecker, prepares the elements and
 * links them into a ring. Close starts the hide animation; AnimationHideFinished then optionally
 * clicks the default button and destroys the object, and OnDestroy removes the swipe subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Popup : WindowElement
{
    private List<Element> Elements;
    private Element.Button DefaultElement;
    private Attributes attributes;
    public GameObject Container;
    private bool clickDefault;

    public GameObject Selection;

    public _Prefab[] Prefabs;
    public Button DownButton;
    public GameObject DownButtonObject;
    public Image CustomBackground;

    public enum PrefabType
    {
        Image,
        Text,
        Button,
    }

    public class Attributes
    {
        public Sprite CustomBg;
        public Element.Button DefaultButton;
        public AnimationTypeOnShow animationOnShow;
        public AnimationTypeOnHide animationOnHide;
    }

    [System.Serializable]
    public class _Prefab
    {
        public PrefabType Type;
        public GameObject Prefab;
    }

    public enum AnimationTypeOnHide 
    { 
        ToTop,
        ToLeft
    }

    public enum AnimationTypeOnShow
    {
        FromTop,
        FromRight
    }

    public void Init(List<Element> elements, Attributes attributes)
    {
        // An empty list is rejected because element 0 is selected below.
        if (elements == null || elements.Count == 0) {  
            throw new System.Exception("Elements must have at least one element");
        }

        switch (attributes.animationOnShow)
        {
            case AnimationTypeOnShow.FromRight:
                GetComponent<Animator>().SetTrigger("ShowFromRight");
                break;
            case AnimationTypeOnShow.FromTop:
            default:
                GetComponent<Animator>().SetTrigger("ShowFromTop");
                break;
        }

        this.attributes = attributes;

        this.CustomBackground.gameObject.SetActive(attributes.CustomBg != null);
        this.CustomBackground.sprite = attributes.CustomBg;

        Elements = elements;        
        Game.Me.SwipeChecker.OnGesture += SwipeChecker_OnGesture;
        // Only the first element starts selected; the selected one receives movement gestures.
        foreach (var e in elements) {
            e.IsSelected = false;
        }
        elements[0].IsSelected = true;
        SoundManager.Play(SoundManager.Type.Click);
        this.gameObject.SetActive(true);
        foreach (var e in elements)
        {
            e.Prepare(this, null);
        }

        DefaultElement = attributes.DefaultButton;
        DownButtonObject.SetActive(attributes.DefaultButton != null);
        if (attributes.DefaultButton != null)
        {
            // The default button is bound to DownButton's object and appended to the passed list,
            // so it also joins the navigation ring and gesture routing.
            attributes.DefaultButton.Prepare(this, DownButton.gameObject);
            elements.Add(attributes.DefaultButton);
        }

        // Links the list into a ring that wraps at both ends: with three elements, element 0 gets
        // element 2 as Previous and element 2 gets element 0 as Next; a single element links to
        // itself.
        for (int i = 0; i < elements.Count; i++)
        {
            var previous = i > 0 ? elements[i - 1] : elements[elements.Count - 1];
            var next = i < elements.Count - 1 ? elements[i + 1] : elements[0];
            var thisOne = elements[i];

            thisOne.Next = next;
            thisOne.Previous = previous;
        }
    }

    private void OnEnable() {
    }

    public void AnimationHideFinished()
    {
        // The default click runs only after the hide animation ends, and only when Close asked for
        // it.
        if (clickDefault && DefaultElement != null)
        {
            this.DefaultElement._OnClick(this);
        }
        GameObject.Destroy(this.gameObject);
    }

    private void OnDestroy()
    {
        if (Game.Me.SwipeChecker != null)
        {
            Game.Me.SwipeChecker.OnGesture -= SwipeChecker_OnGesture;
        } 
    }

    internal bool IsOpened()
    {
        return gameObject.activeSelf;
    }

    internal void Close(bool clickDefault)
    {
        // Stored because the click happens later, in AnimationHideFinished.
        this.clickDefault = clickDefault;
        switch (attributes.animationOnHide)
        {
            case AnimationTypeOnHide.ToLeft:            
                GetComponent<Animator>().SetTrigger("HideToLeft");
                break;
            case AnimationTypeOnHide.ToTop:
            default:
                GetComponent<Animator>().SetTrigger("HideToTop");
                break;
        }
    }

    private void SwipeChecker_OnGesture(Gesture gesture)
    {
        if (gesture.ElementShouldHandle)
        {
            foreach (var element in Elements)
            {
                if (element.IsSelected)
                {
                    element.ReactFirst(gesture);
                    return;
                }
            }
        }
        else
        {
            // ToLeft is the one swipe not passed to the selected element; it is sent to the
            // default button as ToRight. Cancelled falls through and is ignored.
            if (gesture == Gesture.ToLeft)
            {
                if (DefaultElement != null)
                {
                    DefaultElement.ReactFirst(Gesture.ToRight);
                    return;
                }
                else
                {
                    throw new System.NotImplementedException($"There is no default element for this window: {this.name}");
                }
            }
        }
    }
}
