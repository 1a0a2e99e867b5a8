/*
 * Attribute for classes, carrying a flag for notifying the user on repeats (default true) and a
 * MessageType (default Error).
 */
using System;

namespace Utils
{
	#region Active Classes
	[AttributeUsage(AttributeTargets.Class)]
	public class ExceptionDescriptor : Attribute
	{
		private bool _notifyUserOnRepeat = true;
		private MessageType _type = MessageType.Error;

		public bool NotifyUserOnRepeat
		{
			get { return this._notifyUserOnRepeat; }
			set { _notifyUserOnRepeat = value; }
		}
		public MessageType Type
		{
			get { return this._type; }
			set { _type = value; }
		}
	}
	#endregion
}
