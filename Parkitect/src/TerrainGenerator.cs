/*
 * generateCoroutine runs the whole process. It seeds one System.Random, resizes the park, then
 * runs heights, water, terrain types and trees in that order, yielding progress after each step.
 * Water must follow heights, because pools are found by walking downhill over them. Terrain types
 * must follow water, because beaches go only near it. After seeding, every random draw comes from
 * the shared random field, so a seed and its settings give the same sequence of draws. Planted
 * trees are remembered and killed at the start of the next generation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Generates the land of a new park in the scenario editor from the settings of the land generator window:
/// size, hills and valleys from noise, pools of water in the hollows, a second terrain type and beaches,
/// and forests and single trees.
/// </summary>
public class TerrainGenerator
{
    /// <summary>
    /// Corner heights are clamped to 0..16 and rounded to quarter units.
    /// </summary>
    private const float maxTerrainHeight = 16f;
    private const float heightStep = 0.25f;

    // size
    public int xSize = 150;
    public int zSize = 150;
    public int landHeight = 5;
    public int buildHeight = 100;
    public bool flatLand = false;

    // land
    public float upMultiplier = 0.5f;
    public float downMultiplier = 0.5f;
    public float filledHoles = 0.3f;
    public int pools = 15;
    public int maxPoolSize = 60;
    public float terrainScale = 0.5f;

    // terrain types
    public int primaryTerrainType = 0;
    public int secondaryTerrainType = 1;
    public float secondaryTerrainTypeThreshold = 0.7f;
    public float beachesValue = 0.5f;
    public float beachSize = 0.5f;
    public float terrainTypeScale = 0.5f;

    // trees
    public float randomTrees = 0.01f;
    public float treesScale = 0.03f;
    public float treesThreshold = 0.75f;
    public float treeOdds = 0.5f;
    public float treeSpread = 2f;
    public TreesPreset[] treeGOPresets = new TreesPreset[0];

    /// <summary>
    /// Holds only the trees this generator planted, so a new run removes its own trees and no
    /// others.
    /// </summary>
    private readonly List<TreeEntity> plantedTrees = new List<TreeEntity>();
    private System.Random random;

    /// <summary>
    /// Generates the land step by step, yielding the progress from 0 to 1. Without a seed a random one is taken.
    /// afterResize is called once the park has its new size.
    /// </summary>
    public IEnumerator<float> generateCoroutine(int? seed, Action afterResize)
    {
        // Random.Range with int bounds excludes the maximum, so int.MaxValue is never drawn as a
        // seed.
        random = new System.Random(seed.HasValue ? seed.Value : UnityEngine.Random.Range(int.MinValue, int.MaxValue));
        Park park = GameController.Instance.park;

        removePlantedTrees();
        park.createTerrain(xSize, zSize, landHeight);
        park.settings.globalHeightRestriction = buildHeight;
        if (afterResize != null)
        {
            afterResize();
        }

        // The first yield comes after the resize, so afterResize has already run before the caller
        // sees any progress.
        yield return 0.1f;

        if (flatLand)
        {
            // Flat land stops here and skips heights, water, terrain types and trees.
            yield return 1f;
            yield break;
        }

        generateHeights(park);
        yield return 0.4f;

        generateWater(park);
        yield return 0.5f;

        generateTerrainTypes(park);
        yield return 0.7f;

        foreach (float progress in generateTrees(park))
        {
            // Maps the tree progress of 0..1 into 0.7..1.
            yield return 0.7f + progress * 0.3f;
        }

        yield return 1f;
    }

    private float randomOffset()
    {
        // Offsets up to 10000 move each noise layer to a different part of Perlin space for each
        // seed.
        return (float)random.NextDouble() * 10000f;
    }

    private void removePlantedTrees()
    {
        foreach (TreeEntity tree in plantedTrees)
        {
            if (tree != null)
            {
                tree.Kill();
            }
        }

        plantedTrees.Clear();
    }

    private void generateHeights(Park park)
    {
        // A terrainScale of 0 gives broad hills (frequency 0.01); 1 gives small bumps (0.08).
        float frequency = Mathf.Lerp(0.01f, 0.08f, terrainScale);
        float offsetX = randomOffset();
        float offsetZ = randomOffset();

        // One height per tile corner, hence xSize+1 by zSize+1, so neighbouring tiles read the
        // same corner and meet without steps.
        float[,] cornerHeights = new float[xSize + 1, zSize + 1];
        for (int x = 0; x <= xSize; x++)
        {
            for (int z = 0; z <= zSize; z++)
            {
                // two octaves of noise, -1..1
                float noise = Mathf.PerlinNoise(x * frequency + offsetX, z * frequency + offsetZ) * 0.75f +
                              Mathf.PerlinNoise(x * frequency * 3 + offsetZ, z * frequency * 3 + offsetX) * 0.25f;
                noise = noise * 2 - 1;

                // With landHeight 5 and upMultiplier 0.5, noise 0.4 gives 5 + 0.4*0.5*5*2 = 7.
                // Noise -0.3 with downMultiplier 0.5 gives 3.5.
                float height = landHeight + noise * (noise > 0 ? upMultiplier : downMultiplier) * landHeight * 2;
                // 7.13 / 0.25 = 28.52, which rounds to 29, giving 7.25.
                cornerHeights[x, z] = Mathf.Clamp(Mathf.Round(height / heightStep) * heightStep, 0, maxTerrainHeight);
            }
        }

        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                LandPatch landPatch = park.getTerrain(x, z);
                // Corners go round the tile: (x,z), (x+1,z), (x+1,z+1), (x,z+1).
                landPatch.h[0] = cornerHeights[x, z];
                landPatch.h[1] = cornerHeights[x + 1, z];
                landPatch.h[2] = cornerHeights[x + 1, z + 1];
                landPatch.h[3] = cornerHeights[x, z + 1];
                landPatch.HeightDirty = true;
            }
        }
    }

    // fills hollows: from random tiles run downhill, then fill the hollow found a bit above its floor
    private void generateWater(Park park)
    {
        // A filledHoles value of 0.5 or more uses every pool attempt; 0.3 gives round(15*0.6) = 9
        // attempts.
        int poolCount = Mathf.RoundToInt(pools * Mathf.Clamp01(filledHoles * 2));
        for (int i = 0; i < poolCount; i++)
        {
            LandPatch landPatch = park.getTerrain(random.Next(xSize), random.Next(zSize));
            // Each step moves to a strictly lower neighbour, so the walk ends in a local hollow;
            // the step cap bounds it as well.
            for (int step = 0; step < xSize + zSize; step++)
            {
                LandPatch lowest = landPatch;
                foreach (LandPatchNeighbour neighbour in landPatch.getAdjacent())
                {
                    if (neighbour.landPatch.getLowestHeight() < lowest.getLowestHeight())
                    {
                        lowest = neighbour.landPatch;
                    }
                }

                if (lowest == landPatch)
                {
                    break;
                }

                landPatch = lowest;
            }

            // A hollow already flooded by an earlier pool is skipped, but it still uses up an
            // attempt.
            if (landPatch.hasWater())
            {
                continue;
            }

            Vector3 waterPosition = landPatch.BaseCenterPosition;
            // filledHoles 0.3 puts the water 0.25 * (1 + round(0.6)) = 0.5 above the hollow's
            // lowest corner.
            waterPosition.y = landPatch.getLowestHeight() + heightStep * (1 + Mathf.RoundToInt(filledHoles * 2));
            int floodedCount = WaterFlooding.getFloodedTiles(waterPosition).count;
            // Floods only if the water would cover at least one tile and no more than maxPoolSize
            // tiles; otherwise the hollow stays dry.
            if (floodedCount > 0 && floodedCount <= maxPoolSize)
            {
                WaterFlooding.flood(waterPosition);
            }
        }
    }

    private int findBeachTerrainType()
    {
        TerrainType[] terrainTypes = ScriptableSingleton<AssetManager>.Instance.terrainTypes;
        for (int i = 0; i < terrainTypes.Length; i++)
        {
            // The first terrain type whose name contains sand or beach wins; -1 turns beaches off.
            string name = terrainTypes[i].name.ToLowerInvariant();
            if (name.Contains("sand") || name.Contains("beach"))
            {
                return i;
            }
        }

        return -1;
    }

    private void generateTerrainTypes(Park park)
    {
        float frequency = Mathf.Lerp(0.01f, 0.1f, terrainTypeScale);
        float offsetX = randomOffset();
        float offsetZ = randomOffset();
        int beachType = findBeachTerrainType();
        // A beachSize of 0.5 gives RoundToInt(1.5) = 2 tiles.
        int beachDistance = Mathf.RoundToInt(beachSize * 3);

        for (int x = 0; x < xSize; x++)
        {
            for (int z = 0; z < zSize; z++)
            {
                int type = primaryTerrainType;
                if (Mathf.PerlinNoise(x * frequency + offsetX, z * frequency + offsetZ) > secondaryTerrainTypeThreshold)
                {
                    type = secondaryTerrainType;
                }

                // Beaches override the secondary type. A separate noise at a fixed frequency of
                // 0.1, with the offsets swapped, breaks up the shore.
                if (beachType >= 0 && isNearWater(park, x, z, beachDistance) &&
                    Mathf.PerlinNoise(x * 0.1f + offsetZ, z * 0.1f + offsetX) < beachesValue)
                {
                    type = beachType;
                }

                for (int texel = 0; texel < 4; texel++)
                {
                    // Four quarter points per tile: texel 0 at (x+0.25, z+0.25), 1 at (x+0.75,
                    // z+0.25), 2 at (x+0.25, z+0.75), 3 at (x+0.75, z+0.75).
                    park.setTerrainTextureSubRectangle(x + 0.25f + 0.5f * (texel % 2), z + 0.25f + 0.5f * (texel / 2), type);
                }
            }
        }
    }

    private static bool isNearWater(Park park, int x, int z, int distance)
    {
        // Scans a square 2*distance+1 tiles wide and skips tiles outside the park; a distance of 0
        // checks only the tile itself.
        for (int dx = -distance; dx <= distance; dx++)
        {
            for (int dz = -distance; dz <= distance; dz++)
            {
                LandPatch landPatch = park.getTerrain(x + dx, z + dz);
                if (landPatch != null && landPatch.hasWater())
                {
                    return true;
                }
            }
        }

        return false;
    }

    private IEnumerable<float> generateTrees(Park park)
    {
        if (treeGOPresets == null || treeGOPresets.Length == 0)
        {
            yield break;
        }

        float offsetX = randomOffset();
        float offsetZ = randomOffset();
        // A treeSpread of 2 gives a spacing of 1 (every tile); 6 gives 3, visiting one tile in
        // three along each axis.
        int spacing = Mathf.Max(1, Mathf.RoundToInt(treeSpread / 2));

        for (int x = 0; x < xSize; x += spacing)
        {
            for (int z = 0; z < zSize; z += spacing)
            {
                bool inForest = Mathf.PerlinNoise(x * treesScale + offsetX, z * treesScale + offsetZ) > treesThreshold;
                float odds = inForest ? treeOdds : randomTrees;
                // A draw is made for each visited tile before the water check, so water tiles
                // still use up draws.
                if (random.NextDouble() >= odds)
                {
                    continue;
                }

                LandPatch landPatch = park.getTerrain(x, z);
                if (landPatch == null || landPatch.hasWater())
                {
                    continue;
                }

                plantTree(park, x, z);
            }

            // Progress after each column; x / xSize stays below 1, and the caller's final 1 comes
            // afterwards.
            yield return (float)x / xSize;
        }
    }

    private void plantTree(Park park, int x, int z)
    {
        // The preset is drawn before the checks, so an empty preset uses up a draw and plants
        // nothing.
        TreesPreset preset = treeGOPresets[random.Next(treeGOPresets.Length)];
        if (preset == null || preset.treeGOs == null || preset.treeGOs.Length == 0)
        {
            return;
        }

        TreeEntity prefab = preset.treeGOs[random.Next(preset.treeGOs.Length)];
        if (prefab == null)
        {
            return;
        }

        // Placed inside the tile at least 0.1 from each edge.
        Vector3 position = new Vector3(x + 0.1f + (float)random.NextDouble() * 0.8f, 0,
            z + 0.1f + (float)random.NextDouble() * 0.8f);
        position.y = park.getHeightAt(position);

        TreeEntity tree = Object.Instantiate(prefab);
        tree.transform.position = position;
        tree.transform.rotation = Quaternion.Euler(0, (float)random.NextDouble() * 360f, 0);
        tree.Initialize();
        // Tracked so the next generation kills it.
        plantedTrees.Add(tree);
    }
}
