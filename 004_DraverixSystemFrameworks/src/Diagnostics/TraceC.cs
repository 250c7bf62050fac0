/*
 * Wraps System.Diagnostics.Trace so each message is prefixed with the class, method, source file
 * and line of the code that called the wrapper. Every public method builds that prefix through
 * GetAdditionalInfo, appends the separator and hands the result to the matching Trace method. The
 * overloads that take stackDeep report a frame further up the call stack.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace Draverix.SystemFrameworks.Diagnostics
{
	public class TraceC
	{
		/// <summary>
		/// Frame 0 is GetAdditionalInfo and frame 1 is the public wrapper, so 2 lands on the
		/// wrapper's caller; a stackDeep of 1 names that caller's own caller instead.
		/// </summary>
		private static int STACK_DEEP  = 2;
		private static string SEPARATOR = " ===> \n";

		public TraceC()
		{
		}
		
		#region warappers per sistem

		public static void WriteLine(string message)
		{
			string retVal="";
			
			TraceC.GetAdditionalInfo(0, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteLine(retVal + message);
		}

		public static void WriteLine(string message, int stackDeep)
		{
			string retVal="";

			TraceC.GetAdditionalInfo(stackDeep, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteLine(retVal + message);
		}

		public static void WriteLineIf(bool switchBool, string message)
		{
			string retVal="";
			
			TraceC.GetAdditionalInfo(0, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteLineIf(switchBool, retVal + message);
		}

		public static void WriteLineIf(bool switchBool, string message, int stackDeep)
		{
			string retVal="";
			
			TraceC.GetAdditionalInfo(stackDeep, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteLineIf(switchBool, retVal + message);
		}

		public static void Write(string message)
		{
			string retVal="";
			
			TraceC.GetAdditionalInfo(0, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.Write(retVal + message);
		}


		public static void Write(string message, int stackDeep)
		{
			string retVal="";

			TraceC.GetAdditionalInfo(stackDeep, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.Write(retVal + message);
		}

		public static void WriteIf(bool switchBool, string message)
		{
			string retVal="";

			TraceC.GetAdditionalInfo(0, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteIf(switchBool, retVal + message);
		}


		public static void WriteIf(bool switchBool, string message, int stackDeep)
		{
			string retVal="";
			
			TraceC.GetAdditionalInfo(stackDeep, out retVal);
			retVal += TraceC.SEPARATOR;	
			Trace.WriteIf(switchBool, retVal + message);
		}
		#endregion
		
		#region aici sunt implementate operatiile trace
		


		/// <summary>
		/// extrage cu ajutorul reflection numele clasei, metodei si locatia
		/// </summary>
		/// <param name="retAdditionalInfo">the additional string where the first line is added</param>
		private static void GetAdditionalInfo(int userStackDeep, out string retAdditionalInfo)
		{
			StringBuilder strBuild = new StringBuilder();
			//seting the trace so we can retrieve the file, line, etc
			StackTrace stackTrace = new StackTrace();										
			StackFrame stackFrame = stackTrace.GetFrame( TraceC.STACK_DEEP + userStackDeep); 
				
			MethodBase currentMethod = stackFrame.GetMethod();
			
			string className = currentMethod.DeclaringType.ToString();
			// Keeps the text after the last dot, so "Draverix.SystemFrameworks.Diagnostics.TraceC"
			// becomes "TraceC". A name without a dot gives -1 + 1 = 0 and is kept whole.
			className = className.Substring(className.LastIndexOf(".")+1);
					
			// The file name is null when the frame has no debugging information; "-" marks that
			// case, and the file and line part is then left out.
			string fileName = stackFrame.GetFileName();
			if (fileName == null)
				fileName = "-";
			
			int 	lineNumber   = stackFrame.GetFileLineNumber();
			
			strBuild.AppendFormat("===>{0},",className);

			if (currentMethod.IsStatic)
				strBuild.Append(" static");

			strBuild.AppendFormat(" {0}",currentMethod.Name);

			if (fileName != "-")
				strBuild.AppendFormat(", {0}({1})",fileName,lineNumber);
			
			retAdditionalInfo   = strBuild.ToString();
		}
		#endregion
	}
}
