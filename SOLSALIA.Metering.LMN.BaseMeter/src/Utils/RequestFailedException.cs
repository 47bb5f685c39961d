/*
 * Exception carrying the register id and result code of a failed register request; the reading
 * constructor takes both from a MeterValue, the writing one takes them directly, and each builds
 * its message from them.
 */
namespace SOLSALIA.Metering.LMN.BaseMeter.Utils
{
    using System;
    using SOLSALIA.Metering.Obis;

    public class RequestFailedException : Exception
    {
        public RequestFailedException(MeterValue meterValue)
            : base(string.Format("Reading {0} failed with {1}", meterValue.RegisterId, meterValue.ResultCode))
        {
            this.RegisterId = meterValue.RegisterId;
            this.Result = meterValue.ResultCode;
        }

        public RequestFailedException(ObisId registerId, ResultCode resultCode)
            : base(string.Format("Writing {0} failed with {1}", registerId, resultCode))
        {
            this.RegisterId = registerId;
            this.Result = resultCode;
        }

        public ObisId RegisterId { get; private set; }

        public ResultCode Result { get; private set; }
    }
}
