using UnityEngine;

/// <summary>
/// The player's steering as a direction on the ground plane: the joystick's horizontal value on
/// x and its vertical value on z. Zero without a joystick or a drag.
/// </summary>
public static class InputHandler
{
    private static DynamicJoystick joystick;

    public static void SetJoystick(DynamicJoystick dynamicJoystick)
    {
        joystick = dynamicJoystick;
    }

    public static Vector3 Get3DInput()
    {
        if (joystick == null)
        {
            return Vector3.zero;
        }

        return new Vector3(joystick.GetHorizontal(), 0f, joystick.GetVertical());
    }
}
