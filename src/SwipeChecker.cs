/*
 * Turns mouse or touch presses into Gesture values and raises OnGesture, which Popup subscribes
 * to. Update records a Touch on press, compares each later frame against it with the Touch minus
 * operator, and stops tracking on a cancel or a release.
 */
using UnityEngine;

public class SwipeChecker : MonoBehaviour {    
    public event System.Action<Gesture> OnGesture;

    class Touch
    {
        static readonly int MinDelta;
        static readonly float MaxGestureTime;
        private Vector2 MousePosition;
        private float TimeSinceLevelLoad;

        /// <summary>
        /// The thresholds are fixed on first use: half a second, and a tenth of the screen width at
        /// that moment.
        /// </summary>
        static Touch()
        {
            MaxGestureTime = 0.5f;
            MinDelta = (int) (Screen.width / 10f);
        }

        public Touch(Vector3 mousePosition, float timeSinceLevelLoad)
        {
            this.MousePosition = mousePosition;
            this.TimeSinceLevelLoad = timeSinceLevelLoad;
        }

        public static Gesture operator-(Touch t2, Touch t1)
        {
            Gesture result = null;
            if (t2.TimeSinceLevelLoad - t1.TimeSinceLevelLoad > Touch.MaxGestureTime)
            {
                result = Gesture.Cancelled;
            }
            else
            {
                var delta = t2.MousePosition - t1.MousePosition;
                
                if (Mathf.Abs(delta.y) > Touch.MinDelta && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    if (t1.MousePosition.y < t2.MousePosition.y)
                    {
                        result = Gesture.ToUp;
                    }
                    else
                    {
                        result = Gesture.ToDown;
                    }
                } 
                else if (Mathf.Abs(delta.x) > Touch.MinDelta && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    if (t1.MousePosition.x < t2.MousePosition.x)
                    {
                        result = Gesture.ToRight;
                    }
                    else
                    {
                        result = Gesture.ToLeft;
                    }
                }
            }
            return result;
        }
    }

    Touch StartTouch;

    private void Awake()
    {
        // The logging handler keeps OnGesture non-null, so the direct invoke in Update does not
        // throw when no popup is subscribed.
        this.OnGesture += SwipeChecker_OnGesture;
    }

    private void SwipeChecker_OnGesture(Gesture gesture)
    {
        MonoBehaviour.print("Gesture threw: " + gesture);
    }

    void Update () {
		if (Input.GetMouseButtonDown(0)) {
            StartTouch = new Touch(Input.mousePosition, Time.timeSinceLevelLoad);
        }

        if (StartTouch != null) {
            var EndTouch = new Touch(Input.mousePosition, Time.timeSinceLevelLoad);
            var gesture = EndTouch - StartTouch;
            // A recognised swipe is reported only on release, unless tracking times out and
            // reports Cancelled; null means no gesture yet.
            var stopGesture = gesture == Gesture.Cancelled || Input.GetMouseButtonUp(0);
            if (stopGesture) {
                if (gesture != null) {
                    this.OnGesture(gesture);
                }
                StartTouch = null;
            }
        }
	}
}
