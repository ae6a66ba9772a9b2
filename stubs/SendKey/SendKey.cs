// Stand-in for the SendKey helper that moves the OS mouse: it keeps the cursor position and the
// buttons held, which uDesktopDuplication's monitor reports as its cursor.
using UnityEngine;

public static class SendKey
{
    public static int cursorX { get; private set; }
    public static int cursorY { get; private set; }
    /// <summary>Left, right and middle button held.</summary>
    public static bool[] buttons { get; } = new bool[3];

    /// <summary>Moves the cursor to the nearest desktop pixel.</summary>
    public static void SetCursorPos(Vector2 position)
    {
        cursorX = (int)Mathf.Round(position.x);
        cursorY = (int)Mathf.Round(position.y);
    }

    public static void PressMouseButton(int button) => buttons[button] = true;

    public static void ReleaseMouseButton(int button) => buttons[button] = false;
}
