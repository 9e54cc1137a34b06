/*
 * Marks a class with a single integer external-state code; at most one per class, not inherited by
 * subclasses.
 */
using System;

namespace RentaLia.Server.Commands.Shared
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class RegisterExternalStateAttribute : Attribute
	{
		public int ExternalStateCode { get; private set; }

		public RegisterExternalStateAttribute(int code)
		{
			ExternalStateCode = code;
		}
	}
}
