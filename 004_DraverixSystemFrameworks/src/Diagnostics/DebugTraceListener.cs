using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using System.Collections;
using System.Reflection;

namespace Draverix.SystemFrameworks.Diagnostics
{
	/// <summary>
	/// Encapsulates info about an item in the stack trace
	/// </summary>
	public class StackInfoItem
	{
		private string m_FunctionString;
		private string m_SourceString;
		
		/// <summary>
		/// Both strings stay null. HandleOutput only skips a SourceString equal to "", so a null
		/// one prints as an empty indented line.
		/// </summary>
		public StackInfoItem()
		{
			m_FunctionString = null;
			m_SourceString = null;
		}
		
		/// <summary>
		/// Overloaded Constructor
		/// </summary>
		/// <param name="FunctionString">The function/method name of the call</param>
		/// <param name="SourceString">The source file name and line number, formatted if build includes symbols</param>
		public StackInfoItem( string FunctionString, string SourceString )
		{
			// FunctionString is required. SourceString may be empty when the frame has no file
			// information.
			if ( null == FunctionString )
			{
				throw new ArgumentNullException( "FunctionString", "FunctionString can't be null" );
			}
			m_FunctionString = FunctionString;
			m_SourceString = SourceString;
		}

		/// <summary>
		/// Get Function String
		/// </summary>
		public string FunctionString
		{
			get { return m_FunctionString; }
		}
		
		/// <summary>
		/// Get Source String
		/// </summary>
		public string SourceString
		{
			get { return m_SourceString; }
		}
	}

	/// <summary>
	/// Provides a TraceListener implementation for the Debug class that turns failed assertions into exceptions
	/// </summary>
	public class DebugTraceListener : TraceListener
	{
		/// <summary>
		/// OutputDebugString Win API call entry point
		/// </summary>
		[DllImport("kernel32.dll")]
		static extern private void OutputDebugStringA( string s );
		
		/// <summary>
		/// Assertion Failure Message
		/// </summary>
		private const string AssertionMsg = "ASSERTION FAILURE!\r\n";

		/// <summary>
		/// New line delimiter
		/// </summary>
		private const string CrLf = "\r\n";
		
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DebugTraceListener()
		{
		}

		/// <summary>
		/// Writes Message to the OutputDebugString then raises an exception, overrides TraceListener.Fail
		/// </summary>
		/// <param name="Message">Message to write</param>
		public override void Fail( string Message )
		{
			// Passes no detail, so both Fail overloads log and throw the same way.
			Fail( Message, null );
		}

		/// <summary>
		/// Writes Message and DetailedMessage to the OutputDebugString then raises an exception, overrides TraceListener.Fail
		/// </summary>
		/// <param name="Message">Message to Write</param>
		/// <param name="DetailMessage">DetailMessage</param>
		public override void Fail( string Message, string DetailMessage )
		{
			// The stack is captured inside the listener, so FrameToStackInfoItem must filter out
			// the listener and Debug/Trace frames.
			ArrayList StackArray = BuildStackInfoArray();
			HandleOutput( Message, DetailMessage, StackArray );
		}

		/// <summary>
		/// Ignores the output, overrides TraceListener.Write
		/// </summary>
		/// <param name="Obj">Object to Write</param>
		/// <param name="Message">Message to Write</param>
		public override void Write( object Obj, string Message )
		{
		}

		/// <summary>
		/// Ignores the output, overrides TraceListener.Write
		/// </summary>
		/// <param name="Message">Message to Write</param>
		/// <param name="Category">Category To Write</param>
		public override void Write( string Message, string Category )
		{
		}
			
		/// <summary>
		/// Ignores the output, overrides TraceListener.Write
		/// </summary>
		/// <param name="Message">Message to Write</param>
		public override void Write( string Message )
		{
		}

		/// <summary>
		/// Ignores the output, overrides TraceListener.Write
		/// </summary>
		/// <param name="Obj">Object to Write</param>
		public override void Write( object Obj )
		{
		}
		
		/// <summary>
		/// Ignores the output, overrides TraceListener.WriteLine
		/// </summary>
		/// <param name="Message">Message to Write</param>
		/// <param name="Category">Category to Write</param>
		public override void WriteLine( string Message, string Category )
		{
		}
		
		/// <summary>
		/// Ignores the output, overrides TraceListener.WriteLine
		/// </summary>
		/// <param name="Obj">Object to write</param>
		/// <param name="Message">Message to write</param>
		public override void WriteLine( object Obj, string Message )
		{
		}
	
		/// <summary>
		/// Ignores the output, overrides TraceListener.WriteLine
		/// </summary>
		/// <param name="Message">Message to Write</param>
		public override void WriteLine( string Message )
		{
		}
		
		/// <summary>
		/// Ignores the output, overrides TraceListener.WriteLine
		/// </summary>
		/// <param name="Obj">Object to Write</param>
		public override void WriteLine( object Obj )
		{
		}
		
