/*
 * Re-runs the inherited project() every frame, so the quad is projected again each frame.
 */
using UnityEngine;

public class TerrainProjectedQuad : TerrainQuad {
  private void Update() {
    project();
  }
}
