/*
 * Thin static wrapper over a log4net logger. Initialize loads the logger configuration from
 * LogAppender.xml. The Print methods drop any message whose priority is below mMinOutputLevel in
 * the enum's numeric order, then map each remaining priority to the matching log4net level.
 * PrintVerbose prefixes the text with the caller's file, line and method, taken from the stack.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using log4net;
using SDL2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WelveRex
{
	class THDebug
	{
		public static void Initialize()
		{
			log4net.Config.XmlConfigurator.Configure(new FileInfo("LogAppender.xml"));
		}

		private static void InternalPrint(THLogPriority priority, string text)
		{
			switch (priority)
			{
				case THLogPriority.DEBUG:
					// DEBUG has no level of its own here and is logged at log4net's Info level.
					mLog.Info(text);
					break;
				case THLogPriority.INFO:
					mLog.Info(text);
					break;
				case THLogPriority.ERROR:
					mLog.Error(text);
					break;
				case THLogPriority.WARN:
					mLog.Warn(text);
					break;
				case THLogPriority.FATAL:
					mLog.Fatal(text);
					break;
				default:
					break;
			}
		}

		private static void InternalPrintException(THLogPriority priority, string text, Exception e)
		{
			switch (priority)
			{
				case THLogPriority.DEBUG:
					mLog.Info(text, e);
					break;
				case THLogPriority.ERROR:
					mLog.Error(text, e);
					break;
				case THLogPriority.WARN:
					mLog.Warn(text, e);
					break;
				case THLogPriority.FATAL:
					mLog.Fatal(text, e);
					break;
				default:
					break;
			}
		}

		// Add Filename, Line number and Function Info
		public static void PrintVerbose(THLogPriority priority, string text)
		{
			// Frame 1 is the method that called this overload. File and line need debug symbols;
			// without them they come back as null and 0.
			if (priority >= mMinOutputLevel)
			{
				StackFrame frame = new StackFrame(1, true);
				InternalPrint(priority, frame.GetFileName() + "(" + frame.GetFileLineNumber() + "): " + frame.GetMethod() + "(): " + text);
			}
		}

		public static void PrintException(THLogPriority priority, string text, Exception e)
		{
			if (priority >= mMinOutputLevel)
			{
				StackFrame frame = new StackFrame(1, true);
				InternalPrintException(priority, text, e);
			}
		}

		public static void PrintVerbose(string text)
		{
			PrintVerbose(THLogPriority.DEBUG, text);
		}

		public static void Print(THLogPriority priority, string text)
		{
			if (priority >= mMinOutputLevel)
			{
				InternalPrint(priority, text);
			}
		}

		public static void Print(string text)
		{
			Print(THLogPriority.DEBUG, text);
		}

		/// <summary>
		/// This is the floor for every Print method. Priorities that sort below ERROR in the enum
		/// are dropped.
		/// </summary>
		static THLogPriority mMinOutputLevel = THLogPriority.ERROR;
		static readonly ILog mLog = LogManager.GetLogger(typeof(THDebug));
	}
}
