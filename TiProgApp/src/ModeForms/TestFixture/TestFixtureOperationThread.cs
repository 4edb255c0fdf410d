/*
 * Runs a test fixture operation on the operation thread. The application is marked as busy with a
 * cancel handler before the work and unmarked in a finally block. The work itself blocks for 10000
 * ms. A cancel request asks the form interface for confirmation and only then calls Cancel.
 */
using System;
using System.Windows.Forms;

using Brivovo.HW.Shared.CommonLib;
using System.Threading;

namespace TiProgApp.ModeForms.TestFixture
{
	class TestFixtureOperationThread : OperationThread
	{
		
        // Attributes 
		private EventHandler m_delegateOfCancelHandler;
		protected TestFixtureFormInterface m_formInterface; 

        // Helpers
        private TestFixtureFormInterface FormInterface { get { return m_formInterface; } }
		
        // Public entry points
		public TestFixtureOperationThread(TestFixtureFormInterface formInterface)
		{
			m_formInterface = formInterface;
			m_delegateOfCancelHandler = ThreadCancelHandler;
		}

		protected override void ThreadProc()
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// A ThreadAbortException is caught with no handling, and finally clears the
				// in-progress state on every exit.
				try
				{
					Program.SwitchOperationInProgress( true, null, m_delegateOfCancelHandler );
                    DoOperation();
				}
				catch (ThreadAbortException)
				{
				}
				finally
				{
					Program.SwitchOperationInProgress( false, null, m_delegateOfCancelHandler );
				}
			}
		}

		private void DoOperation()
		{
			using (new SscContextTracer(Program.Tracer))
			{
                Thread.Sleep(10000);
			}
		}
		
        // Private helpers
		
		private void ThreadCancelHandler(object sender, System.EventArgs e)
		{
			using (new SscContextTracer(Program.Tracer))
			{
				// When the operation is running, the user's confirmation is needed before Cancel
				// is called.
				if (FormInterface.AllowCancelCurrentOperation())
					Cancel();
			}
		}
	}
}
