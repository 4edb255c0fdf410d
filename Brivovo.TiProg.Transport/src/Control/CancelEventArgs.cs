/*
 * Event arguments carrying one writable Cancel flag, which stays false until a handler sets it.
 */
namespace Brivovo.TiProg.Transport.Control {
	using System;

	public class CancelEventArgs : EventArgs {
		#region Attributes
		private bool m_cancel = false; // true if operation has been canceled
		#endregion
		#region Properties
		public bool Cancel {
			get {
				return m_cancel;
			}
			set {
				m_cancel = value;
			}
		}
		#endregion
	}
}
