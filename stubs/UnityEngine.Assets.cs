/*
 * Stand-in for the engine's assets and physics (UnityEngine): textures that read a PNG's size,
 * sprites, materials, canvas groups and rectangle offsets, and rays that really hit the active
 * sphere colliders.
 */
using System;
using System.Linq;

namespace UnityEngine;

public enum TextureFormat
{
    RGBA32 = 4,
}

public sealed class Texture2D : Object
{
    /// <summary>
    /// The format and mipChain arguments are ignored and no pixels are kept. Unity allocates the
    /// texture's pixel data.
    /// </summary>
    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.width = width;
        this.height = height;
    }

    public int width { get; internal set; }
    public int height { get; internal set; }
}

public static class ImageConversion
{
    private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

    // Reads the size from a PNG's IHDR chunk; anything else is refused.
    public static bool LoadImage(Texture2D texture, byte[] data)
    {
        // JPG data is refused and pixels are never decoded. Unity's LoadImage also accepts JPG and
        // loads the pixels into the texture.
        if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature) || System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
        {
            return false;
        }
        texture.width = BigEndian(data, 16);
        texture.height = BigEndian(data, 20);
        return true;
    }

    private static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
}

public sealed class Sprite : Object
{
    public Texture2D texture { get; private set; }

    // The whole texture; the rectangle and pivot are not kept.
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
}

public sealed class Material : Object
{
}

public sealed class CanvasGroup : Behaviour
{
    public float alpha { get; set; } = 1f;
    public bool interactable { get; set; } = true;
    public bool blocksRaycasts { get; set; } = true;
}

public sealed class RectOffset
{
    public RectOffset(int left, int right, int top, int bottom)
    {
        this.left = left;
        this.right = right;
        this.top = top;
        this.bottom = bottom;
    }

    public int left { get; set; }
    public int right { get; set; }
    public int top { get; set; }
    public int bottom { get; set; }
}

public enum TextAnchor
{
    UpperLeft,
    UpperCenter,
    LowerCenter,
}

public class Collider : Component
{
    public bool isTrigger { get; set; }
}

public sealed class SphereCollider : Collider
{
    public float radius { get; set; } = 0.5f;
}

public enum QueryTriggerInteraction
{
    UseGlobal,
    Ignore,
    Collide,
}

public struct Ray
{
    public Ray(Vector3 origin, Vector3 direction)
    {
        this.origin = origin;
        this.direction = direction.normalized;
    }

    public Vector3 origin { get; }
    public Vector3 direction { get; }
}

public struct RaycastHit
{
    public float distance { get; internal set; }
    public Collider collider { get; internal set; }
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~(1 << 2);

    // Fills hits with the sphere colliders the ray enters within maxDistance, in no order.
    public static int RaycastNonAlloc(Ray ray, RaycastHit[] hits, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        var count = 0;
        var spheres = GameObject.all.Where(gameObject => gameObject.activeInHierarchy && (layerMask & 1 << gameObject.layer) != 0)
            .SelectMany(gameObject => gameObject.Components).OfType<SphereCollider>();
        foreach (var sphere in spheres)
        {
            if (count == hits.Length) break;
            // UseGlobal is treated as Collide here. Unity resolves it with
            // Physics.queriesHitTriggers.
            if (sphere.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;

            var toOrigin = ray.origin - sphere.transform.position;
            var half = Vector3.Dot(toOrigin, ray.direction);
            var discriminant = half * half - (toOrigin.sqrMagnitude - sphere.radius * sphere.radius);
            if (discriminant < 0f) continue;
            var distance = -half - (float)Math.Sqrt(discriminant);
            if (distance < 0f || distance > maxDistance) continue;
            hits[count++] = new RaycastHit { distance = distance, collider = sphere };
        }
        return count;
    }
}
