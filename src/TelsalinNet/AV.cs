using System.IO;

namespace TelsalinNet
{
	/// <summary>
	/// The APL characters that generated code is written with, by name.
	/// </summary>
	public static class AV
	{
		public enum I
		{
			L, N, U, add, and, comment, cr, diamond, enclose, equal, explicit_handler, forward_slash, greater_than,
			greater_than_or_equal_to, inverted_commas, less_than, less_than_or_equal_to, lf, lhs, logic_and, logic_or,
			lparen, multiply, not_equal, nul, omega, quad, quad_slash, quote, ravel, rho, rparen, semicolon, subtract,
			tab, zero
		}

		// In the order of I.
		private const string chars = "LNU+\u2227\u235D\r\u22C4\u2282=\u2207/>\u2265\"<\u2264\n\u2190\u2227\u2228(\u00D7\u2260\0\u2375\u2395\u2341',\u2374);-\t0";

		public static char U(I i)
		{
			return chars[(int)i];
		}

		/// <summary>
		/// An expression that yields the character, for one that can't stand in a quoted string;
		/// in parentheses when it is to be joined to other items.
		/// </summary>
		public static string Indexed(I i, bool parenthesise)
		{
			string e = U(I.quad) + "UCS " + (int)U(i);
			return parenthesise ? "(" + e + ")" : e;
		}

		public static void Write(TextWriter w, I i)
		{
			w.Write(U(i));
		}

		public static void Write(TextWriter w, string s)
		{
			w.Write(s);
		}

		public static void WriteLine(TextWriter w, I i)
		{
			w.WriteLine(U(i));
		}

		public static void WriteLine(TextWriter w, string s)
		{
			w.WriteLine(s);
		}
	}
}
