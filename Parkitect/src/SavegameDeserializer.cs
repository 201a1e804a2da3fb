/*
 * Reads a savegame, scenario or blueprint as a sequence of JSON lines, one object per line, each
 * carrying an "@type" key. The constructors only decide how the bytes are unwrapped: gzip or plain
 * text in the Savegame context, and a 23-byte header plus MD5-checked gzip data pulled through
 * BlueprintReader in the Blueprint context. loadNextObjectRaw parses and filters lines, and
 * loadNextObject turns each one into a header, the current park or a new object via Serializer,
 * storing any FileHeader in serializationContext. getProgress compares the position of the
 * underlying stream with its length, and the reader is closed when an enumeration ends or on
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using UnityEngine;

public class SavegameDeserializer : IDisposable
{
    /// <summary>
    /// Set by Dispose; once true, loadNextObjectRaw yields nothing.
    /// </summary>
    private bool disposed;

    private StreamReader streamReader;
	/// <summary>
	/// The stream under any gzip wrapper, or the extracted blueprint data, read only to report
	/// progress.
	/// </summary>
	private Stream baseStream;


    private string lineString;
    /// <summary>
    /// Counts accepted lines starting at 1, so it is still 1 while the first line is being checked.
    /// </summary>
    private int lineNumber;

    /// <summary>
    /// The current <see cref="SerializationContext"/>. Currently access needed for scenario to read scenario header.
    /// </summary>
    public SerializationContext serializationContext { get; private set; }

    /// <exception cref="IOException">On missing read permissions or drive removed.</exception>
    /// <exception cref="GZipException">On malformed compressed format.</exception>
    /// <exception cref="NotSupportedException">Unknown serialization context.</exception>
    public SavegameDeserializer(string filePath, SerializationContext serializationContext)
        : this(getStreamReader(filePath, serializationContext), serializationContext)
    {
    }

    public SavegameDeserializer(byte[] bytes, SerializationContext serializationContext)
        : this(getStreamReader(bytes, serializationContext), serializationContext)
    {
    }

    /// <summary>
    /// A StreamReaderInfo with a null reader, from a missing file or a rejected blueprint, gives a
    /// deserializer that yields no objects instead of throwing.
    /// </summary>
    private SavegameDeserializer(StreamReaderInfo streamReaderInfo, SerializationContext serializationContext)
    {
        this.streamReader = streamReaderInfo.streamReader;
		this.baseStream = streamReaderInfo.baseStream;
        this.serializationContext = serializationContext;
    }

	private static StreamReaderInfo getStreamReader(byte[] bytes, SerializationContext serializationContext)
    {
        // Checks for the two gzip magic bytes; an array shorter than two bytes throws here, which
        // tryDeserialize(byte[]) catches.
        bool compressed = bytes[0] == 0x1f && bytes[1] == 0x8b;

		return getStreamReader(new MemoryStream(bytes), serializationContext, compressed);
    }

    private static StreamReaderInfo getStreamReader(string filePath, SerializationContext serializationContext)
    {
        // A missing file is not an error: the empty info leaves streamReader null.
        if (!File.Exists(filePath))
        {
            return new StreamReaderInfo();
        }

        string extension = System.IO.Path.GetExtension(filePath);

        // The comparison is case-sensitive, so "a.txt" is read as plain text while "a.park" and
        // "a.TXT" are both read as gzip.
        bool isCompressed = !".txt".Equals(extension);

		return getStreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read), serializationContext, isCompressed);
    }

	private static StreamReaderInfo getStreamReader(Stream stream, SerializationContext serializationContext, bool compressed)
	{
		StreamReaderInfo info;
		// Default for progress; the blueprint branch replaces it with the extracted data stream.
		info.baseStream = stream;

        if (serializationContext.isContext(SerializationContext.Context.Savegame))
        {
            if (compressed)
            {
                info.streamReader = new StreamReader(new GZipInputStream(stream));
            }
            else
            {
                info.streamReader = new StreamReader(stream);
            }
            return info;
        }
        else if (serializationContext.isContext(SerializationContext.Context.Blueprint))
        {
            using (BlueprintReader reader = new BlueprintReader(stream))
            {
                byte headerVersion;
                uint dataLength;
                byte[] md5;

                // One enumerator is shared by the header loop and the data loop, so the data
                // starts right after the 23rd byte.
                var enumerator = reader.readNextByte().GetEnumerator();
                using (MemoryStream headerStream = new MemoryStream())
                {
                    while (enumerator.MoveNext())
                    {
                        headerStream.WriteByte(enumerator.Current);
                        // 23 bytes = 2 ID bytes + 1 version byte + 4-byte length + 16-byte MD5,
                        // read in that order below.
                        if (headerStream.Length >= 23)
                        {
                            break;
                        }
                    }

                    if (headerStream.Length < 23)
                    {
                        Debug.LogWarning("Couldn't read header, data too short.");
                        return new StreamReaderInfo();
                    }

                    headerStream.Position = 0;

                    using (BinaryReader binaryReader = new BinaryReader(headerStream))
                    {
                        byte id1 = binaryReader.ReadByte();
                        byte id2 = binaryReader.ReadByte();

                        // Any other pair rejects the blueprint with a warning and an empty info.
                        if (id1 != 0x53 || id2 != 0x4D)
                        {
                            Debug.LogWarning("Header ID bytes don't match (" + id1 + ", " + id2 + ").");
                            return new StreamReaderInfo();
                        }
                        headerVersion = binaryReader.ReadByte();
                        // BinaryReader reads this as a little-endian unsigned 32-bit count of data
                        // bytes.
                        dataLength = binaryReader.ReadUInt32();
                        md5 = binaryReader.ReadBytes(16);
                    }
                }

                MemoryStream dataStream = new MemoryStream();

                while (enumerator.MoveNext())
                {
                    dataStream.WriteByte(enumerator.Current);
                    // Stops at exactly dataLength, so trailing bytes stay unread; for dataLength
                    // 1000 the loop ends on the 1000th byte.
                    if (dataStream.Length >= dataLength)
                    {
                        break;
                    }
                }

                // Rewound so the MD5 below covers the data from its first byte; the stream then
                // holds exactly dataLength bytes.
                dataStream.Position = 0;

                if (dataStream.Length < dataLength)
                {
                    Debug.LogWarning("Data is shorter than expected.");
                    dataStream.Dispose();
                    return new StreamReaderInfo();
                }

                byte[] calculatedMd5;

                using (MD5 md5Hash = MD5.Create())
                {
                    calculatedMd5 = md5Hash.ComputeHash(dataStream);
                }

                if (md5.Length != calculatedMd5.Length)
                {
                    Debug.LogWarning("Unexpected MD5 hash length.");
                    dataStream.Dispose();
                    return new StreamReaderInfo();
                }

                // Compares byte by byte; the first mismatch rejects the blueprint and frees the
                // data stream.
                for (int i = 0; i < md5.Length; i++)
                {
                    if (md5[i] != calculatedMd5[i])
                    {
                        Debug.LogWarning("MD5 hashs don't match.");
                        dataStream.Dispose();
                        return new StreamReaderInfo();
                    }
                }

                // Hashing read to the end, so the stream is rewound again before it is
                // decompressed.
                dataStream.Position = 0;
                // Progress now tracks the extracted data rather than the outer stream.
                info.baseStream = dataStream;
                info.streamReader = new StreamReader(new GZipInputStream(dataStream));
                return info;
            }
        }

        // Contexts other than Savegame and Blueprint read plain text and ignore the compressed
        // flag.
        info.streamReader = new StreamReader(stream);
        return info;
    }

    /// <exception cref="Exception">On read error.</exception>
    public IEnumerable<Dictionary<string, object>> loadNextObjectRaw(LoadOptions? loadOptions = default(LoadOptions?))
    {
        if (streamReader == null || disposed)
        {
            yield break;
        }

        // The using disposes the reader when the enumeration finishes or is abandoned early
        // (FirstOrDefault does this), so the lines can be walked only once.
        using (StreamReader reader = streamReader)
        {
            lineNumber = 1;
            // readLine returns null both at the end of the stream and after a read error, and
            // either one ends the loop.
            while ((lineString = readLine(reader)) != null)
            {
                var values = (Dictionary<string, object>) Json.Deserialize(lineString);
                if (values == null || !values.ContainsKey("@type"))
                {
                    Debug.LogWarning("Not a valid JSON string! Skipping line number #" + lineNumber + ": " + lineString);
                    // A bad first line means the input is treated as not being a savegame at all,
                    // while a bad later line is only skipped.
                    if (lineNumber == 1)
                    {
                        Debug.LogWarning(
                            "First line of the file needs to be a valid JSON string. Might not be a savegame at all? Aborting.");
                        yield break;
                    }
                    continue;
                }
                // Only lines that parsed with an "@type" key are counted.
                lineNumber++;

                if (loadOptions != null)
                {
                    // The prefab is looked up by "@type"; when none comes back, every type test
                    // below fails and the object is kept.
                    var prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab((string) values["@type"]);

                    if (loadOptions.Value.skipDeco && prefab is Deco)
                    {
                        continue;
                    }
                    if (loadOptions.Value.skipPaths && (prefab is Path || prefab is PathAttachment))
                    {
                        continue;
                    }
                    if (loadOptions.Value.skipShops && prefab is Shop)
                    {
                        continue;
                    }
                    if (loadOptions.Value.skipRides && prefab is Attraction)
                    {
                        continue;
                    }
                    if (loadOptions.Value.skipUtility && prefab is UtilityBuilding)
                    {
                        continue;
                    }

                    // Outside the scenario editor, a researchable prefab whose research is still
                    // locked is dropped from loading.
                    if (!GameController.Instance.isInScenarioEditor)
                    {
                        IResearchable researchable = prefab as IResearchable;
                        if (researchable != null 
                            && GameController.Instance.park.scenario.research.isUnlocked(researchable.getResearchReferenceName()) == false)
                        {
                            continue;
                        }
                    }
                }

                yield return values;
            }
            reader.Close();
        }
    }

    /// <exception cref="SerializationException">When deserizaliers read an invalid value for one of the stored properties.</exception>
    /// <exception cref="Exception">On read error.</exception>
    public IEnumerable<ISerialized> loadNextObject(LoadOptions? loadOptions = default(LoadOptions?))
    {
        foreach (var values in loadNextObjectRaw(loadOptions))
        {
            // Stays null when instantiateMonoBehaviour gives nothing; null is still yielded, so
            // callers must allow null items.
            ISerialized deserializedObject = null;
            var type = (string) values["@type"];
            switch (type)
            {
                case "SavegameHeader":
                    deserializedObject = new SavegameHeader();
                    break;
                case "BlueprintHeader":
                    deserializedObject = new BlueprintHeader();
                    break;
                case "Park":
                    // The running park is filled in place instead of being created anew.
                    deserializedObject = GameController.Instance.park;
                    break;
                default:
                    deserializedObject = Serializer.instantiateMonoBehaviour(this.serializationContext, values);
                    break;
            }

            if (deserializedObject != null)
            {
                Serializer.deserialize(this.serializationContext, deserializedObject, values);

                SerializedMonoBehaviour serializedMonoBehaviour = deserializedObject as SerializedMonoBehaviour;

                if (serializedMonoBehaviour != null)
                {
                    // Objects come back deactivated after their values are applied.
                    serializedMonoBehaviour.gameObject.SetActive(false);
                }
                else if (deserializedObject is FileHeader)
                {
                    // Stored in the context so callers can read the header after enumeration, as
                    // SavegameManager.registerFile does.
                    this.serializationContext.header = deserializedObject as FileHeader;
                }
            }

            yield return deserializedObject;
        }
    }

    private string readLine(StreamReader reader)
    {
        string lineString = null;
        try
        {
            // Exceptions are logged and turned into null, which ends reading as if the stream had
            // ended.
            lineString = reader.ReadLine();
        }
        catch (Exception exec)
        {
            Debug.LogError("Exception when trying to read from file: " + exec);
        }


        return lineString;
    }

    private long getLength()
    {
        if (this.baseStream == null) return 0;
        return this.baseStream.Length;
    }

    private long getPosition()
    {
        if (this.baseStream == null) return 0;
        return this.baseStream.Position;
    }

    ///<summary> Get loading progress </summary>
	public float getProgress () {
        // Example: with 512 of 2048 bytes consumed this returns 0.25; a length of 0 (no stream)
        // returns 1.
        var length = getLength();

	    if (length == 0)
	    {
	        //never return infinity or nan
	        return 1;
	    }

		return (float)getPosition () / (float)length;
	}

    
    /// <summary>
    /// Safe to call more than once; a second call returns early.
    /// </summary>
    public virtual void Dispose()
    {
        if (disposed)
        {
            return;
        }
        
        if (streamReader != null)
        {
            ((IDisposable) streamReader).Dispose();
        }

        disposed = true;
    }

    /// <summary>
    /// Pairs the text reader with the stream used to measure progress; both stay null when the
    /// input is rejected.
    /// </summary>
    struct StreamReaderInfo
    {
        public StreamReader streamReader;
		public Stream baseStream;
    }
}
