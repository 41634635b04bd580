/*
 * Declares the attribute the compiler uses to mark extension methods and their classes.
 */
using System;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(
		AttributeTargets.Assembly |
		AttributeTargets.Class |
		AttributeTargets.Method)]
	public sealed class ExtensionAttribute : Attribute { }
}
