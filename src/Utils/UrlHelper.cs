/*
 * Drops the last slash-separated segment: "a/b/c" gives "a/b", "a/b/" gives "a/b", and "abc" gives
 * an empty string.
 */
using System;
namespace Utils
{
	public static class URLHelper
	{
		public static string GetParent(string uri)
		{
			string[] urlParts = uri.Split("/".ToCharArray());

			if (urlParts.Length > 0)
			{
				return String.Join("/", urlParts, 0, urlParts.Length - 1);
			}
			return String.Empty;
		}
	}
}
