/*
 * Holds one error message per field name, with reads and writes serialized on _locker. Writing
 * through the indexer or through AddError replaces any earlier message for that field.
 */
using System.Collections.Generic;

namespace Utils
{
	public class ErrorCollection {
		
		private readonly Dictionary<string, string> _errorByFieldName
			= new Dictionary<string, string>();
		
		private readonly object _locker = new object();

		public ErrorCollection () {}

		public string this[string fieldName]
		{
			get
			{
				lock (_locker)
				{
					// A missing field gives null rather than throwing.
					if (!_errorByFieldName.ContainsKey(fieldName))
						return null;
					return _errorByFieldName[fieldName];
				}
			}
			set
			{
				lock (_locker)
					_errorByFieldName[fieldName] = value;
			}
		}

		public int Count
		{
			get
			{
				return _errorByFieldName.Count;
			}
		}

    /// <summary>
    /// Callers hold _locker; the argument is a field-name key, and a missing key is ignored.
    /// </summary>
    private void removeErrorInternal(string error)
    {
      if (_errorByFieldName.ContainsKey(error))
      {
          _errorByFieldName.Remove(error);
      }
    }

		public void AddError (string fieldName, string error)
		{
      lock(_locker)
      {
			  // Removing first lets Add succeed when the field already has a message, so the net
			  // effect equals the indexer setter.
			  removeErrorInternal(fieldName);
			  _errorByFieldName.Add(fieldName, error);
			  return;
		  }
		}

		public void RemoveError (string fieldName)
		{
      lock (_locker)
      {
        removeErrorInternal(fieldName);
      }
		}

		public bool ContainsError (string fieldName)
		{
			lock(_locker)
				return _errorByFieldName.ContainsKey(fieldName);
		}

		public bool HasError
		{
      get
			{
				return _errorByFieldName.Count > 0;
			}
		}

		public void Clear ()
		{
      lock (_locker)
              _errorByFieldName.Clear ();
		}
	}
}
