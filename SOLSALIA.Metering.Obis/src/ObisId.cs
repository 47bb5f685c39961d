namespace SOLSALIA.Metering.Obis
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// An OBIS id (IEC 62056-61) A-B:C.D.E*F held in one ulong, A being the most significant group:
    /// <c>A&lt;&lt;40 | B&lt;&lt;32 | C&lt;&lt;24 | D&lt;&lt;16 | E&lt;&lt;8 | F</c>.
    /// Bits above the 48 are kept (vendor specific variants of an id).
    /// </summary>
    public struct ObisId : IEquatable<ObisId>
    {
        /// <summary>
        /// A and B are optional only together, E and F each on their own; F may follow '*' or
        /// '&amp;'.
        /// </summary>
        private static readonly Regex TextPattern = new Regex(
            @"^\s*(?:(\d{1,3})-(\d{1,3}):)?(\d{1,3})\.(\d{1,3})(?:\.(\d{1,3}))?(?:[*&](\d{1,3}))?\s*$");

        private ulong value;

        /// <summary>
        /// The invalid OBIS id.
        /// </summary>
        public static readonly ObisId Invalid = new ObisId(0xFFFF000000000000UL);

        /// <summary>
        /// Initializes a new instance from its six groups.
        /// </summary>
        public ObisId(byte a, byte b, byte c, byte d, byte e, byte f)
        {
            this.value = ((ulong)a << 40) | ((ulong)b << 32) | ((ulong)c << 24) | ((ulong)d << 16) | ((ulong)e << 8) | f;
        }

        /// <summary>
        /// Initializes a new instance from its numeric value.
        /// </summary>
        public ObisId(ulong value)
        {
            this.value = value;
        }

        /// <summary>
        /// Initializes a new instance from six bytes A..F.
        /// </summary>
        public ObisId(byte[] data)
            : this(data[0], data[1], data[2], data[3], data[4], data[5])
        {
        }

        /// <summary>
        /// Initializes a copy of the given OBIS id.
        /// </summary>
        public ObisId(ObisId other)
        {
            this.value = other.value;
        }

        /// <summary>
        /// Initializes a new instance from an OBIS text as in IEC 62056-21 readouts: "1-0:1.8.0*255", "1.8.0" (C.D.E) or "1.5" (C.D).
        /// Missing A, B or E are 0, a missing F is 255; a text that is no OBIS id gives <see cref="Invalid"/>.
        /// </summary>
        public ObisId(string text)
        {
            // Null gives Invalid rather than an exception.
            var match = text == null ? Match.Empty : TextPattern.Match(text);
            if (!match.Success)
            {
                this.value = Invalid.value;
                return;
            }

            // Held as int so values up to 999 can be turned down before the byte cast would wrap
            // them, e.g. 300 to 44.
            var groups = new int[6];
            var defaults = new[] { 0, 0, 0, 0, 0, 255 };
            for (int i = 0; i < 6; i++)
            {
                // Group 0 is the whole match, so capture i + 1 is group A..F in order.
                var group = match.Groups[i + 1];
                groups[i] = group.Success ? int.Parse(group.Value, CultureInfo.InvariantCulture) : defaults[i];
                if (groups[i] > 255)
                {
                    this.value = Invalid.value;
                    return;
                }
            }

            this.value = new ObisId((byte)groups[0], (byte)groups[1], (byte)groups[2], (byte)groups[3], (byte)groups[4], (byte)groups[5]).value;
        }

        /// <summary>Gets or sets the medium group.</summary>
        public byte A { get => this.GetGroup(40); set => this.SetGroup(40, value); }

        /// <summary>Gets or sets the channel group.</summary>
        public byte B { get => this.GetGroup(32); set => this.SetGroup(32, value); }

        /// <summary>Gets or sets the measurand group.</summary>
        public byte C { get => this.GetGroup(24); set => this.SetGroup(24, value); }

        /// <summary>Gets or sets the measurement mode group.</summary>
        public byte D { get => this.GetGroup(16); set => this.SetGroup(16, value); }

        /// <summary>Gets or sets the tariff group.</summary>
        public byte E { get => this.GetGroup(8); set => this.SetGroup(8, value); }

        /// <summary>Gets or sets the pre-value group.</summary>
        public byte F { get => this.GetGroup(0); set => this.SetGroup(0, value); }

        /// <summary>Gets the medium (group A).</summary>
        public ObisMedium Medium => (ObisMedium)this.A;

        /// <summary>Gets whether this is neither <see cref="Invalid"/> nor <see cref="Obis.Void"/>.</summary>
        public bool Valid => this.value != Invalid.value && this.value != ulong.MaxValue;

        /// <summary>
        /// Creates an OBIS id from six bytes A..F.
        /// </summary>
        public static ObisId Parse(byte[] data)
        {
            return new ObisId(data);
        }

        /// <summary>
        /// Gets the six bytes A..F.
        /// </summary>
        public byte[] ToArray()
        {
            return new[] { this.A, this.B, this.C, this.D, this.E, this.F };
        }

        /// <summary>
        /// Gets the six groups as hex text, e.g. "8181C7C7FE06".
        /// </summary>
        public string ToHexString()
        {
            return BitConverter.ToString(this.ToArray()).Replace("-", string.Empty);
        }

        /// <summary>
        /// Compares the groups that <paramref name="members"/> selects.
        /// </summary>
        public bool CompareTo(ObisId other, ObisIdMembers members)
        {
            // ToArray drops the bits above the 48, so unlike Equals this ignores them even when
            // all six groups are selected.
            var groups = this.ToArray();
            var otherGroups = other.ToArray();
            for (int i = 0; i < 6; i++)
            {
                // Bit i of members selects group i, A being bit 0 and F bit 5; e.g. 0x3C compares
                // only C to F.
                if (((int)members & (1 << i)) != 0 && groups[i] != otherGroups[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows only the six groups, so the bits above the 48 are not in the text.
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}:{2}.{3}.{4}*{5}", this.A, this.B, this.C, this.D, this.E, this.F);
        }

        /// <inheritdoc />
        public bool Equals(ObisId other)
        {
            // Compares the whole ulong with the bits above the 48, so two ids with the same text
            // can still differ.
            return this.value == other.value;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return obj is ObisId other && this.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        public static bool operator ==(ObisId left, ObisId right)
        {
            return left.value == right.value;
        }

        public static bool operator !=(ObisId left, ObisId right)
        {
            return left.value != right.value;
        }

        public static implicit operator ObisId(ulong value)
        {
            return new ObisId(value);
        }

        public static explicit operator ulong(ObisId id)
        {
            return id.value;
        }

        private byte GetGroup(int shift)
        {
            // The cast keeps the low eight bits, so bits above the 48 never show in A.
            return (byte)(this.value >> shift);
        }

        private void SetGroup(int shift, byte group)
        {
            // Clears only the eight bits of this group, so bits above the 48 and the other groups
            // stay. Example: setting C to 0x60 on 0x0100_0101_0800_00FF gives
            // 0x0100_0101_6000_00FF.
            this.value = (this.value & ~(0xFFUL << shift)) | ((ulong)group << shift);
        }
    }
}
