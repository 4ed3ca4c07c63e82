/*
 * Defines the entries a popup can show (text, buttons and images), each of which builds its UI
 * object inside a popup container and reacts to gestures. Prepare creates a selection frame,
 * places the type's prefab inside it, and hands the result to InnerPrepare. Next and Previous link
 * the entries so that up and down gestures move the highlight and skip entries that cannot be
 * selected. A right gesture triggers the entry's click. Create turns a requirement/action pair
 * into the list of entries for the current story progress.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public abstract class Element
{

    /// <summary>
    /// Frame wrapped around the element; enabling its Image component shows the highlight. It stays
    /// null when Prepare receives an already created object, so in that case selection has no
    /// visual.
    /// </summary>
    GameObject Selection;
    bool _IsSelected;
    Popup Pi;
    /// <summary>
    /// Neighbours used for gesture navigation. They must be assigned before ReactFirst or
    /// ReactApply runs, because both dereference them without a check.
    /// </summary>
    internal Element Next, Previous;
    public abstract bool IsSelectable();

    public abstract GameObject GetPrefab(Popup._Prefab[] prefabs);


    /// <summary>
    /// When createdElement is supplied, no frame or prefab is created and only InnerPrepare runs on
    /// the given object.
    /// </summary>
    internal void Prepare(Popup pi, GameObject createdElement = null)
    {
        Pi = pi;
        if (createdElement == null) {
            Selection = pi.Container.AddChildFromPrefab(pi.Selection, false);
            // Reassigning the stored flag pushes it onto the frame just created. Any earlier
            // assignment found Selection null and only updated the field.
            IsSelected = IsSelected;
            createdElement = Selection.AddChildFromPrefab(GetPrefab(pi.Prefabs), false);
        }
        InnerPrepare(pi, createdElement);
    }

    protected abstract void InnerPrepare(Popup pi, GameObject gameObject);
    protected abstract void OnClick(Popup pi);

    public bool IsSelected
    {
        get { return _IsSelected; }
        set
        {
            _IsSelected = value;
            if (Selection != null) {
                Selection.GetComponent<UnityEngine.UI.Image>().enabled = value;
            }
        }
    }

    /// <summary>
    /// Runs on the currently selected element. Up and down clear its highlight and pass the gesture
    /// to the neighbour, right activates the element, and any other gesture throws.
    /// </summary>
    internal void ReactFirst(Gesture gesture)
    {
        if (Gesture.ToDown == gesture) {
            IsSelected = false;
            Next.ReactApply(gesture);
        } else if (Gesture.ToUp == gesture) {
            IsSelected = false;
            Previous.ReactApply(gesture);
        } else if (Gesture.ToRight == gesture) {
            OnClick(Pi);
        } else {
            throw new System.NotImplementedException("Unknown gesture: " + gesture.Name);
        }
    }

    /// <summary>
    /// Selects this element if it is selectable; otherwise the gesture keeps walking in the same
    /// direction. Example: pressing down from a text that sits above an image and then a button
    /// skips the image and highlights the button. Only up and down can move past a non-selectable
    /// element.
    /// </summary>
    internal void ReactApply(Gesture gesture)
    {
        if (IsSelectable()) {
            IsSelected = true;
        } else if (Gesture.ToUp == gesture) {
            Previous.ReactApply(gesture);
        } else if (Gesture.ToDown == gesture) {
            Next.ReactApply(gesture);
        } else {
            throw new System.NotImplementedException("Unknown gesture: " + gesture.Name);
        }
    }

    public static System.Collections.Generic.List<Element> Create(System.Collections.Generic.KeyValuePair
        <RequirementWithEl, ActionTaken> kvp, StoryProgress storyProgress)
    {
        var outputs = new System.Collections.Generic.List<Element>();
        // The list stays empty when the action is not to be shown for this progress.
        if (kvp.Value.ShowForUser(kvp.Key, storyProgress)) {
            outputs = kvp.Value.GetElements(kvp.Key, storyProgress);
        }
        return outputs;
    }

    public class Text : Element
    {

        public readonly string _Text;

        public Text(string v)
        {
            _Text = v;
        }

        public override GameObject GetPrefab(Popup._Prefab[] prefabs)
        {
            return prefabs.First(t => t.Type == Popup.PrefabType.Text).Prefab;
        }

        public override bool IsSelectable()
        {
            return true;
        }

        protected override void InnerPrepare(Popup pi, GameObject gameObject)
        {
            gameObject.GetComponent<UnityEngine.UI.Text>().text = _Text;
        }


        protected override void OnClick(Popup pi)
        {
        }

    }

    public class Button : Element
    {

        /// <summary>
        /// Shared button whose callback does nothing, so a click only closes the popup. Its text is
        /// a translation key that is resolved when the button is prepared.
        /// </summary>
        public static readonly Button Toggle = new Button("panel.informations.ok", pi => { });
        public readonly string _Text;
        public readonly Action<Popup> _OnClick;

        public Button(string text, Action<Popup> onClick)
        {
            _Text = text;
            _OnClick = onClick;
        }

        public override GameObject GetPrefab(Popup._Prefab[] prefabs)
        {
            return prefabs.First(t => t.Type == Popup.PrefabType.Button).Prefab;
        }

        protected override void InnerPrepare(Popup pi, GameObject gameObject)
        {
            // The stored text is treated as a translation key and resolved here.
            gameObject.GetComponentInChildren<UnityEngine.UI.Text>().text = Game.Me.T9Gui.T(_Text);
            // A pointer click also plays the click sound, which the gesture path in OnClick does
            // not. Both paths close the popup before running the callback.
            gameObject.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
                SoundManager.Play(SoundManager.Type.Click);
                pi.Close(false);
                _OnClick(pi);
            });
        }

        protected override void OnClick(Popup pi)
        {
            pi.Close(false);
            _OnClick(pi);
        }

        public override bool IsSelectable()
        {
            return true;
        }
    }

    public class Image : Element
    {

        public readonly UnityEngine.Sprite _Image;

        public Image(UnityEngine.Sprite image)
        {
            _Image = image;
        }

        public override GameObject GetPrefab(Popup._Prefab[] prefabs)
        {
            return prefabs.First(t => t.Type == Popup.PrefabType.Image).Prefab;
        }

        public override bool IsSelectable()
        {
            return false;
        }

        protected override void InnerPrepare(Popup pi, GameObject gameObject)
        {
            gameObject.GetComponentInChildren<UnityEngine.UI.Image>().sprite = _Image;
        }


        protected override void OnClick(Popup pi)
        {
        }
    }

}
