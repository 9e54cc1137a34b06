#region

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace RSG.Promises
{
	/// <summary>
	///     A set of enumerable generic utility methods
	/// </summary>
	public static class EnumerableExt
	{
		/// <summary>
		///     Provides a consumable enumerable if the source is null
		/// </summary>
		public static IEnumerable<T> Empty<T>()
		{
			// A new zero-length array each call, so callers get a fresh empty sequence.
			return new T[0];
		}

		/// <summary>
		///     Like a ForEach but as an extension method and lazy
		/// </summary>
		public static IEnumerable<T> LazyEach<T>(this IEnumerable<T> source, Action<T> fn)
		{
			// Lazy: fn runs only as items are pulled, and again on every re-enumeration.
			foreach (var item in source)
			{
				fn(item);
				yield return item;
			}
		}

		/// <summary>
		///     Like a ForEach extension method for readability
		/// </summary>
		public static void Each<T>(this IEnumerable<T> source, Action<T> fn)
		{
			foreach (var item in source)
			{
				fn(item);
			}
		}

		/// <summary>
		///     Like a ForEach extension method for readability
		/// </summary>
		public static void Each<T>(this IEnumerable<T> source, Action<T, int> fn)
		{
			// The index counts from zero in the order the source yields items.
			var i = 0;
			foreach (var item in source)
			{
				fn(item, i);
				i++;
			}
		}
	}
}
