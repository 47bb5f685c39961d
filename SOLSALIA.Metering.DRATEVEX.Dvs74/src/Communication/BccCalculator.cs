/*
 * Computes an XOR block check character, either step by step with Reset and Add, or in one pass
 * over a byte array with Calc.
 */
namespace SOLSALIA.Metering.DRATEVEX.Dvs74.Communication
{
    public class BccCalculator
    {
        public byte BCC { get; private set; }

        public void Reset()
        {
            BCC = 0;
        }

        public void Add(byte data)
        {
            BCC ^= data;
        }

        /// <summary>
        /// start defaults to 1, so byte 0 is left out of the check. end is exclusive, and -1 means
        /// the array length. An empty range yields 0.
        /// </summary>
        public static byte Calc(byte[] data, int start = 1, int end = -1)
        {
            if (end == -1)
                end = data.Length;

            byte result = 0;
            for (int i = start; i < end; i++)
            {
                result ^= data[i];
            }
            return result;
        }
    }
}
