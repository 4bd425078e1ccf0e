// Stand-in for Unity's layers and 2D physics queries (LayerMask, Ray, Physics2D.RaycastAll over box
// colliders): the built-in layers, and the project's layers numbered from 8 as their names are first asked for.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        private static readonly List<string> layers = new List<string>(names);

        /// <summary>
        /// A name that is not yet a layer is added as the next free layer instead of giving -1 as
        /// in Unity, and -1 comes only once all 32 layers are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            int layer = layers.IndexOf(layerName);
            if (layer >= 0 || string.IsNullOrEmpty(layerName)) return layer;
            if (layers.Count == 32) return -1;
            layers.Add(layerName);
            return layers.Count - 1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < layers.Count ? layers[layer] : ""; }
    }

    public struct Ray
    {
        public Vector3 origin { get; private set; }
        public Vector3 direction { get; private set; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        internal virtual Rect WorldRect(Vector2 size)
        {
            Vector3 scale = transform.lossyScale;
            Vector3 center = transform.position + Vector3.Scale(offset, scale);
            Vector2 extent = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y));
            return new Rect(center.x - extent.x / 2f, center.y - extent.y / 2f, extent.x, extent.y);
        }

        internal virtual Rect WorldRect() { return WorldRect(Vector2.zero); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Rect WorldRect() { return WorldRect(size); }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                // Every collider is tested as an axis-aligned rectangle that ignores rotation,
                // unlike Unity. Any collider other than a BoxCollider2D is tested as a single
                // point.
                float? at = Enter(collider.WorldRect(), origin, direction.normalized, distance);
                if (at != null) hits.Add(new RaycastHit2D { collider = collider, distance = at.Value });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static float? Enter(Rect rect, Vector2 origin, Vector2 direction, float distance)
        {
            float near = 0f, far = distance;
            float[] from = { origin.x, origin.y }, dir = { direction.x, direction.y };
            float[] min = { rect.xMin, rect.yMin }, max = { rect.xMax, rect.yMax };
            for (int i = 0; i < 2; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-9f)
                {
                    if (from[i] < min[i] || from[i] > max[i]) return null;
                    continue;
                }
                float t1 = (min[i] - from[i]) / dir[i], t2 = (max[i] - from[i]) / dir[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return null;
            }
            return near;
        }
    }
}
