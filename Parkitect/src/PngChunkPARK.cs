/*
 * Carries an opaque byte array in a custom PNG chunk through the Pngcs chunk API, placed before
 * the image data. The written chunk holds exactly the bytes in data, so data must be set before
 * writing.
 */
using Hjg.Pngcs.Chunks;

public class PngChunkPARK : PngChunkSingle {
    public static readonly string ID = "paRk";

    public byte[] data;

    public PngChunkPARK(Hjg.Pngcs.ImageInfo info) : base(ID, info) {
    }

    public override ChunkOrderingConstraint GetOrderingConstraint() {
        return ChunkOrderingConstraint.BEFORE_IDAT;
    }

    public override ChunkRaw CreateRawChunk() {
        ChunkRaw raw = this.createEmptyChunk(this.data.Length, true);
        raw.Data = this.data;
        return raw;
    }

    public override void ParseFromRaw(ChunkRaw c) {
        this.data = c.Data;
    }

    /// <summary>
    /// Shares the other chunk's array instead of copying it.
    /// </summary>
    public override void CloneDataFromRead(PngChunk other) {
        PngChunkPARK otherPark = (PngChunkPARK) other;
        this.data = otherPark.data;
    }
}
