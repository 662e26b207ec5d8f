/*
 * Defines an exception for attempts to change the type or shape of a by-ref value, plus static
 * diagnostic properties. The properties read create and dispose counters from BridgeModule and
 * return fixed special doubles (extremes, NaN, negative infinity) as a scalar, a vector or a
 * matrix.
 */
using System;

namespace Telsalin
{
	[Serializable]
	public class ByRefException : Exception
	{
		public ByRefException() : base("Attempt to change type or shape of value")
		{
		}

		public ByRefException(string msg) : base(msg)
		{
		}
	}

	/// <summary>
	/// Diagnostics to verify that marshalling occurs properly
	/// </summary>
	public class Diagnostics
	{
		/// <summary>
		/// Each get calls BridgeModule again, so nothing is cached here.
		/// </summary>
		public static long CreateCount
		{
			get { return BridgeModule.ToTelsalinCreateCount(); }
		}

		public static long DisposeCount
		{
			get { return BridgeModule.ToTelsalinDisposeCount(); }
		}
		public static double[] Doubles_1
		{
			get
			{
				double[] darr = new double[2];
				darr[0] = double.MinValue;
				darr[1] = double.MaxValue;
				return darr;
			}
		}
		public static double NaNs_0
		{
			get 
			{
				return double.NaN;
			}
		}
		public static double[] NaNs_1
		{
			get 
			{
				double[] darr = new double[2];
				darr[0] = double.NaN;
				darr[1] = double.NegativeInfinity;
				return darr;
			}
		}

		public static double[,] NaNs_2
		{			
			get {
				// Two rows and one column: NaN at [0,0] and negative infinity at [1,0].
				double[,] darr = new double[2,1];
				darr[0, 0] = double.NaN;
				darr[1,0] = double.NegativeInfinity;
				return darr;
			}
		}

	}
}
