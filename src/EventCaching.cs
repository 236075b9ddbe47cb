/// <summary>
/// Used by OpRaiseEvent to define how the server should handle the event.
/// </summary>
public enum EventCaching : byte
{
    /// <summary>Default value, the event is not cached.</summary>
    DoNotCache = 0x00,

    /// <summary>
    /// The obsolete members take implicit values 1, 2 and 3. AddToRoomCache is set to 4 explicitly,
    /// and 8 and 9 are unassigned.
    /// </summary>
    [System.Obsolete("Not yet supported by Photon.")]
    MergeCache,

    [System.Obsolete("Not yet supported by Photon.")]
    ReplaceCache,

    [System.Obsolete("Not yet supported by Photon.")]
    RemoveCache,

    /// <summary>Adds the event to the room's cache, so it is sent to users that join later.</summary>
    AddToRoomCache = 0x04,

    /// <summary>Adds the event to the room's global cache.</summary>
    AddToRoomCacheGlobal = 0x05,

    /// <summary>Removes events from the room's cache.</summary>
    RemoveFromRoomCache = 0x06,

    /// <summary>Removes cached events of actors that left.</summary>
    RemoveFromRoomCacheForActorsLeft = 0x07,

    /// <summary>Increases the cache slice index.</summary>
    SliceIncreaseIndex = 0x0A,

    /// <summary>Sets the cache slice index.</summary>
    SliceSetIndex = 0x0B,

    /// <summary>Purges a cache slice index.</summary>
    SlicePurgeIndex = 0x0C,

    /// <summary>Purges cache slices up to an index.</summary>
    SlicePurgeUpToIndex = 0x0D
}
