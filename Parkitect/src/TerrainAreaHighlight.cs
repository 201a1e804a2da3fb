/*
 * Splits a set of highlighted land patches into square chunks of chunkSize tiles, each with its
 * own mesh, so an edit rebuilds only the chunks it touches. Callers change the set with clear,
 * addLandPatch and removeLandPatch, then call render to apply the changes. Chunks are created
 * lazily on the first patch that falls in them and are kept for later reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainAreaHighlight : MonoBehaviour {
  public TerrainAreaHighlightChunk terrainAreaHighlightChunkGO;

  private Material material;

  protected int chunkSize = 80;
  /// <summary>
  /// Chunks are keyed by getChunkID.
  /// </summary>
  private Dictionary<int, TerrainAreaHighlightChunk> chunks = new Dictionary<int, TerrainAreaHighlightChunk>();

  public void setMaterial(Material material) {
    this.material = material;
    foreach (TerrainAreaHighlightChunk chunk in chunks.Values) {
      chunk.meshRenderer.sharedMaterial = material;
    }
  }

  public virtual void clear() {
    foreach (TerrainAreaHighlightChunk chunk in chunks.Values) {
      chunk.clear();
    }
  }

  public void render() {
    foreach (TerrainAreaHighlightChunk chunk in chunks.Values) {
      chunk.render();
    }
  }

  public void addLandPatch(LandPatch landPatch) {
    if (landPatch == null) {
      return;
    }
    TerrainAreaHighlightChunk chunk = null;
    int key = getChunkID(landPatch);
    if (!chunks.TryGetValue(key, out chunk)) {
      chunk = Instantiate(terrainAreaHighlightChunkGO);
      chunk.allocate(chunkSize);
      // A new chunk gets whatever material is current, which is null until setMaterial has been
      // called.
      chunk.meshRenderer.sharedMaterial = material;
      chunk.transform.parent = transform;
      // Integer division floors to the chunk origin: x 173 with chunkSize 80 gives 160.
      chunk.transform.position = new Vector3(landPatch.x / chunkSize * chunkSize, 0f, landPatch.z / chunkSize * chunkSize);
      chunks.Add(key, chunk);
    }
    chunk.addLandPatch(landPatch);
  }

  public void removeLandPatch(LandPatch landPatch) {
    if (landPatch == null) {
      return;
    }
    TerrainAreaHighlightChunk chunk = null;
    int key = getChunkID(landPatch);
    if (chunks.TryGetValue(key, out chunk)) {
      chunk.removeLandPatch(landPatch);
    }
  }

  public bool containsLandPatch(LandPatch landPatch) {
    if (landPatch == null) {
      return false;
    }
    TerrainAreaHighlightChunk chunk = null;
    int key = getChunkID(landPatch);
    if (!chunks.TryGetValue(key, out chunk)) {
      return false;
    }
    return chunk.containsLandPatch(landPatch);
  }

  /// <summary>
  /// Example: with zSize 160 and chunkSize 80, totalChunkZ is 2, so patch (90, 10) maps to 1 * 2 +
  /// 0 = 2.
  /// </summary>
  private int getChunkID(LandPatch landPatch) {
    int x = landPatch.x / chunkSize;
    int z = landPatch.z / chunkSize;
    int totalChunkZ = GameController.Instance.park.zSize / chunkSize;
    return x * totalChunkZ + z;
  }
}
