/*
 * Builds lookup tables of texture offsets for people's eyes, brows and mouths, each entry pointing
 * at one cell of a grid. OnEnable fills three MaterialPropertyBlock arrays and two Vector2 arrays.
 * Each block carries its offset in the _UVOffset shader property. The arrays are not serialized
 * and are rebuilt every time the asset is enabled.
 */
using System;
using UnityEngine;

public class PeopleFaceMaterialManager : ScriptableSingleton<PeopleFaceMaterialManager> {
	public Material baseMaterial;

	[NonSerialized] public MaterialPropertyBlock[] eyeMaterialPropertyBlocks;
	[NonSerialized] public MaterialPropertyBlock[] browMaterialPropertyBlocks;
	[NonSerialized] public Vector2[] eyeUVOffsets;
	[NonSerialized] public Vector2[] browUVOffsets;
	[NonSerialized] public MaterialPropertyBlock[] mouthMaterialPropertyBlocks;

	public void OnEnable() {
		// Eye cells use an 8 by 8 grid, columns 0 and 1 over rows 0 to 7, taken row by row, so
		// index = row*2 + column. Index 5 is cell (1, 2), with offset (0.125, -0.25).
		eyeMaterialPropertyBlocks = new MaterialPropertyBlock[] { getMaterialPropertyBlock(0, 0, 8, 8), getMaterialPropertyBlock(1, 0, 8, 8),
				getMaterialPropertyBlock(0, 1, 8, 8), getMaterialPropertyBlock(1, 1, 8, 8), getMaterialPropertyBlock(0, 2, 8, 8),
				getMaterialPropertyBlock(1, 2, 8, 8), getMaterialPropertyBlock(0, 3, 8, 8), getMaterialPropertyBlock(1, 3, 8, 8),
				getMaterialPropertyBlock(0, 4, 8, 8), getMaterialPropertyBlock(1, 4, 8, 8), getMaterialPropertyBlock(0, 5, 8, 8), getMaterialPropertyBlock(1, 5, 8, 8),
				getMaterialPropertyBlock(0, 6, 8, 8), getMaterialPropertyBlock(1, 6, 8, 8), getMaterialPropertyBlock(0, 7, 8, 8), getMaterialPropertyBlock(1, 7, 8, 8)
		};
		// Built in the same order as the eye blocks, so a given index names the same cell in both
		// arrays.
		eyeUVOffsets = new Vector2[] { getUVOffset(0, 0, 8, 8), getUVOffset(1, 0, 8, 8),
				getUVOffset(0, 1, 8, 8), getUVOffset(1, 1, 8, 8), getUVOffset(0, 2, 8, 8),
				getUVOffset(1, 2, 8, 8), getUVOffset(0, 3, 8, 8), getUVOffset(1, 3, 8, 8),
				getUVOffset(0, 4, 8, 8), getUVOffset(1, 4, 8, 8), getUVOffset(0, 5, 8, 8), getUVOffset(1, 5, 8, 8),
				getUVOffset(0, 6, 8, 8), getUVOffset(1, 6, 8, 8), getUVOffset(0, 7, 8, 8), getUVOffset(1, 7, 8, 8)
		};
		// Same cells and order as the eyes, but as separate block objects.
		browMaterialPropertyBlocks = new MaterialPropertyBlock[] { getMaterialPropertyBlock(0, 0, 8, 8), getMaterialPropertyBlock(1, 0, 8, 8),
				getMaterialPropertyBlock(0, 1, 8, 8), getMaterialPropertyBlock(1, 1, 8, 8), getMaterialPropertyBlock(0, 2, 8, 8),
				getMaterialPropertyBlock(1, 2, 8, 8), getMaterialPropertyBlock(0, 3, 8, 8), getMaterialPropertyBlock(1, 3, 8, 8),
				getMaterialPropertyBlock(0, 4, 8, 8), getMaterialPropertyBlock(1, 4, 8, 8), getMaterialPropertyBlock(0, 5, 8, 8), getMaterialPropertyBlock(1, 5, 8, 8),
				getMaterialPropertyBlock(0, 6, 8, 8), getMaterialPropertyBlock(1, 6, 8, 8), getMaterialPropertyBlock(0, 7, 8, 8), getMaterialPropertyBlock(1, 7, 8, 8)
		};
		browUVOffsets = new Vector2[] { getUVOffset(0, 0, 8, 8), getUVOffset(1, 0, 8, 8),
				getUVOffset(0, 1, 8, 8), getUVOffset(1, 1, 8, 8), getUVOffset(0, 2, 8, 8),
				getUVOffset(1, 2, 8, 8), getUVOffset(0, 3, 8, 8), getUVOffset(1, 3, 8, 8),
				getUVOffset(0, 4, 8, 8), getUVOffset(1, 4, 8, 8), getUVOffset(0, 5, 8, 8), getUVOffset(1, 5, 8, 8),
				getUVOffset(0, 6, 8, 8), getUVOffset(1, 6, 8, 8), getUVOffset(0, 7, 8, 8), getUVOffset(1, 7, 8, 8)
		};
		// Mouth cells use a grid 4 wide by 8 high and run down column 0 before column 1, so index
		// = column*8 + row. Index 9 is cell (1, 1), with offset (0.25, -0.125).
		mouthMaterialPropertyBlocks = new MaterialPropertyBlock[] { getMaterialPropertyBlock(0, 0, 4, 8), getMaterialPropertyBlock(0, 1, 4, 8),
			getMaterialPropertyBlock(0, 2, 4, 8), getMaterialPropertyBlock(0, 3, 4, 8), getMaterialPropertyBlock(0, 4, 4, 8), getMaterialPropertyBlock(0, 5, 4, 8),
			getMaterialPropertyBlock(0, 6, 4, 8), getMaterialPropertyBlock(0, 7, 4, 8), getMaterialPropertyBlock(1, 0, 4, 8), getMaterialPropertyBlock(1, 1, 4, 8),
			getMaterialPropertyBlock(1, 2, 4, 8), getMaterialPropertyBlock(1, 3, 4, 8), getMaterialPropertyBlock(1, 4, 4, 8), getMaterialPropertyBlock(1, 5, 4, 8),
			getMaterialPropertyBlock(1, 6, 4, 8), getMaterialPropertyBlock(1, 7, 4, 8)
		};
	}

	private MaterialPropertyBlock getMaterialPropertyBlock(int x, int y, int width, int height) {
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
		// The Vector2 is widened to a Vector4 with zero z and w.
		materialPropertyBlock.SetVector("_UVOffset", getUVOffset(x, y, width, height));
		return materialPropertyBlock;
	}

	private Vector2 getUVOffset(int x, int y, int width, int height) {
		// y is negated, so higher rows shift the offset downward in texture space.
		return new Vector2((float)x/width, -(float)y/height);
	}

	/// <summary>
	/// Sixteen members, matching the sixteen mouth blocks.
	/// </summary>
	public enum MouthType {
		VERY_HAPPY,
		HAPPY,
		NEUTRAL,
		SAD,
		VERY_SAD,
		ANGRY,
		SICK,
		VERY_SICK,
		BARFING,
		SHOUTING,
		TILDE,
		SMUG,
		SURPRISED,
		VERY_HAPPY_ALTERNATE,
		SCREAMING,
		BLANK
	}
}
