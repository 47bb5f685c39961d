/*
 * Exception for failed device communication whose message is the given text.
 */
using System;

namespace SOLSALIA.Metering.Base.Driver.Exceptions
{
  public class CommunicationFailedException : Exception
  {
    public CommunicationFailedException(string parameter)
        : base(parameter)
    {
    }
  }
}
