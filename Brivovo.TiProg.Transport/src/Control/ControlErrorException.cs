/*
 * A ControlException whose Reason is always Error, whose message is the name of the given
 * ErrorCode, and which keeps that code in Error.
 */
namespace Brivovo.TiProg.Transport.Control {
	using System.Globalization;

	public class ControlErrorException : ControlException {
		/// <summary>
		/// The values are explicit and not contiguous, and None is 0.
		/// </summary>
		public enum ErrorCode {
			None,
			BadFormat = 11,
			BadDevice = 1200,
			DeviceNotAvailable = 4319
		}
		#region Properties
		private ErrorCode m_error = ErrorCode.None;
		public ErrorCode Error {
			get {
				return m_error;
			}
		}
		#endregion
		#region Constructors
		public ControlErrorException(ErrorCode error) : base(ReasonType.Error, string.Format(CultureInfo.InvariantCulture,"{0}",error)) {
			m_error = error;
		}
		#endregion
	}
}
