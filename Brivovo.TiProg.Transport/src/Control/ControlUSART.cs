/*
 * Opens a serial port with 8 data bits, no parity, two stop bits and no handshake, then hands its
 * stream to ControlBase as both input and output.
 */
namespace Brivovo.TiProg.Transport.Control {
	using System.IO.Ports;

	public sealed class ControlUSART : ControlBase {
		#region Attributes
		private SerialPort m_serialPort = null;
		#endregion
		public ControlUSART(string portName, int baudRate) {
			m_serialPort = new SerialPort(portName, baudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.Two);
			m_serialPort.Handshake = Handshake.None;
			// Reads wait up to 5000 ms, while writes wait only 100 ms.
			m_serialPort.ReadTimeout = 5000;
			m_serialPort.WriteTimeout = 100;
			m_serialPort.Open();

			Init(m_serialPort.BaseStream, m_serialPort.BaseStream);
		}

		/// <summary>
		/// base.Dispose runs in finally, so it still runs if closing the port throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					if (m_serialPort != null) {
						m_serialPort.Close();
					}
				}
			} finally {
				base.Dispose(disposing);
			}
		}
	}
}
