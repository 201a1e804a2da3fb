/// <summary>
/// Serializable scan results for an MP3 file, filled in by MP3AudioClip's scan. For example,
/// ToString shows 441000 samples at 44100 Hz in 2 channels as 10s, and a 2048000-byte file as
/// 2000KB.
/// </summary>
public class MP3AudioClipData : SerializedRawObject {
    public MP3AudioClipData() {}

    [Serialized] public long fileSize {
        get;
        set;
    }

    [Serialized] public int lengthSamples {
        get;
        set;
    }

    [Serialized] public int channelCount {
        get;
        set;
    }

    [Serialized] public int frequency {
        get;
        set;
    }

    public override string ToString() {
        return string.Format(
            "{0} hz in {1} channels with {2} samples ({3}s) ({4}KB)",
            this.frequency, this.channelCount, this.lengthSamples, (float)this.lengthSamples/(float)this.frequency,
            this.fileSize/1024L
        );
    }
}
