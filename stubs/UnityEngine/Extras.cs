// Stand-in for the Unity engine: editor-asset helpers the scripts name (Unity Test Tools attribute, debug circle drawing)
using UnityEngine;

public static class IntegrationTest
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class DynamicTestAttribute : System.Attribute
    {
        public DynamicTestAttribute(string sceneName) { }
    }
}

public static class DebugExtension
{
    // Drawing is not shown outside the editor.
    public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius = 1f, float duration = 0, bool depthTest = true) { }
}
