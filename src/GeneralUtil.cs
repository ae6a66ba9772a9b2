/*
 * Builds a slash-separated path of object names from just below root down to transform. Example:
 * with root/A/B/C and root passed in, it gives "A/B/C".
 */
using UnityEngine;
using System.Text;

public static class GeneralUtil {

    public static string GetObjectPath(Transform transform, Transform root)
    {
        StringBuilder builder = new StringBuilder(transform.gameObject.name);
        for (Transform t = transform;
                t.parent != null && t.parent != root;
                t = t.parent)
        {
            builder.Insert(0, t.parent.gameObject.name + "/");
        }
        return builder.ToString();
    }

}
