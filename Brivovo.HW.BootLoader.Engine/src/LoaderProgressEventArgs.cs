using System;

namespace Brivovo.HW.BootLoader.Engine
{
	/// <summary>
	/// Progress event argument.
	/// Specifies current state of loading process in percents.
	/// </summary>
	public class LoaderProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Gets loading progress in percents.
		/// </summary>
		public int Percent
		{
			get
			{
				return m_percent;
			}
		}

		/// <summary>
		/// Creates instance of the class.
		/// </summary>
		/// <param name="percent">Progress in percents.</param>
		public LoaderProgressEventArgs(int percent)
		{
			// Stored as given with no range check. Values outside 0..100 reach the handlers
			// unchanged.
			m_percent = percent;
		}

		/// <summary>
		/// Field stores a value of Percent property.
		/// </summary>
      private int m_percent;
	}
}
