/*
 * Marks a class with an integer command code and a metrics name, both fixed at construction; a
 * class can carry at most one, and subclasses don't inherit it.
 */
using System;

namespace RentaLia.Server.Commands.Shared
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public class RegisterCommandAttribute : Attribute
	{
        public int CommandCode { get; private set; }
		public string MetricsName { get; private set; }

        public RegisterCommandAttribute(int code, string metricsName)
		{
            CommandCode = code;
			MetricsName = metricsName;
		}
	}
}
