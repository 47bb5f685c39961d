/*
 * Exception for an unrecognized action key; the key becomes its message.
 */
using System;

namespace SOLSALIA.Metering.Base.Driver.Exceptions
{
  public class UnknownActionKey : Exception
  {
    public UnknownActionKey(string actionKey)
        : base(actionKey)
    {
    }
  }
}
