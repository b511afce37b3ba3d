/*
 * Drives a CharacterController with WASD and mouse look through the Input System. Each frame it
 * handles cursor lock, then look, then movement with gravity, in that order. Yaw turns the whole
 * body, while pitch turns only the camera's local rotation. Look input is read only while the
 * cursor is locked.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class SimpleFirstPersonController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform cameraTransform;

    [Header("Movement")]
    [SerializeField] private float moveSpeed = 4.5f;
    /// <summary>
    /// Vertical acceleration in units per second squared; negative values pull down.
    /// </summary>
    [SerializeField] private float gravity = -20f;

    [Header("Look")]
    [SerializeField] private float lookSensitivity = 0.08f;
    [SerializeField] private float minPitch = -85f;
    [SerializeField] private float maxPitch = 85f;

    private CharacterController characterController;
    private float verticalVelocity;
    /// <summary>
    /// Accumulated camera pitch in degrees, kept between minPitch and maxPitch.
    /// </summary>
    private float cameraPitch;

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();

        if (cameraTransform == null && Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }
    }

    private void Start()
    {
        LockCursor();
    }

    private void Update()
    {
        HandleCursor();
        HandleLook();
        HandleMovement();
    }

    private void HandleCursor()
    {
        if (Keyboard.current == null)
        {
            return;
        }

        // Both checks run every frame, so pressing Escape and clicking in the same frame ends with
        // the cursor locked.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            UnlockCursor();
        }

        if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
        {
            LockCursor();
        }
    }

    private void HandleLook()
    {
        if (Mouse.current == null)
        {
            return;
        }

        if (Cursor.lockState != CursorLockMode.Locked)
        {
            return;
        }

        Vector2 mouseDelta = Mouse.current.delta.ReadValue();
        float yaw = mouseDelta.x * lookSensitivity;
        float pitch = mouseDelta.y * lookSensitivity;

        // Yaw on the body means transform.forward, and with it movement, follows the horizontal
        // view.
        transform.Rotate(Vector3.up * yaw);

        // Positive Euler X tilts down, so subtracting makes moving the mouse up look up.
        cameraPitch -= pitch;
        cameraPitch = Mathf.Clamp(cameraPitch, minPitch, maxPitch);

        if (cameraTransform != null)
        {
            cameraTransform.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
        }
    }

    private void HandleMovement()
    {
        if (Keyboard.current == null)
        {
            return;
        }

        Vector2 input = Vector2.zero;

        if (Keyboard.current.wKey.isPressed) input.y += 1f;
        if (Keyboard.current.sKey.isPressed) input.y -= 1f;
        if (Keyboard.current.dKey.isPressed) input.x += 1f;
        if (Keyboard.current.aKey.isPressed) input.x -= 1f;

        // Diagonal input (1,1) has length about 1.41 and is scaled to 1, so diagonals are not
        // faster.
        input = Vector2.ClampMagnitude(input, 1f);

        Vector3 move = transform.right * input.x + transform.forward * input.y;
        move *= moveSpeed;

        // On the ground, downward speed resets to a small constant instead of growing without
        // bound between frames.
        if (characterController.isGrounded && verticalVelocity < 0f)
        {
            verticalVelocity = -2f;
        }

        verticalVelocity += gravity * Time.deltaTime;
        move.y = verticalVelocity;

        // Move takes a displacement, so the per-second velocity is scaled by deltaTime here.
        characterController.Move(move * Time.deltaTime);
    }

    private void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
