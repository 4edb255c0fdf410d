/*
 * Writes trace messages as XML-like <T> elements to the Trace listeners and, when LogFile is set,
 * appends them to that file. A TraceSwitch named after the component filters messages by level. A
 * per-thread indent depth is held in a named thread data slot. SscContextTracer brackets a scope:
 * it logs an opening brace and indents when created, then unindents and logs a closing brace on
 * Dispose. Every message inside the scope carries the scope's context instead of a stack lookup.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Text;
using System.IO;

namespace Brivovo.HW.Shared.CommonLib
{ 
	/// <summary>
	/// Per-thread data of a tracer.
	/// </summary>
	internal class ThreadSpecificData
	{
		private int m_indentLevel;
		internal int IndentLevel
		{
			[DebuggerStepThroughAttribute]
			get { return m_indentLevel; }
			[DebuggerStepThroughAttribute]
			set { m_indentLevel = value; }
		}
	}

    public class SscTracer
    {
		#region Fields
		TraceSwitch m_traceSwitch = null;
		/// <summary>
		/// Thread.GetNamedDataSlot returns the same slot for the same name, so tracers for one
		/// component name share each thread's indent depth.
		/// </summary>
		LocalDataStoreSlot m_TLS = null;
		#endregion

		#region Accessors
		/// <summary>
		/// Creates the per-thread data on the first access from each thread, so the indent depth
		/// starts at 0.
		/// </summary>
		internal ThreadSpecificData Data
		{
			get 
			{
				ThreadSpecificData data = Thread.GetData(m_TLS) as ThreadSpecificData;

				if( data == null )
				{
					data = new ThreadSpecificData();
					Thread.SetData(m_TLS, data);
				}

				return data;
			}
		}

		public string LogFile
		{
			get { return m_logFileName; }
			set { m_logFileName = value; }
		}
		/// <summary>
		/// An empty name turns file logging off; this is the initial state.
		/// </summary>
		private string m_logFileName = string.Empty;
		#endregion
	
		#region Lifetime

		public SscTracer(string componentName)
		{
			// The switch's level comes from the configured switch of this name and decides what
			// IsEnabled lets through.
			m_traceSwitch = new TraceSwitch(componentName, "");
			m_TLS = Thread.GetNamedDataSlot(componentName);
		}

		/// <summary>
		/// The copy shares the switch and the thread slot, so indent depth is shared, but LogFile
		/// starts empty again.
		/// </summary>
		public SscTracer(SscTracer tracer)
		{
			m_traceSwitch = tracer.m_traceSwitch;
			m_TLS = tracer.m_TLS;
		}

		#endregion

        #region Helper functions
        /// <summary>
        /// With skipFrames 2, frame 0 is this method, frame 1 is the tracing method and frame 2 is
        /// its caller. The result is that caller's 'Type.Method'.
        /// </summary>
        public static string GetCallContext(int skipFrames)
        {
            StackFrame  frame = new StackFrame(skipFrames);
			MethodBase	method = frame.GetMethod();

			return method.ReflectedType.Name + "."+ method.Name;
        }
		#endregion
		#region Output

		public void Indent()
		{
			Data.IndentLevel++;
		}

		public void Unindent()
		{
			Data.IndentLevel--;
		}

		/// <summary>
		/// The TraceLevel values rise from Off (0) to Verbose (4). A switch at Warning (2) passes
		/// Error and Warning but not Info or Verbose.
		/// </summary>
		public bool IsEnabled(TraceLevel traceLevel)
		{
			return traceLevel <= m_traceSwitch.Level;
		}

		/// <summary>
		/// Uses TraceLevel.Off, which IsEnabled is not consulted for, so the message is written at
		/// every switch level with L="0".
		/// </summary>
		public void Always(string formatString, params object[] args)
		{
			TraceString(TraceLevel.Off, GetCallContext(2), string.Format(formatString, args));
		}

		/// <summary>
		/// The overloads that take an ISscTracerContext use that context instead of walking the
		/// stack.
		/// </summary>
		internal void Always(ISscTracerContext iContext, string formatString, params object[] args)
		{
			TraceString(TraceLevel.Off, iContext.Context, string.Format(formatString, args));
		}

		public void Error(string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Error))
			{
				TraceString(TraceLevel.Error, GetCallContext(2), string.Format(formatString, args));
			}
		}
		
		internal void Error(ISscTracerContext iContext, string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Error))
			{
				TraceString(TraceLevel.Error, iContext.Context, string.Format(formatString, args));
			}
		}
		
		public void Warning(string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Warning))
			{
				TraceString(TraceLevel.Warning, GetCallContext(2), string.Format(formatString, args));
			}
		}
		
		internal void Warning(ISscTracerContext iContext, string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Warning))
			{
				TraceString(TraceLevel.Warning, iContext.Context, string.Format(formatString, args));
			}
		}

		public void Info(string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Info))
			{
				TraceString(TraceLevel.Info, GetCallContext(2), string.Format(formatString, args));
			}
		}
		
		internal void Info(ISscTracerContext iContext, string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Info))
			{
				TraceString(TraceLevel.Info, iContext.Context, string.Format(formatString, args));
			}
		}
		
		public void Verbose(string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Verbose))
			{
				TraceString(TraceLevel.Verbose, GetCallContext(2), string.Format(formatString, args));
			}
		}
		
		internal void Verbose(ISscTracerContext iContext, string formatString, params object[] args)
		{
			if(IsEnabled(TraceLevel.Verbose))
			{
				TraceString(TraceLevel.Verbose, iContext.Context, string.Format(formatString, args));
			}
		}
		#endregion
		#region Formatting
		protected void TraceString(TraceLevel traceLevel, string context, string text)
		{
			// Output looks like <T D="ticks" L="1" S=".." P=".." T=".." M="name" I="0"
			// C="Type.Method" >text</T>. D is DateTime.Now.Ticks.
			StringBuilder strBuilder = new StringBuilder("<T ", 128);

			// D="10"
			strBuilder.Append(string.Format("D=\"{0}\" ", DateTime.Now.Ticks)); 
			
			// L="2"
			strBuilder.Append(string.Format("L=\"{0}\" ", (int)traceLevel)); 

			// S="2"
            strBuilder.Append(string.Format("S=\"{0}\" ", Process.GetCurrentProcess().SessionId));
 
			// P="2080"
			strBuilder.Append(string.Format("P=\"{0}\" ", Process.GetCurrentProcess().Id)); 

			// T="2"
			strBuilder.Append(string.Format("T=\"{0}\" ", System.Threading.Thread.CurrentThread.ManagedThreadId)); 

			// M="2060"
			strBuilder.Append(string.Format("M=\"{0}\" ", m_traceSwitch.DisplayName));

			// I="2080"
			strBuilder.Append(string.Format("I=\"{0}\" ", Data.IndentLevel));
			
			// The C attribute is left out when the context is null or empty.
			if( context != null && context.Length > 0)
			{
				// C="Func in thread"
				strBuilder.Append(string.Format("C=\"{0}\" ", context));
			}

			// end header and output the text
			strBuilder.Append(">");
			strBuilder.Append(text);
			strBuilder.Append("</T>");
			
			// Output the text to the trace listeners
			Trace.WriteLine(strBuilder.ToString());

			// If required, write the string to the log file
			if(m_logFileName.Length > 0)
			{
				LogToFile(strBuilder.ToString());
			}
		}

		// Append a line to the trace log
		private void LogToFile(string textToLog)
		{
			try
			{
				// The file is opened, appended to and closed for each line, and any I/O failure
				// drops that line without raising an error.
				using(StreamWriter log = File.AppendText(m_logFileName))
				{
					log.WriteLine(textToLog);
				}
			}
			catch
			{
				return;
			}
		}
		#endregion
    }

	public class SscContextTracer : IDisposable, ISscTracerContext
	{
		#region Fields

		private SscTracer   m_tracer;
		private string      m_strContext;
		#endregion // Fields

		#region Accessors
		public String  Context { [DebuggerStepThroughAttribute] get { return m_strContext; } }
		#endregion // Accessors

		#region Lifetime
		public SscContextTracer(SscTracer tracer)
		{
			m_tracer = tracer;
			// Skipping two frames passes over this constructor, so the context names the method
			// that created the scope.
			m_strContext = SscTracer.GetCallContext(2);
			// Writes '{{', which string.Format turns into '{'. The brace is logged before Indent
			// so that it sits at the outer depth, matching the '}' that Dispose logs after
			// Unindent.
			tracer.Verbose(this,"{{");
			tracer.Indent();
		}

		public SscContextTracer(SscTracer tracer, string context, params object [] args)
		{
			m_tracer = tracer;
			// The context is itself a format string that args are filled into.
			m_strContext = string.Format(context,args);
			tracer.Verbose(this,"{{");
			tracer.Indent();
		}

		public void Dispose()
		{
			m_tracer.Unindent();
			m_tracer.Verbose(this,"}}");
		}
		#endregion // Lifetime

		#region Output
		public void Always(string format, params object[] args)
		{
			m_tracer.Always(this, format, args);
		}

		public void Error(string format, params object[] args)
		{
			m_tracer.Error(this, format, args);
		}
		
		public void Warning(string format, params object[] args)
		{
			m_tracer.Warning(this, format, args);
		}
		
		public void Info(string format, params object[] args)
		{
			m_tracer.Info(this, format, args);
		}
		
		public void Verbose(string format, params object[] args)
		{
			m_tracer.Verbose(this, format, args);
		}
		#endregion // Output
	}

	/// <summary>
	/// Lets SscTracer's internal overloads read the context of a scope.
	/// </summary>
	internal interface	ISscTracerContext
	{
		string	Context { get; }
	}
}
