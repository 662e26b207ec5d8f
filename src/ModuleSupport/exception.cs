/*
 * Defines the exceptions raised when a module fails to load, plus a process-wide list of cleanup
 * callbacks. ModuleLoadExceptionHandlerException pairs the primary failure, held as
 * InnerException, with a second exception raised while handling it. It keeps both through
 * serialization under the key NestedException and prints both in ToString. ModuleUninitializer is
 * a single Stack of EventHandler delegates created by its static constructor. AddHandler pushes
 * onto it under a shared lock; when the domain unloads or the process exits, the same lock is
 * taken and every stored handler is invoked, most recently added first.
 */
using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Runtime.Serialization;

namespace ModuleSupport
{
	[Serializable]
	internal class Exception : System.Exception
	{
		protected Exception(SerializationInfo info, StreamingContext
context) : base(info, context)
		{
		}

		public Exception(string
			message, System.Exception
innerException) : base(message, innerException)
		{
		}

		public Exception(string
			message) : base(message)
		{
		}
	}
	[Serializable]
	internal class ModuleLoadException : System.Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext
context) : base(info, context)
		{
		}

		public ModuleLoadException(string
			message, System.Exception
innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string
			message) : base(message)
		{
		}
	}
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private System.Exception
_nestedException;

		/// <summary>
		/// Slots: 0 is the exception's type, 1 its Message, 2 the primary (inner) exception's text,
		/// 3 the nested exception's text. An empty slot leaves the marker lines with nothing
		/// between them.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context
) : base(info, context)
		{
			// Reads back the value that GetObjectData stored; the key and declared type must stay
			// the same as there, or deserialization cannot find it.
			NestedException = ((System.Exception
)info.GetValue(
				"NestedException", typeof(System.Exception
)));
			GC.KeepAlive(this);
		}

		public ModuleLoadExceptionHandlerException(string
message, System.Exception
innerException, System.Exception
nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public System.Exception
NestedException
		{
			get
			{
				return _nestedException;
			}
			set
			{
				_nestedException = value;
			}
		}

		public override string
ToString()
		{
			object[] args;
			string nestedText;
			string innerText;
			if (InnerException != null)
			{
				innerText = InnerException.ToString();
			}
			else
			{
				innerText = String.Empty;
			}
			if (NestedException != null)
			{
				nestedText = NestedException.ToString();
			}
			else
			{
				nestedText = String.Empty;
			}
			args = new object[4];
			args[0] = GetType();
			args[1] = (Message != null) ? Message : string.Empty;
			args[2] = (innerText != null) ? innerText : string.Empty;
			args[3] = (nestedText != null) ? nestedText : string.Empty;
			string text = string.Format(formatString, args);
			GC.KeepAlive(this);
			return text;
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo
info, StreamingContext
context)
		{
			base.GetObjectData(info, context);
			Type
			type = typeof(System.Exception);
			System.Exception
			nestedException = NestedException;
			info.AddValue("NestedException", nestedException, type);
			GC.KeepAlive(this);
		}
	}
	internal class ModuleUninitializer : Stack
	{
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// PrepareDelegate readies the handler for the constrained region it is later called
			// in. lockTaken tells the finally block whether Enter succeeded before Exit is called.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is created before the singleton, so it is set by the time AddHandler can be
			// reached.
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += handler;
			// Both events go to the same handler: DomainUnload covers a non-default domain being
			// unloaded, and ProcessExit covers the end of the process.
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(@lock, ref lockTaken);
				// Stack enumeration runs from top to bottom, so handlers pushed A then B are
				// called B then A. If one throws, the rest are skipped and the finally block still
				// releases the lock.
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : System.Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext
context) : base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
