/*
 * Checks SLIP framing. The encoder wraps a payload in C0 end bytes and escapes any C0 or DB inside
 * it. The decoder keeps data across SetData calls and returns one frame per Decode call.
 */
using System;
using SOLSALIA.Metering.Slip;
using Xunit;

namespace Tests.Slip
{
    public class SlipTests
    {
        [Fact]
        public void EncodesWithEscapes()
        {
            // 01C0DB02 becomes 01 DBDC DBDD 02, and C0 bytes are added at both ends.
            Assert.Equal("C001DBDCDBDD02C0", Convert.ToHexString(SlipFrameEncoder.CreateSlipFrame(Convert.FromHexString("01C0DB02"))));
        }

        [Fact]
        public void DecoderFindsFrameHandedOverInParts()
        {
            var data = Convert.FromHexString("FFC001DBDCDBDD02C0C0AA");
            var decoder = new SlipFrameDecoder();

            decoder.SetData(data, 0, 4);
            // The first four bytes end in the middle of a frame, so Decode returns null and keeps
            // what it has read for the next call.
            Assert.Null(decoder.Decode());
            decoder.SetData(data, 4, data.Length - 4);
            Assert.Equal("01C0DB02", Convert.ToHexString(decoder.Decode()));

            // The bytes 1122 come before the first C0, so they are not returned as a frame, and
            // the empty frame between C0 C0 is skipped too. Each Decode call then returns the next
            // whole frame.
            var fromMidFrame = Convert.FromHexString("1122C0C03344C0C055C0");
            decoder.SetData(fromMidFrame, 0, fromMidFrame.Length);
            Assert.Equal("3344", Convert.ToHexString(decoder.Decode()));
            Assert.Equal("55", Convert.ToHexString(decoder.Decode()));
        }
    }
}
