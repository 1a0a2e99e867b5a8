/*
 * Builds a query string plus an optional fragment from added name/value pairs. For example, a=1
 * and b=2 with tag x give "?a=1&b=2#x", with pairs in the dictionary's enumeration order.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
	[Serializable]
	public class UrlParameters
	{
		private Dictionary<string, string> _parameters = new Dictionary<string, string>();

		public UrlParameters()
		{
		}

		public UrlParameters(string hashTag)
		{
			HashTag = hashTag;
		}

		public void AddParameter(string name, string value)
		{
			// Dictionary.Add throws on a repeated name, and values go in without URL encoding.
			_parameters.Add(name, value);
		}

		public string HashTag { get; set; }

		public override string ToString()
		{
			// With no parameters and no tag the result stays null rather than an empty string.
			string returnedString = null;
			bool isFirst = true;
			foreach (string key in _parameters.Keys)
			{
				if (isFirst)
				{
					returnedString = "?";
					isFirst = false;
				}
				else
					returnedString += "&";
				returnedString += string.Format("{0}={1}", key, _parameters[key]);
			}
			if (!string.IsNullOrEmpty(HashTag))
				returnedString += string.Format("#{0}", HashTag);
			return returnedString;
		}
	}
}
