// Stand-in for B3.CoreKit's collection extensions.
using System;
using System.Collections.Generic;

namespace B3.CoreKit
{
	public static class CollectionExtensions
	{
		// Depth first, the node itself first; a node's children are asked for only after it has been yielded.
		public static IEnumerable<T> Traverse<T>(this T node, Func<T, IEnumerable<T>> childrenOf)
		{
			yield return node;
			foreach (var child in childrenOf(node))
			{
				foreach (var descendant in child.Traverse(childrenOf))
				{
					yield return descendant;
				}
			}
		}

		public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
		{
			return dictionary.TryGetValue(key, out var value) ? value : default;
		}
	}
}
