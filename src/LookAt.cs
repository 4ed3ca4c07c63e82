using UnityEngine;

/// <summary>
/// Also runs in the editor, so the facing can be seen without entering play mode.
/// </summary>
[ExecuteInEditMode]
public class LookAt : MonoBehaviour
{
    [SerializeField]
    private Transform lookAt;
    private void Update()
    {
        transform.LookAt(lookAt);
    }

}
