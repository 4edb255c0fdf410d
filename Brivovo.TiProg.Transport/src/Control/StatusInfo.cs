/*
 * Holds a snapshot of status values. State bits, clock and mode are fixed at construction, while
 * the device can be replaced later through its setter. ToString joins all four into one
 * invariant-culture line.
 */
namespace Brivovo.TiProg.Transport.Control {
	using System.Globalization;

	using Brivovo.TiProg.Transport.Devices;
	using Brivovo.TiProg.Transport.Interop;

	public sealed class StatusInfo {
		#region Attributes
		private AVRStatus.StateBits m_state;
		private AVRStatus.Clock m_clock;
		private AVRStatus.Mode m_mode;
		private ProgramDevice m_device;
		#endregion
		#region Properties
		public AVRStatus.StateBits State {
			get{
				return m_state;
			}
		}
		public AVRStatus.Clock Clock {
			get{
				return m_clock;
			}
		}
		public AVRStatus.Mode Mode {
			get{
				return m_mode;
			}
		}
		public ProgramDevice Device {
			get{
				return m_device;
			}
			// Device is the only property that can change after construction.
			set{
				m_device = value;
			}
		}
		#endregion
		#region Constructors
		public StatusInfo(
			AVRStatus.StateBits state,
			AVRStatus.Clock clock,
			AVRStatus.Mode mode,
			ProgramDevice device
		) {
			m_state = state;
			m_clock = clock;
			m_mode = mode;
			m_device = device;
		}
		#endregion
		public override string ToString() {
			return string.Format(
				CultureInfo.InvariantCulture, 
				"state=({0}), clock={1}, mode={2}, device={3}", 
				State, 
				Clock,
				Mode,
				Device
			);
		}
	}
}
