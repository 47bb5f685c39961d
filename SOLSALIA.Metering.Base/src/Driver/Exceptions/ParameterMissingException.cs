/*
 * Exception for a missing parameter; its message is the given text.
 */
using System;

namespace SOLSALIA.Metering.Base.Driver.Exceptions
{
  public class ParameterMissingException : Exception
  {
    public ParameterMissingException(string parameter)
        : base(parameter)
    {
    }
  }
}
