// Stand-in for Unity: the camera, screen, sprites and UI components. Nothing is drawn; each holds
// what it would show.
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080, where Unity reports the real window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    // An orthographic camera
    public class Camera : Component
    {
        public float orthographicSize = 5;

        /// <summary>
        /// The first camera on any active object; Unity's main takes only a camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main =>
            Engine.ActiveObjects().Select(obj => obj.GetComponent<Camera>()).FirstOrDefault(camera => camera != null);

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (point.x - Screen.width / 2f) * UnitsPerPixel,
                centre.y + (point.y - Screen.height / 2f) * UnitsPerPixel, centre.z + point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(Screen.width / 2f + (point.x - centre.x) / UnitsPerPixel,
                Screen.height / 2f + (point.y - centre.y) / UnitsPerPixel, point.z - centre.z);
        }
    }

    public class Canvas : Component
    {
    }

    // The art is missing: each sprite is a blank placeholder with a name
    public class Sprite : Object
    {
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object, new() => new T { name = path.Split('/').Last() };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1, 1);
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_Text : Component
    {
        public string text = "";
        public Color color = new Color(1, 1, 1, 1);
    }
}
