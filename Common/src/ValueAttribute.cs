/*
 * An attribute that attaches one string value to any kind of target.
 */
using System;

namespace Common
{
	[AttributeUsage(AttributeTargets.All)]
	public class ValueAttribute : Attribute
	{
		public ValueAttribute(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
