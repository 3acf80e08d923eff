// Stand-in for the Unity engine: assets (Material, Sprite, RenderTexture, TextAsset), renderers, Camera, Animator, Canvas, CanvasGroup
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Material() { }
        public Material(Material source) { color = source.color; name = source.name; }
    }

    // Missing art: a blank sprite with a name and a rectangle.
    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
    }

    public class RenderTexture : Object
    {
        public int width, height;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public Vector2 texelSize => new Vector2(1f / width, 1f / height);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        public Material material = new Material();
        public Material sharedMaterial { get => material; set => material = value; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public RenderTexture targetTexture;
        float? aspectSet;

        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        public float aspect { get => aspectSet ?? (float)pixelWidth / pixelHeight; set => aspectSet = value; }

        // Orthographic projection; the camera looks along its forward axis.
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(l.x / (2f * orthographicSize * aspect) + 0.5f, l.y / (2f * orthographicSize) + 0.5f, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var l = new Vector3((s.x / pixelWidth - 0.5f) * 2f * orthographicSize * aspect, (s.y / pixelHeight - 0.5f) * 2f * orthographicSize, s.z);
            return transform.position + transform.rotation * l;
        }

        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(s), transform.rotation * Vector3.forward);
    }

    public enum AnimatorCullingMode { AlwaysAnimate }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
    }

    // No clips: triggers are kept, bools and floats drive nothing, Play sets the current state (one layer);
    // the host moves on by Play or SendMessage.
    public sealed class Animator : Behaviour
    {
        readonly HashSet<int> triggers = new HashSet<int>();
        int state;
        public float speed = 1f;
        public AnimatorCullingMode cullingMode;

        public bool isInitialized => gameObject != null && gameObject.activeInHierarchy;

        // Deterministic hash (FNV-1a) so the same name always gives the same id.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetTrigger(int id) => triggers.Add(id);
        public void ResetTrigger(int id) => triggers.Remove(id);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        // No clips and no state machine: bool and float parameters drive nothing here.
        public void SetBool(int id, bool value) { }
        public void SetFloat(int id, float value) { }
        // Whether a trigger is set and not yet consumed (for the host: ResetTrigger consumes it).
        public bool GetTrigger(int id) => triggers.Contains(id);
        public bool GetTrigger(string name) => GetTrigger(StringToHash(name));

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => state = stateNameHash;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => state = StringToHash(stateName);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { shortNameHash = state };
    }

    public sealed class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
