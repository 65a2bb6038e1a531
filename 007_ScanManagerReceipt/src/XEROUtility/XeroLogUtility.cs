/*
 * Appends log messages and first-chance exception reports to xero.log in a per-user directory,
 * creating the directory when needed. Every file or handler failure is swallowed, so logging never
 * throws to its caller.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;

namespace XEROUtility
{
	class XeroLogUtility
	{
		/// <summary>
		/// The path is built from Environment.UserName under a fixed /Users root.
		/// </summary>
		static string logDir = $"/Users/{Environment.UserName}/.config/Mivolix/ScanSmart/ReceiptManager/log";
		static string logPath = Path.Combine(logDir, "xero.log");
		/// <summary>
		/// This is per thread and stops the handler from re-entering itself when its own file
		/// writes throw.
		/// </summary>
		[ThreadStatic] static bool inHandler;

		public static void WriteLogToFile(string message)
		{
			try
			{
				var now = DateTime.Now;

				if (!Directory.Exists(logDir))
				{
					Directory.CreateDirectory(logDir);
				}

				// Only messages containing "Call" get a tab and a local timestamp appended.
				if (message.Contains("Call"))
				{
					File.AppendAllText(logPath, message + "\t" + now + Environment.NewLine);
				}
				else
				{
					File.AppendAllText(logPath, message + Environment.NewLine);
				}
			}
			catch { }
		}

		public static void OutputException()
		{
			try
			{
				// Each call adds another handler, so two calls log every exception twice. The
				// event fires for every thrown exception, including those that are later caught.
				AppDomain.CurrentDomain.FirstChanceException += (o, e) =>
				{
					if (inHandler) return;
					inHandler = true;
					try
					{
						var name = e.Exception.TargetSite?.Name;
						var msg = e.Exception.Message;
						var text = string.Format("例外が{0}で発生。プログラムは継続します。\r\nエラーメッセージ：{1}", name, msg);
						Directory.CreateDirectory(logDir);
						// Environment.StackTrace is the handler's current stack, not the stack the
						// exception carries.
						File.AppendAllText(logPath, text + Environment.StackTrace + Environment.NewLine + Environment.NewLine);
					}
					catch { }
					finally
					{
						inHandler = false;
					}
				};
			}
			catch { }
		}
	}
}
