// Stands in for MapReduce.NET's CustomDictionary: a hash map keyed like Dictionary (Add throws on a duplicate key).
using System.Collections.Generic;

namespace MapReduce.NET.Collections
{
    public class CustomDictionary<TKey, TValue> : Dictionary<TKey, TValue> { }
}
