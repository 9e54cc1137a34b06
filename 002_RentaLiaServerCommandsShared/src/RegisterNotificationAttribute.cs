/*
 * Marks a class with a single integer notification code; at most one per class, not inherited by
 * subclasses.
 */
using System;

namespace RentaLia.Server.Commands.Shared
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class RegisterNotificationAttribute : Attribute
	{
		public int NotificationCode { get; private set; }

		public RegisterNotificationAttribute(int code)
		{
			NotificationCode = code;
		}
	}
}
