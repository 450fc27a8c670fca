using System;

namespace gob
{
	/// <summary>
	/// This is a base class for the functions exposed to JScript via the global object app.
	/// To create new functions you simply add a public method here, then recompile.
	/// This allows the developer to add further functionality into the scripting environment,
	/// or allows for specialised variants of the program (like muliple programs from the 
	/// same source but with different functions) and they are totally
	/// type-safe unlike many other dynamic script engines.
	/// </summary>
	public class ScriptApplication
	{
		/// <summary>
		/// Every public method here is callable from scripts as app.&lt;name&gt;.
		/// </summary>
		public ScriptApplication()
		{
		}

		/// <summary>
		/// Displays a message box with a single OK button containing a string.
		/// </summary>
		/// <param name="s">String Expression to display in dialog.</param>
		public void alert(string s)
		{
			ThisApplication.MsgBox(s);
		}

		public void log(string s)
		{
			ThisApplication.AddLogMessage(s);
		}

		public void clearlog()
		{
			ThisApplication.ClearLogMessages();
		}

		/// <summary>
		/// Busy-waits while pumping messages so the UI keeps repainting. This uses a full CPU, lets
		/// other UI handlers run in the meantime, and returns at once for ms of 0 or less.
		/// </summary>
		public void Sleep(int ms)
		{
			DateTime now = DateTime.Now;

			// wait for ms milliseconds before returning
			while( (DateTime.Now - now).TotalMilliseconds < ms )
			{
				System.Windows.Forms.Application.DoEvents();
			}
		}
	}
}
