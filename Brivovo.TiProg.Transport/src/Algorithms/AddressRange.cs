/*
 * A half-open range of addresses, Begin through End with End = Begin + Count, with helpers for
 * containment, overlap, ordering and hex display. DeviceAlgorithms uses it to check that each
 * memory block lies inside a device's range.
 */
namespace Brivovo.TiProg.Transport.Algorithms {
	using System;
	using System.Diagnostics;
	using System.Globalization;

	public sealed class AddressRange {
		#region Attributes
		private uint m_begin = 0;
		private uint m_count = 0;
		#endregion
		#region Properties
		public uint Begin {
			[
			DebuggerStepThrough
			]
			get {
				return m_begin;
			}
			set {
				m_begin = value;
			}
		}
		public uint Count {
			[
			DebuggerStepThrough
			]
			get {
				return m_count;
			}
			set {
				m_count = value;
			}
		}
		/// <summary>
		/// Computed as uint, so a Begin near uint.MaxValue wraps End around to a small value.
		/// </summary>
		public uint End {
			get {
				return m_begin + m_count;
			}
		}
		#endregion
		#region Constructors
		public AddressRange() {}
		public AddressRange(AddressRange addressRangeToCopy) {
			m_begin = addressRangeToCopy.Begin;
			m_count = addressRangeToCopy.Count;
		}
		public AddressRange(uint begin, uint count) {
			m_begin = begin;
			m_count = count;
		}
		#endregion
		
		/// <summary>
		/// Begin 0x10 and Count 0x10 print as "[0x10-0x20)", while Count 0 prints "[0x10,empty]".
		/// </summary>
		public override string ToString() {
			return string.Format(
				CultureInfo.InvariantCulture,
				(Count != 0) ? "[0x{0:X}-0x{1:X})" : "[0x{0:X},empty]",
				Begin,
				End
			);
		}

		/// <summary>
		/// Edges are inclusive: [0,4) contains [0,4) and the empty [4,4).
		/// </summary>
		public bool DoesContain(AddressRange addressRange) {
			return (addressRange.Begin >= Begin) && (addressRange.End <= End);
		}

		/// <summary>
		/// Touching ranges do not overlap: [0,4) and [4,8) give false because 4 &gt;= End 4.
		/// </summary>
		public bool DoesOverlap(AddressRange addressRange) {
			//subRange
			//		[----]
			//	[----] or  [----]
			return !((addressRange.Begin >= End) || (Begin >= addressRange.End));
		}

		/// <summary>
		/// Orders by Begin first, then Count, returning only -1, 0 or +1.
		/// </summary>
		public int Compare(AddressRange addressRange) {
			if (Begin != addressRange.Begin) {
				return (Begin >= addressRange.Begin) ? (+1) : (-1);
			}
			if (Count != addressRange.Count) {
				return (Count >= addressRange.Count) ? (+1) : (-1);
			}
			return 0;
		}
	}
}
