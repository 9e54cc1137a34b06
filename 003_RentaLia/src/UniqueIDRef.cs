using System;

/// <summary>
/// A serialisable reference to an object or scene by its UniqueID, resolved through DataManager.
/// A value that was never assigned has a null ID.
/// </summary>
[Serializable]
public struct UniqueIDRef : IEquatable<UniqueIDRef>
{
    public string ID;

    public static implicit operator UniqueIDRef(UniqueID uniqueID)
    {
        return new UniqueIDRef { ID = uniqueID != null ? uniqueID.ID : null };
    }

    /// <summary>
    /// True when the reference points at something.
    /// </summary>
    public static implicit operator bool(UniqueIDRef reference)
    {
        return !string.IsNullOrEmpty(reference.ID);
    }

    public static bool operator ==(UniqueIDRef a, UniqueIDRef b)
    {
        return a.ID == b.ID;
    }

    public static bool operator !=(UniqueIDRef a, UniqueIDRef b)
    {
        return a.ID != b.ID;
    }

    public bool Equals(UniqueIDRef other)
    {
        return ID == other.ID;
    }

    public override bool Equals(object obj)
    {
        return obj is UniqueIDRef && Equals((UniqueIDRef)obj);
    }

    public override int GetHashCode()
    {
        return ID != null ? ID.GetHashCode() : 0;
    }

    public override string ToString()
    {
        return ID;
    }
}
