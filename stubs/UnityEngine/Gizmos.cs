// Stand-in for the Unity engine: Gizmos, which draw only in the editor's scene view. The colour is kept; the
// drawing calls do nothing.
namespace UnityEngine
{
    public sealed class Gizmos
    {
        static Color _color = new Color(1f, 1f, 1f, 1f);

        public static Color color { get { return _color; } set { _color = value; } }

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
