using System;
using System.Collections.Generic;

public static class Common
{
	/// <summary>
	/// Adds every entry of the collection whose key is not yet in the source dictionary.
	/// </summary>
	/// <typeparam name="T">Key type.</typeparam>
	/// <typeparam name="S">Value type.</typeparam>
	/// <param name="source">Dictionary the entries are added to. This should not be null.</param>
	/// <param name="collection">Dictionary whose entries are added. This should not be null.</param>
	public static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
	{
		if (collection == null)
		{
			throw new ArgumentNullException("Collection is null");
		}

		foreach (var item in collection)
		{
			// Keys already in source keep their values. Duplicates are skipped, never overwritten.
			if (!source.ContainsKey(item.Key))
			{
				source.Add(item.Key, item.Value);
			}
		}
	}
}
