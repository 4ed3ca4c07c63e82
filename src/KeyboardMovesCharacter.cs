using UnityEngine;

/// <summary>
/// Moves with the camera-relative axes; vertical motion builds up here and is only cleared when the
/// controller reports ground contact.
/// </summary>
public class KeyboardMovesCharacter : MonoBehaviour
{

    [SerializeField]
    private float walkSpeed = 3f;
    private CharacterController characterController;
    /// <summary>
    /// Vertical displacement passed to Move each frame. It drops by 9.81 * deltaTime per frame and
    /// resets only when grounded.
    /// </summary>
    private float gravity = 0;

    private void Awake()
    {
        // cache systems
        characterController = GetComponent<CharacterController>();
    }

    private void Update()
    {
        // check for input
        // ground movement is transform relative
        var x = Input.GetAxis("Horizontal");
        var z = Input.GetAxis("Vertical");

        // vertical (z) is forward direction of viewer
        var zMove = transform.forward * z;
        // horizontal (x) is right direction of viewer
 
        var xMove = transform.right * x;

        // direction is normalized so that no matter how many axis you use, speed stays constant
        var direction = (zMove + xMove ).normalized * walkSpeed * Time.deltaTime;

        // gravity
        gravity -= 9.81f * Time.deltaTime;

        // tell the character controller to move
        characterController.Move(new Vector3(direction.x, gravity, direction.z));
        // Move updates isGrounded, so this check has to come after the Move call.
        if (characterController.isGrounded)
        {
            gravity = 0;
        }
    }
}
