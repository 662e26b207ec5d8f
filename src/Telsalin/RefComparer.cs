/*
 * Orders index values by the objects they select in a shared array, using two static methods
 * invoked through reflection as less-than and greater-than tests.
 */
using System;
using System.Reflection;
using System.Collections;

namespace Telsalin
{
	internal class RefComparer : IComparer
	{
		object[] Refs;
		object[] Pair;
		MethodInfo LessThan;
		MethodInfo GreaterThan;

		public RefComparer(object[] refs, MethodInfo lt, MethodInfo gt)
		{
			this.Refs = refs;
			this.LessThan = lt;
			this.GreaterThan = gt;
			// One argument buffer is reused by every Compare call.
			this.Pair = new Object[2];
		}

		public virtual int Compare(object x, object y)
		{
			this.Pair[0] = this.Refs[Convert.ToInt32(x)];
			this.Pair[1] = this.Refs[Convert.ToInt32(y)];
			// Any nonzero result counts as true; less-than is tested first.
			if (Convert.ToInt32(this.LessThan.Invoke(null, this.Pair))!=0) return -1;
			if (Convert.ToInt32(this.GreaterThan.Invoke(null, this.Pair)) != 0) return 1;
			return 0;
		}
	}
}