		/// <summary>
		/// Outputs the Message and DetailedMessage to the OutputDebugString and
		/// raises an exception holding them.
		/// </summary>
		/// <param name="Message">Message to Write</param>
		/// <param name="DetailMessage">Detail Message to Write</param>
		/// <param name="StackArray">Stack Array to Write</param>
		protected void HandleOutput( string Message, string DetailMessage, ArrayList StackArray )
		{
			// Example of the output: "ASSERTION FAILURE!", the message, the detail, then
			// "Bar.Foo(Int32 a)" and "     Bar.cs(42)" for each frame, every line ending in CRLF.
			StringBuilder OutputMsg = new StringBuilder();
			
			// Fail always supplies a non-null list, so the header is present there. A null list
			// from a derived class prints only the messages.
			if ( null != StackArray )
			{
				OutputMsg.Append( AssertionMsg );
			}	
			
			OutputMsg.Append( Message );
			OutputMsg.Append( CrLf );

			if ( null != DetailMessage )
			{
				OutputMsg.Append( DetailMessage );
				OutputMsg.Append( CrLf );
			}

			if ( null != StackArray )
			{
				foreach ( StackInfoItem Item in StackArray )
				{
					OutputMsg.Append( Item.FunctionString );
					OutputMsg.Append( CrLf );
					// String != compares contents. Frames without file info carry "" and get no
					// source line.
					if ( "" != Item.SourceString )
					{
						OutputMsg.Append( "     " );
						OutputMsg.Append( Item.SourceString );
						OutputMsg.Append( CrLf );
					}
				}
			}
			
			// The text goes to the debugger output before the exception is thrown, so it is
			// visible even if a caller swallows the exception.
			string MessageString = OutputMsg.ToString();

			//Write to output debug
			OutputDebugStringA( MessageString );
			
			//Raise exception
			throw new SystemFrameworks.Exceptions.BaseApplicationException("Debug.Assert error \r\n" + MessageString);
		}

		/// <summary>
		/// Creates an ArrayList of StackInfoItems based on the current stack trace
		/// </summary>
		/// <returns>ArrayList of StackInfoItems</returns>
		protected ArrayList BuildStackInfoArray()
		{
			ArrayList Stack = new ArrayList();
			
			//Grab current stack trace
			StackTrace Trace = new StackTrace( true );
			
			// don't include this method
			for ( int i = 1; i < Trace.FrameCount; ++i )
			{
				// Frame 0 is BuildStackInfoArray itself, which is why the loop starts at 1.
				StackFrame Frame = Trace.GetFrame( i );
				StackInfoItem StackItem = FrameToStackInfoItem( Frame );
				//only add frame if it was not filtered out
				if ( null != StackItem )
				{
					// Frames filtered to null are skipped, so the list may be empty.
					Stack.Add( StackItem );
				}
			}

			return Stack;
		}

		private StackInfoItem FrameToStackInfoItem( StackFrame StkFrm )
		{
			// GetMethod can return null; such frames are dropped.
			MethodBase Method = StkFrm.GetMethod();
			if ( null == Method )
			{
				return null;
			}
			
			// Only the short class name is compared. Any class named DebugTraceListener,
			// AssertPage, TraceInternal, Debug or Trace is dropped, whatever its namespace.
			string ClassName = Method.ReflectedType. Name;
			
			//don't include this method or it's caller (Debug.Assert) or TraceInternal or Trace
			if ( "DebugTraceListener" == ClassName ||
				"AssertPage" == ClassName ||
				"TraceInternal" == ClassName ||
				"Debug" == ClassName ||
				"Trace" == ClassName )
			{
				return null;
			}
			
			//Get class/method used
			StringBuilder FuncString = new StringBuilder();
			
			FuncString.Append( ClassName );
			FuncString.Append( "." );			
			FuncString.Append( Method.Name );
			// Example: method Foo(int a, string b) in class Bar gives "Bar.Foo(Int32 a, String
			// b)".
			FuncString.Append( "(" );

			//Get parameters passed
			ParameterInfo[] Params = Method.GetParameters();
			for ( int i = 0; i < Params.Length; ++i )
			{
				ParameterInfo Param = Params[i];
				FuncString.Append( Param.ParameterType.Name );
				FuncString.Append( " " );
				FuncString.Append( Param.Name );
				if ( i != Params.Length - 1 )				
				{
					FuncString.Append( ", " );
				}
			}
			FuncString.Append( ")" );

			//Get Source Combined FileName and LineNumber
			StringBuilder SourceString = new StringBuilder();

			// GetFileName is null when no symbols are available, and then SourceString stays
			// empty.
			if ( null != StkFrm.GetFileName() )
			{
				SourceString.Append( StkFrm.GetFileName() );
				SourceString.Append( "(" );
				// Appends the line number in parentheses, e.g. "Order.cs(42)".
				SourceString.Append( StkFrm.GetFileLineNumber().ToString() );
				SourceString.Append( ")" );
			}
			
			return new StackInfoItem( FuncString.ToString(), SourceString.ToString() );
		}
	}
}
