/*
 * Gathers static helpers used across the game. They cover material replacement on renderer
 * hierarchies through MaterialReplacementManager, and mouse picking that combines a guest check,
 * the game's own mouse colliders and Unity physics raycasts. The rest are HSB color generation,
 * small random and curve functions, a quad mesh builder, water wave offsets, weather-based
 * preference scores, gizmo drawing, URL opening and directory moving. The material helpers share
 * one rule: entries are pushed and popped by tag on a manager added to each MeshRenderer's
 * GameObject, and renderers on the TransparentFX layer are left alone. DescComparer below reverses
 * the default ordering.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;

public abstract class Utility
{
    /// <summary>
    /// The table from which getRandomListTraversalPrime returns one entry at random.
    /// </summary>
    private static readonly int[] listTraversalPrimes = new[] {
        100003, 100019, 100043, 100049, 100057, 100069, 100103, 100109, 100129, 100151, 100153, 100169, 100183, 100189, 100193,
        100207, 100213, 100237, 100267, 100271, 100279, 100291, 100297, 100313, 100333, 100343, 100357, 100361, 100363, 100379,
        100391, 100393, 100403, 100411, 100417, 100447, 100459, 100469, 100483, 100493, 100501, 100511, 100517, 100519, 100523,
        100537, 100547, 100549, 100559, 100591
    };

    /// <summary>
    /// Result of getObjectBelowMouse; the position, normal and distance fields describe the nearest
    /// accepted hit even when hitObject is null.
    /// </summary>
    public struct ObjectBelowMouseInfo
    {
        /// <summary>
        /// True only when hitObject is set, not merely when the ray hit some geometry.
        /// </summary>
        public bool hitSomething;
        public IMouseSelectable hitObject;
        public Vector3 hitPosition;
        public Vector3 hitNormal;
        public float hitDistance;
        /// <summary>
        /// A one-bit mask, 1 &lt;&lt; layer of the selected object, or 0 when no hit of the wanted
        /// type was kept.
        /// </summary>
        public int hitLayerMask;
    }

    /// <summary>
    /// Random saturated colors keep saturation in 0.8–1 and brightness in 0.75–1, while hue spans
    /// the whole range.
    /// </summary>
    private const float randomSaturatedColorMinSaturation = 0.8f;
    private const float randomSaturatedColorMaxSaturation = 1f;

    private const float randomSaturatedColorMinBrightness = 0.75f;
    private const float randomSaturatedColorMaxBrightness = 1f;

    /// <summary>
    /// Peak-to-peak wave height; getWaveOffset uses half of it as amplitude.
    /// </summary>
    private const float waterWaveHeight = 0.06f;

    public static void turnIntoMaterial(Transform transform, Material material)
    {
        foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>())
        {
            // Effect renderers (the TransparentFX layer, particles and trails) keep their
            // materials.
            if (renderer.gameObject.layer == LayerMask.NameToLayer("TransparentFX") || renderer is ParticleSystemRenderer ||
                renderer is TrailRenderer)
                continue;

            // Every slot gets the same material, and writing the array back through
            // sharedMaterials is what applies it.
            Material[] mats = renderer.sharedMaterials;
            for (int i = 0; i < mats.Length; ++i)
                mats[i] = material;
            renderer.sharedMaterials = mats;
        }
    }

    public static MaterialReplacementManager.ReplacementEntry attachMaterialManager(Transform transform, string tag, Material material,
        MaterialPropertyBlock materialPropertyBlock = null, bool rendererEnabled = true)
    {
        // Looks only at the MeshRenderer on this transform itself and returns null when there is
        // none.
        return attachMaterialManager(transform.GetComponent<MeshRenderer>(), tag, material, materialPropertyBlock, rendererEnabled);
    }

    public static void attachMaterialManagerRecursive(Transform transform, string tag, Material material,
        MaterialPropertyBlock materialPropertyBlock = null, bool dontAttachToSubSMB = false)
    {
        MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>();

        // Entries are set to null rather than removed; the null check in the MeshRenderer overload
        // then skips them.
        if (dontAttachToSubSMB)
        {
            for (int i = 0; i < renderers.Length; ++i)
            {
                //for multipart objects we dont want this to attach to sub pieces.
                SerializedMonoBehaviour smb = renderers[i].GetComponentInParent<SerializedMonoBehaviour>();
                // A renderer belongs to a sub-piece when its nearest SerializedMonoBehaviour is
                // not on this transform.
                if (smb != null && smb.transform != transform) renderers[i] = null;
            }
        }

        foreach (MeshRenderer renderer in renderers)
        {
            attachMaterialManager(renderer, tag, material, materialPropertyBlock);
        }
    }

    public static MaterialReplacementManager.ReplacementEntry attachMaterialManager(MeshRenderer meshRenderer, string tag, Material material,
        MaterialPropertyBlock materialPropertyBlock, bool rendererEnabled = true)
    {
        // Null is returned for a missing renderer or one on the TransparentFX layer, so callers
        // must accept a null entry.
        if (meshRenderer == null || meshRenderer.gameObject.layer == LayerMask.NameToLayer("TransparentFX")) return null;

        MaterialReplacementManager manager = meshRenderer.GetComponent<MaterialReplacementManager>();
        // There is one manager per GameObject, created on first use and reused for later tags.
        if (manager == null) manager = meshRenderer.gameObject.AddComponent<MaterialReplacementManager>();

        return manager.pushReplacementMaterial(material, materialPropertyBlock, tag, rendererEnabled);
    }

    public static void destroyMaterialManager(Transform transform, string tag, bool recursive = true)
    {
        MaterialReplacementManager[] matManagers;

        // Recursive removal pops the tag from every manager in the hierarchy, including the one on
        // this transform.
        if (recursive) matManagers = transform.GetComponentsInChildren<MaterialReplacementManager>();
        else matManagers = transform.GetComponents<MaterialReplacementManager>();

        foreach (MaterialReplacementManager manager in matManagers)
        {
            manager.popReplacementMaterial(tag);
        }
    }

    public static void attachMaterialManagerByObject(SerializedMonoBehaviour rootObject, string tag, Material material,
        MaterialPropertyBlock materialPropertyBlock = null, bool rendererEnabled = true)
    {
        MeshRenderer[] renderers = rootObject.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            // Skips renderers that belong to a nested SerializedMonoBehaviour, so only the root
            // object's own meshes change.
            if (renderer.GetComponentInParent<SerializedMonoBehaviour>() != rootObject) continue;
            attachMaterialManager(renderer, tag, material, materialPropertyBlock, rendererEnabled);
        }
    }

    public static void destroyMaterialManagerByObject(SerializedMonoBehaviour rootObject, string tag)
    {
        // Finds the pieces through MeshFilter, applies the same ownership filter as
        // attachMaterialManagerByObject, and pops the tag non-recursively on each piece.
        MeshFilter[] renderers = rootObject.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter child in renderers)
        {
            if (child.GetComponentInParent<SerializedMonoBehaviour>() != rootObject) continue;
            destroyMaterialManager(child.transform, tag, false);
        }
    }

    public static bool isMaterialManagerApplied(Transform transform, string tag)
    {
        // Only the first manager found in the hierarchy is checked, and only its active entry. A
        // tag that sits underneath another entry counts as not applied.
        MaterialReplacementManager replacementManager = transform.GetComponentInChildren<MaterialReplacementManager>();
        if (replacementManager == null) return false;
        MaterialReplacementManager.ReplacementEntry entry = replacementManager.getActiveReplacementEntry();
        return entry != null && entry.replacementTag.Equals(tag);
    }

    public static MaterialReplacementManager getMaterialManager(Transform transform)
    {
        return transform.GetComponentInChildren<MaterialReplacementManager>();
    }

    public static void offsetMeshUVs(Mesh mesh, Vector2 uvOffset)
    {
        // mesh.uv returns a copy, so the shifted array must be assigned back.
        Vector2[] uvs = mesh.uv;
        for (int i = 0; i < uvs.Length; ++i)
        {
            uvs[i] += uvOffset;
        }

        mesh.uv = uvs;
    }

    public static ObjectBelowMouseInfo getObjectBelowMouse()
    {
        return getObjectBelowMouse<IMouseSelectable>();
    }

    public static ObjectBelowMouseInfo getObjectBelowMouse<T>(int additionalLayerMasksFlag = 0) where T : IMouseSelectable
    {
        ObjectBelowMouseInfo info = new ObjectBelowMouseInfo();
        info.hitDistance = float.MaxValue;
        info.hitObject = null;

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // look for guests first using manual raycasts as it is more efficient

        if (typeof(T).IsAssignableFrom(typeof(Person)))
        {
            // Runs only when T is Person or a supertype of it, such as IMouseSelectable. The
            // distance it writes then caps every later raycast.
            GameObject person = Collisions.Instance.checkSelectables(ray, out info.hitDistance);
            if (person != null)
            {
                T hitObject = person.GetComponentInParent<T>();
                if (hitObject != null && hitObject.canBeSelected())
                {
                    info.hitObject = hitObject;
                    info.hitPosition = ray.GetPoint(info.hitDistance);
                    info.hitLayerMask = 1 << hitObject.gameObject.layer;
                }
                else info.hitDistance = float.MaxValue; //0-distance hit but cant be selected needs to get reset
            }
        }

        // Only mouse colliders up to the current best distance are requested, so a selected guest
        // can be replaced only by something at least as close.
        MouseCollider.HitInfo[] hits = MouseCollisions.Instance.raycastAll(ray, info.hitDistance);
        foreach (MouseCollider.HitInfo hit in hits)
        {
            // Hits farther than the best one so far are ignored, whatever order raycastAll returns
            // them in.
            if (hit.hitDistance > info.hitDistance)
                continue;

            //ignore objects that cant be selected, for the most important type only. prevents issues with licence plates
            IMouseSelectable mouseSelectable = hit.hitObject.GetComponentInParent<IMouseSelectable>();
            if (mouseSelectable != null && !mouseSelectable.canBeSelected()) continue;

            // A hit of type T is taken together with its object. Any other hit, including plain
            // geometry without an IMouseSelectable, still takes position, distance and normal but
            // clears the object. For example, a wall at distance 5 in front of a selectable at 8
            // leaves hitObject null.
            bool mouseThrough = false;
            if (mouseSelectable is T)
            {
                info.hitObject = mouseSelectable;
                info.hitLayerMask = 1 << hit.hitObject.layer;
                mouseThrough = true;
            }

            //take atleast the first one or better the one wanted one
            if (!(mouseSelectable is T) || mouseThrough)
            {
                info.hitPosition = hit.hitPosition;
                info.hitDistance = hit.hitDistance;
                info.hitNormal = hit.hitNormal;
            }

            //reset the hit of the suggested type
            if (!(mouseSelectable is T))
            {
                info.hitObject = null;
                info.hitLayerMask = 0;
            }
        }

        //raycast for anything else that wants to be hit
        int merged = additionalLayerMasksFlag;
        if (!GameController.Instance.park.isInUndergroundMode())
            merged |= 1 << LayerMasks.ID_TERRAIN; //when not in underground mode this layer is not wanted
        // With no extra layers and underground mode on, the physics pass is skipped entirely.
        if (merged != 0)
        {
            RaycastHit[] rayHits = Physics.RaycastAll(ray, info.hitDistance, merged);
            foreach (RaycastHit hit in rayHits)
            {
                if (hit.distance > info.hitDistance)
                    continue;

                // Here a collider without a T parent occludes, while one whose T cannot be
                // selected is neither taken nor clears the current object.
                T hitObject = hit.collider.GetComponentInParent<T>();
                bool mouseThrough = false;

                if (hitObject != null && hitObject.canBeSelected())
                {
                    info.hitObject = hitObject;
                    info.hitLayerMask = 1 << hit.collider.gameObject.layer;
                    mouseThrough = true;
                }

                //take atleast the first one or better the one wanted one
                if (hitObject == null || mouseThrough)
                {
                    info.hitPosition = hit.point;
                    info.hitDistance = hit.distance;
                    info.hitNormal = hit.normal;
                }

                //reset the hit of the suggested type
                if (hitObject == null)
                {
                    info.hitObject = null;
                    info.hitLayerMask = 0;
                }
            }
        }

        info.hitSomething = info.hitObject != null;

        return info;
    }

    public static void recursiveFindTransformsStartingWith(string name, Transform parentTransform, List<Transform> transforms)
    {
        // Passing true includes inactive children, and the parent itself is also tested.
        Transform[] allTransforms = parentTransform.GetComponentsInChildren<Transform>(true);

        foreach (var transform in allTransforms)
        {
            // The prefix match ignores case under the invariant culture, so "seat_1" matches
            // "Seat". Matches are appended without clearing the list.
            if (transform.name.StartsWith(name, true, System.Globalization.CultureInfo.InvariantCulture))
            {
                transforms.Add(transform);
            }
        }
    }

    public static Color RandomSaturatedColor(System.Random randomGenerator)
    {
        return ToColor((float) randomGenerator.NextDouble(),
            randomGenerator.NextFloat(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation),
            randomGenerator.NextFloat(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    public static Color RandomSaturatedColor()
    {
        return ToColor(UnityEngine.Random.value,
            UnityEngine.Random.Range(randomSaturatedColorMinSaturation, randomSaturatedColorMaxSaturation),
            UnityEngine.Random.Range(randomSaturatedColorMinBrightness, randomSaturatedColorMaxBrightness));
    }

    /// <summary>
    /// Converts an HSB value to an RGB Unity Color.
    /// </summary>
    /// <param name="h">Hue (0-1)</param>
    /// <param name="s">Saturation (0-1)</param>
    /// <param name="b">Brightness (0-1)</param>
    /// <returns>RGB Unity Color</returns>
    public static Color ToColor(float h, float s, float b)
    {
        float r = b, g = b, bl = b; // Preset color output to the bightness value.
        // Zero saturation leaves a gray at the brightness value.
        if (s != 0)
        {
            // max is the brightness and min is the brightness lowered by brightness×saturation;
            // each 60° sector ramps one channel between them. For example, h 0.5, s 1 and b 1 give
            // 180° and min 0, and the 180–240 branch yields r 0, g 1, b 1 (cyan).
            float max = b, dif = b * s, min = b - dif;
            h *= 360f; // convert hue to 0-360

            if (h < 60f)
            {
                r = max;
                g = h * dif / 60f + min;
                bl = min;
            }
            else if (h < 120f)
            {
                r = -(h - 120f) * dif / 60f + min;
                g = max;
                bl = min;
            }
            else if (h < 180f)
            {
                r = min;
                g = max;
                bl = (h - 120f) * dif / 60f + min;
            }
            else if (h < 240f)
            {
                r = min;
                g = -(h - 240f) * dif / 60f + min;
                bl = max;
            }
            else if (h < 300f)
            {
                r = (h - 240f) * dif / 60f + min;
                g = min;
                bl = max;
            }
            else if (h <= 360f)
            {
                r = max;
                g = min;
                bl = -(h - 360f) * dif / 60 + min;
            }
            else
            {
                // Hues above 360°, that is h above 1, produce black.
                r = 0;
                g = 0;
                bl = 0;
            }
        }

        // Clamping keeps each channel in 0–1, even for brightness inputs above 1.
        return new Color(Mathf.Clamp01(r), Mathf.Clamp01(g), Mathf.Clamp01(bl));
    }

    public static Color RandomSkinColor()
    {
        // Interpolates linearly between a light tone and a dark tone with a random weight.
        return Color.Lerp(new Color(255f / 255f, 229f / 255f, 200f / 255f), new Color(45f / 255f, 34f / 255f, 30f / 255f), UnityEngine.Random.value); //most human skin colors
    }

    public static void MoveDirectory(string source, string target)
    {
        // Trailing separators are trimmed so that "a/" and "a" compare equal and moving a
        // directory onto itself does nothing.
        var sourcePath = source.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        var targetPath = target.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
        if (sourcePath.Equals(targetPath))
            return;

        // Files are grouped by directory so that each target folder is created once before its
        // files are moved.
        var files = from file in Directory.GetFiles(sourcePath, "*", SearchOption.AllDirectories)
            group file by System.IO.Path.GetDirectoryName(file);

        foreach (var folder in files)
        {
            var targetFolder = folder.Key.Replace(sourcePath, targetPath);
            Directory.CreateDirectory(targetFolder);
            foreach (var file in folder)
            {
                var targetFile = System.IO.Path.Combine(targetFolder, System.IO.Path.GetFileName(file));
                // An existing file at the target is deleted first, since File.Move does not
                // overwrite.
                if (File.Exists(targetFile))
                    File.Delete(targetFile);
                File.Move(file, targetFile);
            }
        }

        // The source tree is deleted recursively once every file has been moved.
        Directory.Delete(source, true);
    }

    public static float expovariate(float max)
    {
        // Dividing by 1/max multiplies by max, giving -ln(1 - u)·max for the random value u. For
        // example, u 0.5 and max 10 give about 6.93, and u near 0 gives values near 0.
        return -Mathf.Log(1 + Mathf.Epsilon - RandomGenerator.value) / (1 / max);
    }

    public static float randomChanceForEventWithinTimespan(float timeUntilHappens, float timePassed)
    {
        // Probability 1 - e^(-t/T) for an event expected about every T. For example, T 10 and t 10
        // give about 0.632, and t 0 gives 0.
        return 1 - Mathf.Exp(-1 / timeUntilHappens * timePassed);
    }

    public static float weightRandomValue(float value, float exp)
    {
        bool negative = exp < 0;
        // exp is shifted by one so that 0 leaves the value unchanged. For example, value 0.5 with
        // exp 2 gives 0.5³ = 0.125, and with exp -2 it gives 1 - 0.125 = 0.875.
        exp = Mathf.Abs(exp) + 1;
        float r = Mathf.Pow(value, exp);
        return negative ? 1 - r : r;
    }

    public static float normalizedSigmoid(float min, float max, float value)
    {
        //rescaled tanh function intersects y=0.5 with T(x=(max-min)/2 = 0.5)

        float scale = max - min;
        float offsetX = -scale / 2;
        // offsetY works out to the midpoint (min + max) / 2, so tanh receives 4·(value -
        // midpoint)/scale and the result is mapped to 0–1. With min 0 and max 25, value 12.5 gives
        // 0.5, 25 gives about 0.98 and 0 about 0.02.
        float offsetY = min - offsetX;

        return (tanh(value * 4 / scale - 4 * offsetY / scale) + 1) / 2;
    }

    public static float tanh(float v)
    {
        // Uses the identity tanh(v) = 1 - 2/(e^(2v) + 1), with e approximated as 2.71828.
        return 1 - 2 / (Mathf.Pow(2.71828f, 2 * v) + 1);
    }

    public static float percentToDb(float percent)
    {
        // Zero or negative input maps to -80 dB instead of the logarithm's negative infinity.
        if (percent <= 0)
            return -80f;
        // For example, 1 gives 0 dB and 0.5 about -6 dB.
        return 20 * (Mathf.Log10(percent));
    }

    public static Mesh BuildQuad(float width, float height, bool doubleSided = false)
    {
        Mesh mesh = new Mesh();

        UnityEngine.Vector3[] vertices = new Vector3[4];
        // The quad lies in the XY plane, centered on the origin; width 2 and height 1 span x -1..1
        // and y -0.5..0.5.
        float halfHeight = height * 0.5f;
        float halfWidth = width * 0.5f;

        vertices[0] = new Vector3(-halfWidth, -halfHeight, 0.0f);
        vertices[1] = new Vector3(-halfWidth, halfHeight, 0.0f);
        vertices[2] = new Vector3(halfWidth, -halfHeight, 0.0f);
        vertices[3] = new Vector3(halfWidth, halfHeight, 0.0f);

        Vector2[] uv = new Vector2[vertices.Length];
        // The UV corners match the vertex corners, so the full texture covers the quad once.
        uv[0] = new Vector2(0, 0);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 0);
        uv[3] = new Vector2(1, 1);

        int[] triangles;
        if (!doubleSided)
        {
            // The two triangles 0-1-2 and 3-2-1 share the diagonal between vertices 1 and 2.
            triangles = new int[] {0, 1, 2, 3, 2, 1};
        }
        else
        {
            triangles = new int[]
            {
                0, 1, 2,
                3, 2, 1,
                //importantly we are enclosed, now we are double-sided
                0, 2, 1,
                3, 1, 2,
            };
        }

        // Unity normals seem to face away by default
        // Luckily they are still visible from both sides
        Vector3[] normals = new Vector3[vertices.Length];
        for (int i = 0; i < normals.Length; ++i)
        {
            normals[i] = Vector3.back;
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.normals = normals;

        return mesh;
    }

    /// <summary>
    /// returns a value to offset the molecule to match the wave height.
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public static float getWaveOffset(Vector3 position)
    {
        // Three sine waves with different speeds and spatial frequencies in x and z sum to a value
        // in -3..3.
        float waveSum = Mathf.Sin(ThreadTime.time + position.x * 1.69f)
                    + Mathf.Sin(ThreadTime.time * 0.7f - position.x * 0.18f - position.z * 0.34f)
                    + Mathf.Sin(ThreadTime.time * 1.6f + position.z * 1.51f);
        // Dividing by 3 and scaling by half the wave height gives ±0.03.
        float waterWaveOffset = waveSum / 3f * waterWaveHeight / 2; // multiply with 0.5 because this is a offset

        // The constant shift puts the result in -0.08..-0.02.
        return waterWaveOffset + -0.05f;
    }

    public static float getTemperaturePreferenceFit(TemperaturePreference temperaturePreference)
    {
        // Without a weather controller every preference fits fully.
        if (GameController.Instance.park.weatherController == null)
        {
            return 1.0f;
        }

        if (temperaturePreference == TemperaturePreference.HOT)
        {
            // Rises from about 0.02 at temperature 0, through 0.5 at 12.5, to about 0.98 at 25.
            // Rain halves it, so 12.5 in rain gives 0.25.
            float preference = normalizedSigmoid(0, 25f, GameController.Instance.park.weatherController.Temperature);

            if (GameController.Instance.park.weatherController.IsRaining)
            {
                preference *= 0.5f;
            }

            return Mathf.Clamp01(preference);
        }

        if (temperaturePreference == TemperaturePreference.COLD)
        {
            // The mirror image of the hot curve; rain multiplies it by 1.5 and Clamp01 caps it.
            // For example, 12.5 in rain gives 0.75, and near 0 it reaches 1.
            float preference = 1f - normalizedSigmoid(0, 25f, GameController.Instance.park.weatherController.Temperature);

            if (GameController.Instance.park.weatherController.IsRaining)
            {
                preference *= 1.5f;
            }
            
            return Mathf.Clamp01(preference);
        }

        // Any other preference value fits fully.
        return 1.0f;
    }

    public static void drawSeatsGizmo(Transform transform)
    {
        List<Transform> seats = new List<Transform>();
        // Collects every transform, active or not, whose name starts with "Seat" in any letter
        // case.
        recursiveFindTransformsStartingWith("Seat", transform, seats);

        Gizmos.color = new Color(1, 1, 0, .4f);
        foreach (Transform seat in seats)
        {
            drawSittingPersonGizmo(seat);
        }
    }

    public static void drawSittingPersonGizmo(Transform transform)
    {
        // The mesh is drawn twice at the seat's pose, once with each of the material's first two
        // passes.
        ScriptableSingleton<AssetManager>.Instance.sceneViewGhostMaterial.SetPass(0);
        Graphics.DrawMeshNow(ScriptableSingleton<AssetManager>.Instance.guestSittingMesh, transform.position, transform.rotation);
        ScriptableSingleton<AssetManager>.Instance.sceneViewGhostMaterial.SetPass(1);
        Graphics.DrawMeshNow(ScriptableSingleton<AssetManager>.Instance.guestSittingMesh, transform.position, transform.rotation);
    }

    public static void openURL(string url)
    {
        // Opens the page in the Steam overlay when Steam is initialized, and otherwise through
        // Application.OpenURL.
        if (SteamManager.Initialized)
        {
            SteamFriends.ActivateGameOverlayToWebPage(url);
        }
        else
        {
            Application.OpenURL(url);
        }
    }

    public static int getRandomListTraversalPrime()
    {
        return listTraversalPrimes[RandomGenerator.Range(0, listTraversalPrimes.Length)];
    }
}

/// <summary>
/// Orders values in descending order by swapping the arguments to the default comparer, so sorting
/// 1, 3, 2 gives 3, 2, 1.
/// </summary>
internal class DescComparer<T> : IComparer<T>
{
    public int Compare(T x, T y)
    {
        return Comparer<T>.Default.Compare(y, x);
    }
}
