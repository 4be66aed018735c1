// Stand-in for Unity's value types, components, UI, TextMeshPro, events and input system (not Unity's code):
// only the members that the game's scripts and its start call, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 up => new Vector3(0, 1, 0);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)Math.PI / 180, Rad2Deg = 180 / (float)Math.PI;
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Abs(float f) => Math.Abs(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Asin(float f) => (float)Math.Asin(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public class SpaceAttribute : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }

    public class Camera : Behaviour { }

    public class Light : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;

        /// <summary>
        /// Only logs the clip name and pitch; no sound plays, unlike Unity.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log($"[Sound] {clip?.name} at pitch {pitch:F2}");
    }

    public class CharacterController : Component
    {
        /// <summary>
        /// Moves straight along x and z scaled by deltaTime, with no gravity or collisions, both of
        /// which Unity's SimpleMove applies.
        /// </summary>
        public void SimpleMove(Vector3 speed) => transform.position = transform.position + new Vector3(speed.x, 0, speed.z) * Time.deltaTime;
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public static class Physics
    {
        // Hits the nearest active sphere collider that the ray meets within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            float nearest = maxDistance;
            // Considers only SphereCollider components and assumes direction has unit length;
            // Unity tests every collider type and normalizes direction.
            foreach (SphereCollider c in Engine.Roots.SelectMany(All).Where(g => g.activeInHierarchy).Select(g => g.GetComponent<SphereCollider>()).Where(c => c != null))
            {
                Vector3 toCenter = c.transform.position - origin;
                float along = Vector3.Dot(toCenter, direction), across = Vector3.Dot(toCenter, toCenter) - along * along;
                float distance = along - (float)Math.Sqrt(Math.Max(0, c.radius * c.radius - across));
                if (across <= c.radius * c.radius && distance >= 0 && distance <= nearest)
                {
                    nearest = distance;
                    hit.transform = c.transform;
                }
            }
            return hit.transform != null;
        }

        static IEnumerable<GameObject> All(GameObject g) => new[] { g }.Concat(g.transform.children.SelectMany(t => All(t.gameObject)));
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        /// <summary>
        /// Only stored; unlike in Unity, setting these does not show, hide or lock the system
        /// cursor.
        /// </summary>
        public static bool visible = true;
        public static CursorLockMode lockState;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action listeners;

        public void AddListener(Action call) => listeners += call;

        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Slider : MonoBehaviour
    {
        float position;

        /// <summary>
        /// Clamped to a fixed 0 to 1, whereas Unity clamps to the slider's minValue and maxValue.
        /// </summary>
        public float value { get => position; set => position = Mathf.Clamp(value, 0, 1); }
    }

    public class Image : MonoBehaviour
    {
        public Color color;
    }
}

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public string currentActionMap { get; private set; }

        /// <summary>
        /// Stores any name as a string, whereas Unity's currentActionMap is an InputActionMap.
        /// </summary>
        public void SwitchCurrentActionMap(string mapName) => currentActionMap = mapName;
    }

    public class InputValue
    {
        readonly object value;

        public InputValue(object value) => this.value = value;

        public T Get<T>() => (T)value;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
