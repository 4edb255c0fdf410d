namespace Brivovo.TiProg.Transport.Control {
	using System;
	using System.Globalization;

	/// <summary>
	/// Carries a ReasonType so callers can tell user cancellation, silence and bad replies apart
	/// without parsing the message.
	/// </summary>
	public class ControlException : Exception {
		public enum ReasonType {
			None,
			Canceled, // Operation has been canceled by user.
			NoResponse, // There is no response.
			UnexpectedResponse, // Response is unexpected.
			Error, // Reason is ControlError class.
			CorruptedResponse // Response is corrupted.
		}
		#region Properties
		private ReasonType m_reason = ReasonType.None;
		public ReasonType Reason {
			get {
				return m_reason;
			}
		}
		#endregion
		#region Constructors
		public ControlException(ReasonType reason) : base(string.Format(CultureInfo.InvariantCulture, "{0}", reason)) {
			m_reason = reason;
		}
		public ControlException(ReasonType reason, string message) : base(message) {
			m_reason = reason;
		}
		/// <summary>
		/// The message is empty here; the details are in the inner exception.
		/// </summary>
		public ControlException(ReasonType reason, Exception ex) : base("", ex) {
			m_reason = reason;
		}
		#endregion
	}
}
