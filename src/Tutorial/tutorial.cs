/*
 * Gives the index web control one shared interpreter object, built once in its type initializer
 * after the loader type's own static setup has run, followed by a static setup hook; instances can
 * also use the base control's rendering.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.Win32;

namespace Telsalin
{
	public class TelsalinLocalBridgeLoader
	{
		internal static System.Reflection.Assembly bridge;

		/// <summary>
		/// An explicit static constructor makes the runtime initialize this type when bridge is
		/// first read, which the index initializer relies on.
		/// </summary>
		static TelsalinLocalBridgeLoader()
		{
		}
	}
}

namespace Tutorial
{

	public class index : System.Web.UI.Control
	{
		private static Telsalin.ToTelsalin staticInterpreter;
		private Telsalin.ToTelsalin interpreter;
		private int error;
		private bool isErrorSet;
		private int GetError()
		{
			return error;
		}
		private void DefaultAction()
		{
		}
		private static void InitializeStatic()
		{
		}
		/// <summary>
		/// Calls Control.Render, which renders this control's child controls into writer.
		/// </summary>
		public void RenderBase(HtmlTextWriter writer)
		{
			base.Render(writer);
		}
		static index()
		{
			// Reading this field first runs TelsalinLocalBridgeLoader's static constructor, so its
			// setup happens before the interpreter below is created.
			_ = Telsalin.TelsalinLocalBridgeLoader.bridge;
			staticInterpreter = new Telsalin.ToTelsalin(Assembly.GetExecutingAssembly(), "tutorial", "Tutorial.index", 1, typeof(index), null, null, (Telsalin.TelsalinInterpreter)null);
			// Runs after staticInterpreter is assigned, so it can use it.
			InitializeStatic();
		}
	}
}
