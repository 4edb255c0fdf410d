using System;

namespace Brivovo.HW.BootLoader.Engine
{
	/// <summary>
	/// Represents cancelation event argument.
	/// This event is raised after each packet is read or written from/to port and can
	/// be used to cancel the current loading process.
	/// </summary>
	public class LoaderCancelEventArgs : EventArgs
	{
		/// <summary>
		/// Gets or sets a value indicates whether the loading should be canceled or not.
		/// Default is false.
		/// </summary>
		public bool Cancel
		{
			// Defaults to false, so a handler that does nothing lets loading continue. Once the
			// flag is true, Loader throws as soon as the handlers return.
			get
			{
				return m_cancel;
			}
			set
			{
				m_cancel = value;
			}
		}

		/// <summary>
		/// Creates instance of the class.
		/// </summary>
		public LoaderCancelEventArgs()
		{
		}

		/// <summary>
		/// Field stores value of Cancel property.
		/// </summary>
		private bool m_cancel;
	}
}
