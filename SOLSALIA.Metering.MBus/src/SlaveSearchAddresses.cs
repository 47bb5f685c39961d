namespace SOLSALIA.Metering.MBus
{
    /// <summary>
    /// Provides a solution to a slave collision problem inside an MBus network during a slave search.
    /// 
    /// When there is a collision that means that more then one slave tries to tell its address on the MBus
    /// network at the same time. As a procedure to solve the collision conflict, the first logic 1 (bus idle) 
    /// is being replaced by logic 0 (bus active).
    /// This process causes the following affects:
    ///   1...) All slaves that are still asking participates in the collision solving process
    ///   2...) The unaddressed master that was asking for slaves also detects the collision and has to solve the
    ///         problem by exactly the same way as the slaves. This process is called collision resolution.
    ///   3...) When a colliding slave detects 0 (from master or another slave) when it was transmitting logic 1 it is
    ///         taken out of the collision process and only detects logic 1 (idle bus level) until the next SND_NKE
    ///         is reached.
    ///   4...) A collided master address is treated by the master as a collision and no slave addresses are accepted.
    ///         Actually the master does not need to know about the collided master address 'cl'.
    ///   
    ///     When the master needs 4 clock cycles to solve the collision the slaves detect only three changes. In
    ///     that case the slave that sends logic 1 will read 0 After the third clock cycle.
    /// </summary>
    public class SlaveSearchAddresses
    {
        /// <summary>
        /// Eight address digits, most significant first. 15 marks a wildcard digit, so the search
        /// starts with only the first digit fixed, at 0.
        /// </summary>
        readonly int[] values = {0, 15, 15, 15, 15, 15, 15, 15};
        int pos;

        public uint Address
        {
            get
            {
                // Packs one digit per nibble with the first digit highest, so {1, 2, 15, 15, 15,
                // 15, 15, 15} gives 0x12FFFFFF.
                return (uint)(values[0] << 28 |
                              values[1] << 24 |
                              values[2] << 20 |
                              values[3] << 16 |
                              values[4] << 12 |
                              values[5] << 8 |
                              values[6] << 4 |
                              values[7]);
            }
        }

        /// <summary>
        /// On a collision the next wildcard digit is fixed at 0 to narrow the search. Once all
        /// eight digits are fixed, it advances instead. Returns false when no address is left to
        /// try.
        /// </summary>
        public bool OnCollision()
        {
            if (pos < 7)
            {
                pos++;
                values[pos] = 0;
                UpdateWildcards();
                return true;
            }
            return MoveNext();
        }

        /// <summary>
        /// Tries the next value 0..9 of the current digit. After 9 that digit goes back to a
        /// wildcard and the previous digit advances. Returns false once the first digit passes 9.
        /// </summary>
        public bool MoveNext()
        {
            values[pos]++;
            if (values[pos] < 10)
            {
                return true;
            }
            if (pos > 0)
            {
                pos--;
                UpdateWildcards();
                return MoveNext();
            }
            return false;
        }

        void UpdateWildcards()
        {
            for (int i = pos + 1; i < values.Length; i++)
                values[i] = 15;
        }
    }
}
