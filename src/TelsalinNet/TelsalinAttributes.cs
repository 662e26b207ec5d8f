/*
 * Declares assembly-only attributes that each keep their single constructor argument in a public
 * readonly field, plus shared empty arrays for callers that need a zero-length list.
 */
using System;

/// <summary>
/// Assembly attributes that an exported workspace carries, applied through CustomAttributeBuilder.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class TelsalinDebugAttribute : Attribute
{
	public readonly int Debug;
	public TelsalinDebugAttribute(int debug) { Debug = debug; }
}
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class TelsalinIsolationAttribute : Attribute
{
	public readonly int Isolation;
	public TelsalinIsolationAttribute(int isolation) { Isolation = isolation; }
}
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class TelsalinCommandLineAttribute : Attribute
{
	public readonly string CommandLine;
	public TelsalinCommandLineAttribute(string cmdline) { CommandLine = cmdline; }
}
/// <summary>
/// The saved workspace, as bytes.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class BinaryAttribute : Attribute
{
	/// <summary>
	/// The field holds the array passed in, not a copy, so later changes to that array show through
	/// here.
	/// </summary>
	public readonly byte[] Workspace;
	public BinaryAttribute(byte[] ws) { Workspace = ws; }
}

namespace TelsalinNet
{
	public static class Utils
	{
		/// <summary>
		/// Safe to share, since a zero-length array has no elements to change.
		/// </summary>
		public static readonly object[] EmptyObjectArray = new object[0];
		public static readonly Type[] EmptyTypeArray = new Type[0];
	}
}
