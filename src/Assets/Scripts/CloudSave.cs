/*
 * Packs save data for cloud storage: CloudSaveData maps string keys to serializable chunk objects
 * and turns the whole set into bytes and back with BinaryFormatter. The chunk under "metadata" is
 * a CloudSaveMetadata holding a save id and a UTC timestamp. That timestamp decides whether cloud
 * data is newer than local, and the metadata also lists the ids already merged into the session.
 * Loading passes every type name in the stream through CloudSaveBinder, so a stream naming a type
 * outside its allow-list fails with an exception instead of producing objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[Serializable]
public class CloudSaveMetadata
{
    /// <summary>
    /// Free-form string settings such as the save id and timestamp; getData returns the caller's
    /// default for any missing key.
    /// </summary>
    private Dictionary<string, string> data;

    // list of SDK IDs that have had cloud data merged in to local game session
    private List<string> merged;

    public CloudSaveMetadata() {
        data = new Dictionary<string, string>();
        merged = new List<string>();
    }

    public void setData( string key, string value ) {
        data[key] = value;
    }

    /// <summary>
    /// True only when the stored cloud time is strictly later than the local save time; equal times
    /// keep the local data.
    /// </summary>
    public bool shouldOverwrite(DateTime localSaveTimestamp) {
        var cloudTimestamp = getTimestamp();
        return cloudTimestamp > localSaveTimestamp;
    }

    /// Determine if cloud data should be merged into local chunks, identified by SDKID.
    public bool shouldMerge(string id) {
// Logs the merged ids, then answers true for any id that markMerged has not yet recorded.
DebugConsoleView.writeLine( "CloudSaveData.shouldMerge( " + id + " ) - checking metadata" );
foreach( string m in merged ) {
DebugConsoleView.writeLine( "merged ID: " + m );
}
        return !merged.Contains(id);
    }

    /// Markes a chunk identified by SDKID as having been merged into local data.
    public void markMerged(string id ) {
        // Adding only absent ids keeps the list free of duplicates.
        if( !merged.Contains(id) ) {
            merged.Add(id);
        }
    }

    public void setTimestamp() {
        var now = System.DateTime.UtcNow;
        // The RFC 1123 "r" pattern keeps whole seconds and labels the time as GMT. The read-back
        // below goes through getTimestamp only to log the result.
        var refString = now.ToString("r");
        Debug.LogFormat("cloud save timestamp: {0}", refString );
        setData("timestamp", refString);
        var timestamp = getTimestamp().ToShortDateString();
        Debug.LogFormat("timestamp readback: {0}", timestamp);
    }

    public DateTime getTimestamp() {
        // A missing timestamp yields an empty string, with DateTime.MinValue passed as the
        // fallback. If that fallback comes back, shouldOverwrite is false for every local time.
        var timestampString = getData("timestamp", string.Empty);
        return Tether.ProgressModel.parseTimestamp( "cloud save", timestampString, DateTime.MinValue );
    }

    public string getData( string key, string def ) {
        if ( data.ContainsKey(key) ) {
            return data[key];
        }
        return def;
    }
}

[Serializable]
public class CloudSaveData
{
    // represents the local CSD version format at build time
    // used to informa cloud data use
    public static int CurrentVersion = 1;

    /// <summary>
    /// Taken from CurrentVersion only for new instances. After load it holds the value stored in
    /// the bytes, since BinaryFormatter does not run this constructor.
    /// </summary>
    public int version;
    /// <summary>
    /// Holds whatever objects addChunk stored, typed as object so any serializable chunk fits; all
    /// of them are written and read in one stream.
    /// </summary>
    public Dictionary<string, object> chunks;

    public CloudSaveData() {
        version = CurrentVersion;
        chunks = new Dictionary<string, object>();
    }

    /// <summary>
    /// Every type named in the stream goes through CloudSaveBinder, and a disallowed or unknown
    /// type throws SerializationException. A root object that is not CloudSaveData throws
    /// InvalidCastException at the cast. Both reach the caller.
    /// </summary>
    public static CloudSaveData load( byte[] raw )
    {
DebugConsoleView.writeLine( "CloudSaveData.load" );
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new CloudSaveBinder();
        MemoryStream ms = new MemoryStream( raw );

        CloudSaveData csd = (CloudSaveData)bf.Deserialize(ms);
        return csd;
    }

    /// <summary>
    /// Serializes without the binder, which only matters when reading. With check, the bytes are
    /// loaded back through the binder and dumped, so a chunk type the binder rejects throws here.
    /// </summary>
    public static byte[] save( CloudSaveData csd, bool check = false )
    {
        BinaryFormatter bf = new BinaryFormatter();

        MemoryStream ms = new MemoryStream();
        bf.Serialize(ms, csd);

        byte[] raw = ms.ToArray();

        if( check ) {
            var csd2 = CloudSaveData.load( raw );
            csd2.dump();
        }

        return raw;
    }

    /// <summary>
    /// Logs the version, then copies each ProgressSaveData chunk into a fresh ModeData and logs it
    /// only when the key starts with "mode.Classic"; other chunks are skipped.
    /// </summary>
    public void dump() {
        Debug.LogFormat( "csd version {0}", version );
        Debug.LogFormat( "chunks found:" );
        foreach( var pair in chunks ) {
            var p = pair.Value as Tether.ProgressSaveData;
            if( p != null ) {
                var md = new Tether.ProgressModel.ModeData();
                p.copyTo( md );
                if( pair.Key.StartsWith( "mode.Classic" ))
                {
                    Debug.LogFormat( " - {0}", pair.Key );
                    md.dump();
                }
            }
        }
    }

    /// <summary>
    /// The serializable check looks at T as written, not at the runtime type of data, and throws
    /// before anything is stored. An existing chunk under the same key is replaced.
    /// </summary>
    public void addChunk<T>( string key, T data ) where T : new() {
        // ensure that the object we're storing is serializable
        if (!typeof(T).IsSerializable && !typeof(ISerializable).IsAssignableFrom(typeof(T)))
        {
            throw new System.InvalidOperationException("A serializable Type is required");
        }
        chunks[key] = data;
    }

    /// <summary>
    /// A missing key and a chunk of another type both return null, because the cast uses as.
    /// </summary>
    public T getChunk<T>( string key ) where T : class
    {
        if (chunks.ContainsKey(key)) {
            return (chunks[key] as T);
        }
        return null;
    }

    /// <summary>
    /// Returns the stored metadata. When it is missing or of another type, it creates one holding
    /// the save id from GameServicesModel and stores it, so this call can change chunks.
    /// </summary>
    public CloudSaveMetadata getMetadata() {
        try {
            var data = getChunk<CloudSaveMetadata>("metadata");
            if( data != null ) {
                return data;
            }
        } catch (System.Exception) {
            DebugConsoleView.writeLine( "Unable to parse existing metadata chunk" );
        }
        var csd = new CloudSaveMetadata();
        csd.setData( "saveId", Tether.GameServicesModel.Instance.getSaveId() );
        addChunk( "metadata", csd );
        return csd;
    }

    // only lets the game's own types, simple values and generic collections of them be read back
    private sealed class CloudSaveBinder : SerializationBinder
    {
        /// <summary>
        /// Type.GetType returns null for a name it cannot resolve, which is rejected like a type
        /// outside the allow-list; either way the whole load fails.
        /// </summary>
        public override Type BindToType( string assemblyName, string typeName ) {
            Type type = Type.GetType( typeName + ", " + assemblyName );
            if( type == null || !isAllowed( type ) ) {
                throw new SerializationException( "Type not allowed in cloud save: " + typeName );
            }
            return type;
        }

        private static bool isAllowed( Type type ) {
            // Arrays are judged by their element type, so string[] passes and an array of a
            // rejected type fails.
            if( type.IsArray ) {
                return isAllowed( type.GetElementType() );
            }
            // A generic type passes only if every argument passes and then its open definition
            // does. Dictionary<string,object> passes, while a List of a UnityEngine type fails
            // because that type is in neither allowed assembly.
            if( type.IsGenericType ) {
                foreach( Type arg in type.GetGenericArguments() ) {
                    if( !isAllowed( arg ) ) {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }
            // Anything defined in the same assembly as CloudSaveData is allowed.
            if( type.Assembly == typeof(CloudSaveData).Assembly ) {
                return true;
            }
            // Outside the game assembly, only the core library that defines object is considered.
            if( type.Assembly != typeof(object).Assembly ) {
                return false;
            }
            if( type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan) ) {
                return true;
            }
            // The remaining core types pass only from System.Collections.Generic, which also
            // covers helpers a Dictionary stores with its entries, such as its comparer and
            // KeyValuePair.
            return type.Namespace == "System.Collections.Generic";
        }
    }
}
