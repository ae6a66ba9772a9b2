/*
 * Turns the attached desktop texture into a magnifier. Each late update it follows the monitor
 * holding the cursor and clips out a window around the cursor, 1/zoom of the monitor's width.
 */
using UnityEngine;
using uDesktopDuplication;

[RequireComponent(typeof(uDesktopDuplication.Texture))]
public class Loupe : MonoBehaviour
{
    uDesktopDuplication.Texture uddTexture_;
    public float zoom = 3f;
    public float aspect = 1f;

    void Start()
    {
        uddTexture_ = GetComponent<uDesktopDuplication.Texture>();
        uddTexture_.useClip = true;
    }

    void LateUpdate()
    {
        CheckVariables();

        // A negative id means no monitor holds the cursor, so the clip stays as it was.
        if (Manager.cursorMonitorId < 0)
        {
            return;
        }
        uddTexture_.monitorId = Manager.cursorMonitorId;

        foreach (var monitor in Manager.monitors)
        {
            monitor.CreateTextureIfNeeded();
            monitor.shouldBeUpdated = true;
        }

        var m = uddTexture_.monitor;
        // Falls back to the system cursor position when the monitor reports its cursor as not
        // visible; both are turned into 0 to 1 fractions.
        var x = m.isCursorVisible
            ? (float)m.cursorX / m.width
            : (float)m.systemCursorX / m.width;
        var y = m.isCursorVisible
            ? (float)m.cursorY / m.height
            : (float)m.systemCursorY / m.height;
        // Width is a fraction of the monitor and height scales by the monitor's aspect. With zoom
        // 3, aspect 1 and m.aspect 1.5, w is 0.333 and h is 0.5. The clamps keep the window inside
        // the monitor: a cursor at x 0.1 gives -0.067, which becomes 0.
        var w = 1 / zoom;
        var h = w / aspect * m.aspect;
        x = Mathf.Clamp(x - w / 2f, 0f, 1f - w);
        y = Mathf.Clamp(y - h / 2f, 0f, 1f - h);
        uddTexture_.clipPos = new Vector2(x, y);
        uddTexture_.clipScale = new Vector2(w, h);
    }

    void CheckVariables()
    {
        // These limits keep w at most 1 and prevent division by a zero aspect.
        if (zoom < 1f)
        {
            zoom = 1f;
        }

        if (aspect < 0.01f)
        {
            aspect = 0.01f;
        }
    }
}
