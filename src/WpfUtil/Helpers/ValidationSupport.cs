/*
 * Keeps named validation rules, each a callback that returns an error text or null. Rules are held
 * both in named groups and in one flat index by name. Validate runs every rule of one group, while
 * the string indexer runs one rule by name. Both record results in ErrorCollection and raise
 * Validated. Each rule receives a first flag that stays true only through the earliest calls after
 * construction or Reset.
 */
using System;
using System.Collections.Generic;
using Utils;
using System.ComponentModel;

namespace WpfUtil.Helpers
{
	public class ValidationSupport : INotifyPropertyChanged
	{
		/// <summary>
		/// The argument is the current first flag from DoValidation, and a null return means the
		/// rule passed.
		/// </summary>
		public delegate string Rule(bool first); // null if success

		ErrorCollection _errorCollection;
		bool _errorVisibility;
		Dictionary<string, Dictionary<string, Rule>> _rules; // Group name, <Rule name, Rule delegate>
		/// <summary>
		/// Flat index of every rule by name across all groups; the indexer looks rules up here.
		/// </summary>
		Dictionary<string, Rule> _rulesDictionary;

		bool _first = true;
		long _numberOfValidationCalls;
		bool _throwOnInvalidPropertyName = true;

		public ValidationSupport()
		{
			Init();
		}

		public ErrorCollection ErrorCollection
		{
			get
			{
				return _errorCollection;
			}
			set
			{
				_errorCollection = value;
			}
		}

		public bool ErrorVisibility
		{
			get
			{
				return _errorVisibility;
			}
			set
			{
				_errorVisibility = value;
				OnPropertyChanged("ErrorVisibility");
			}
		}

		public void AddValidationGroup(string groupName)
		{
			if (!_rules.ContainsKey(groupName))
			{
				_rules.Add(groupName, new Dictionary<string, Rule>());
			}
		}

		public void AddValidationRule(string name, Rule rule)
		{
			AddValidationRule(string.Empty, name, rule);
		}

		public void AddValidationRule(string name, Func<string> rule)
		{
			AddValidationRule(name, (c) => rule());
		}

		public void AddValidationRule(string groupName, string name, Func<string> rule)
		{
			AddValidationRule(groupName, name, (c) => rule());
		}

		/// <summary>
		/// Names must be unique across all groups. A repeat within one group throws from the
		/// group's Add. A repeat in a different group throws from the flat index's Add, leaving the
		/// rule in the group only.
		/// </summary>
		public void AddValidationRule(string groupName, string name, Rule rule)
		{
			AddValidationGroup(groupName);
			_rules[groupName].Add(name, rule);

			_rulesDictionary.Add(name, rule);
		}

		public void Reset()
		{
			_first = true;
			_numberOfValidationCalls = 0;
		}

		public bool Validate()
		{
			return Validate(string.Empty);
		}

		public bool Validate(string groupName)
		{
			bool isValid = true;

			// Clears errors from every group before rerunning only this one, so other groups'
			// errors vanish until those groups run again.
			ErrorCollection.Clear();

			// An unknown group name throws KeyNotFoundException; the empty-named group always
			// exists from Init.
			var rules = _rules[groupName];
			foreach (var item in rules)
			{
				var rule = item.Value;
				var res = DoValidation(item.Key, rule);
				// The loop never stops early: every rule runs and records its error even after one
				// has failed.
				isValid = isValid && string.IsNullOrEmpty(res);
			}

			OnValidated();

			return isValid;
		}

		protected void OnValidated()
		{
			if (Validated != null)
				Validated(this, EventArgs.Empty);
		}

		public virtual string this[string columnName]
		{
			get
			{
				string result = null;

				Rule rule = null;
				// A name with no rule leaves rule null, which DoValidation turns into a null
				// result with the errors unchanged.
				_rulesDictionary.TryGetValue(columnName, out rule);
				result = DoValidation(columnName, rule);

				OnValidated();
				OnPropertyChanged("HasError");
				OnPropertyChanged("Error");

				return result;
			}
		}

		void Init()
		{
			_rules = new Dictionary<string, Dictionary<string, Rule>>();
			_rules.Add(string.Empty, new Dictionary<string, Rule>());

			_rulesDictionary = new Dictionary<string, Rule>();

			_errorCollection = new ErrorCollection();
		}

		public bool HasError
		{
			get
			{
				// True while any rule from any group has a recorded error.
				return ErrorCollection.Count != 0;
			}
		}

		string DoValidation(string name, Rule rule)
		{
			_numberOfValidationCalls++;

			// The flag drops once calls exceed twice the number of groups, not rules. With only
			// the default group, calls one and two get true and the third onward false. Indexer
			// and Validate calls share this count.
			if (_numberOfValidationCalls > _rules.Count * 2)
				_first = false;

			string result = null;
			if (rule != null)
			{
				result = rule(_first);
				if (result != null)
				{
					ErrorCollection.AddError(name, result);
				}
				else
				{
					ErrorCollection.RemoveError(name);
				}
			}
			return result;
		}

		#region Validated

		public event EventHandler Validated;

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propName));
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}
		#endregion

		#region ViewModel Notification
		/// <summary>
		/// Conditional("DEBUG") removes calls to this method from builds without DEBUG defined, so
		/// the check exists only in debug builds.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real,  
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;

				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		public bool ThrowOnInvalidPropertyName
		{
			get
			{
				return _throwOnInvalidPropertyName;
			}
			set
			{
				_throwOnInvalidPropertyName = value;
			}
		}
		#endregion
	}
}
