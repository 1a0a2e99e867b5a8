/*
 * Copies object graphs by a binary serialization round-trip, and walks trees given by a child
 * selector that treats a null child list as a leaf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Utils.Abstraction
{
	public static class ObjectExt
	{
		public static T DeepClone<T>(T @this)
		{
			var memStr = new MemoryStream();
			var formatter = new BinaryFormatter();
			formatter.Serialize(memStr, @this);
			memStr.Position = 0;
			var result = (T)formatter.Deserialize(memStr);
			memStr.Close();
			return result;
		}

		/// <summary>
		/// Tests all direct children before descending into any, so a shallower match wins; a match
		/// equal to default(T) reads as not found.
		/// </summary>
		public static T GetFirstDeep<T>(T root, Func<T, IEnumerable<T>> deepSelector, Predicate<T> predicate)
		{
			IEnumerable<T> childs = deepSelector.Invoke(root);
			if (childs != null)
			{
				foreach (T item in childs)
					if (predicate.Invoke(item))
						return item;
				foreach (T item in childs)
				{
					T found = GetFirstDeep<T>(item, deepSelector, predicate);
					if (!object.Equals(found, default(T)))
						return found;
				}
			}
			return default(T);
		}

		/// <summary>
		/// Yields each node's descendants before the node itself, so children come before their
		/// parents; the root is never yielded.
		/// </summary>
		public static IEnumerable<T> GetAllChildsDeep<T>(T root, Func<T, IEnumerable<T>> deepSelector)
		{
			IEnumerable<T> childs = deepSelector.Invoke(root);
			if (childs != null)
			{
				foreach (T item in childs)
				{
					foreach (T child in GetAllChildsDeep<T>(item, deepSelector))
						yield return child;
					yield return item;
				}
			}
		}
	}
}
