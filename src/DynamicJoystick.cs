/*
 * Turns the first touch into a floating joystick: where the touch begins becomes the centre, and
 * the centre is dragged along when the finger moves too far from it. Centre and position are
 * static, so all instances share them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DynamicJoystick : MonoBehaviour
{
    public bool IsActive;

    private static Vector2 _joystickCenter = Vector2.zero;

    private static Vector2 _joyStickPosition = Vector2.zero;
    private Text _debugText;

    void Awake()
    {
        InputHandler.SetJoystick(this);
    }

    private void Update()
    {
        if (Input.touchCount > 0)
        {
            UpdateJoyStick(Input.GetTouch(0).position);
        }
        else if (Input.touchCount <= 0)
        {
            DisableJoyStick();
        }
    }

    public void UpdateJoyStick(Vector2 inputPosition)
    {
        if (!IsActive)
        {
            _joystickCenter = inputPosition;
            IsActive = true;
        }
        else if (Vector2.Distance(_joyStickPosition, _joystickCenter) > GameManager.Instance.gameConfig.maxJoystickSize)
        {
            // Uses the previous position, before the assignment below: max 100, centre (0,0) and
            // previous position (150,0) give a centre of (50,0).
            _joystickCenter = _joyStickPosition + ((_joystickCenter - _joyStickPosition).normalized * GameManager.Instance.gameConfig.maxJoystickSize);
        }

        _joyStickPosition = inputPosition;
    }

    public void DisableJoyStick()
    {
        IsActive = false;
    }

    private Vector2 GetInput()
    {
        if (!IsActive) return Vector2.zero;
        // Within 15 units nothing is reported; beyond that the clamp to length 1 always yields a
        // unit direction.
        if ((_joyStickPosition - _joystickCenter).magnitude > 15) 
            return Vector2.ClampMagnitude(_joyStickPosition - _joystickCenter, 1);

        return Vector2.zero;
    }

    public float GetHorizontal()
    {
        return GetInput().x;
    }

    public float GetVertical()
    {
        return GetInput().y;
    }
}
