/*
 * Routes Trace and Debug assertion failures to a Yes/No message box. The static constructor of
 * MELRILIXAssert replaces all trace listeners with MyDefaultTraceListener. Its Fail finds the
 * first stack frame outside this file, appends any detail text, and passes the message, file and
 * line to AssertErrorHandler. Answering No calls Debug.Fail with the composed message. Nothing is
 * installed until the MELRILIXAssert type is first used, because its static constructor runs only
 * then.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace GalnoRix
{
	internal class MyDefaultTraceListener : DefaultTraceListener
	{
		private AssertErrorHandlerDelegate fAssertErrorHandlerDelegate;
		public MyDefaultTraceListener(AssertErrorHandlerDelegate myHandler)
		{
			fAssertErrorHandlerDelegate = myHandler;
		}

		public override void Fail(string message)
		{
			this.Fail(message, String.Empty);
		}

		public override void Fail(string message, string detailMessage)
		{
			string fileName = String.Empty;
			int lineNumber = -1;
			StackTrace stackTrace = new StackTrace(true);
			// Find first stack frame with a file name outside the MELRILIXAssert.cs file
			for (int i = 0; i < stackTrace.FrameCount && (
										(String.IsNullOrEmpty(fileName)) ||
										(fileName.Contains(@"MELRILIXAssert.cs"))); i++)
			{
				StackFrame stackFrame = stackTrace.GetFrame(i);
				fileName = stackFrame.GetFileName();
				lineNumber = stackFrame.GetFileLineNumber();
			}
			string msg = message;
			if (!String.IsNullOrEmpty(detailMessage))
			{
				// The detail text goes on its own line, between CRLF pairs.
				msg += ("\r\n" + detailMessage + "\r\n");
			}
			fAssertErrorHandlerDelegate(msg, fileName, lineNumber, null);
		}
	}

	public class MELRILIXAssert
	{
		//  Assert utility

		private const string CRLF = "\r\n";

		private static void AssertErrorHandler(string Message,
											   string Filename, int LineNumber, object ErrorAddr)
		{
			string myMsg = Message + " (" + Filename + ", line " +
				LineNumber + ").";
			// Runs only when the user answers No.
			if (MessageBox.Show(myMsg + CRLF + CRLF +
								"Assert is raised.  Do you want to continue ?", "MELRILIX Assert",
					MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
			{
				Debug.Fail(myMsg);
			}
		}

		static MELRILIXAssert()
		{
			TraceLog.DeepTrace("MELRILIXAssert.pas", "Initialization starts");
			// Clearing the collection removes the default listener, so only the handler added next
			// receives failures.
			Trace.Listeners.Clear();
			Trace.Listeners.Add(new MyDefaultTraceListener(AssertErrorHandler));
			TraceLog.DeepTrace("MELRILIXAssert.pas", "Initialization ends");
		}
	}
}
