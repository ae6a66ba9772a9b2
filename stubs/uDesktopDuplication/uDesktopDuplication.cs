// Stand-in for uDesktopDuplication: one 1920x1080 monitor with blank pixels whose cursor is SendKey's;
// Texture is the monitor's quad in the scene and turns a ray into a desktop pixel;
// MultipleMonitorCreator makes one Texture per monitor.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace uDesktopDuplication
{
    public static class Manager
    {
        public static List<Monitor> monitors { get; } = new List<Monitor> { new Monitor() };
        public static Monitor primary => monitors[0];
        /// <summary>The monitor holding SendKey's cursor: the only one.</summary>
        public static int cursorMonitorId => 0;
    }

    public class Monitor
    {
        public int width => 1920;
        public int height => 1080;
        public float aspect => (float)width / height;
        public bool isCursorVisible => true;
        public int cursorX => SendKey.cursorX;
        public int cursorY => SendKey.cursorY;
        public int systemCursorX => SendKey.cursorX;
        public int systemCursorY => SendKey.cursorY;
        public bool shouldBeUpdated { get; set; }
        public bool hasBeenUpdated => true;
        public bool useGetPixels { get; set; }

        public void CreateTextureIfNeeded() { }

        /// <summary>Fills colors with the blank pixels of the rectangle; false when it is not inside the monitor.</summary>
        public bool GetPixels(Color32[] colors, int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || x + w > width || y + h > height) return false;
            for (int i = 0; i < w * h; i++) colors[i] = new Color32(0, 0, 0, 255);
            return true;
        }

        public Color GetPixel(int x, int y) => Color.black;
    }

    /// <summary>A monitor shown as a quad: centred on the transform, in its local XY plane, lossyScale.x by lossyScale.y.</summary>
    public class Texture : MonoBehaviour
    {
        public struct RayCastResult
        {
            public bool hit;
            public Vector3 position;
            /// <summary>Desktop pixel coordinates: x from the left, y from the top.</summary>
            public Vector2 desktopCoord;
        }

        public int monitorId;
        public bool useClip;
        public Vector2 clipPos;
        public Vector2 clipScale = new Vector2(1f, 1f);

        public Monitor monitor => Manager.monitors[monitorId];

        public RayCastResult RayCast(Vector3 from, Vector3 dir)
        {
            Vector3 normal = transform.forward;
            float along = Vector3.Dot(dir, normal);
            if (Mathf.Abs(along) < 1e-6f) return new RayCastResult();
            float distance = Vector3.Dot(transform.position - from, normal) / along;
            if (distance < 0f) return new RayCastResult();
            Vector3 point = from + dir * distance;
            Vector3 local = transform.InverseTransformPoint(point);
            if (Mathf.Abs(local.x) > 0.5f || Mathf.Abs(local.y) > 0.5f) return new RayCastResult();
            return new RayCastResult
            {
                hit = true,
                position = point,
                desktopCoord = new Vector2((local.x + 0.5f) * monitor.width, (0.5f - local.y) * monitor.height),
            };
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Texture(monitor {0}, clip {1}, pos {2}, scale {3})",
            monitorId, useClip, clipPos, clipScale);
    }

    public class MultipleMonitorCreator : MonoBehaviour
    {
        [System.Serializable]
        public class MonitorInfo
        {
            public Texture uddTexture;
        }

        public List<MonitorInfo> monitors = new List<MonitorInfo>();

        /// <summary>One child quad per monitor, as wide as the monitor's aspect and one unit high.</summary>
        void Awake()
        {
            for (int i = 0; i < Manager.monitors.Count; i++)
            {
                var child = new GameObject("Monitor " + i);
                child.transform.SetParent(transform, false);
                child.transform.localScale = new Vector3(Manager.monitors[i].aspect, 1f, 1f);
                var texture = child.AddComponent<Texture>();
                texture.monitorId = i;
                monitors.Add(new MonitorInfo { uddTexture = texture });
            }
        }
    }
}
