/*
 * Reports a device parameter of the wrong value kind, either against the kind found or with free
 * text.
 */
using System;

namespace SOLSALIA.Metering.Base.Driver.Exceptions
{
  public class ParameterTypeException : Exception
  {
    /// <summary>
    /// Integer expected and String found gives "Expected Integer but found String".
    /// </summary>
    public ParameterTypeException(DeviceParameterType expectedValueType, DeviceParameterType parameterValueType)
        : base(String.Format("Expected {0} but found {1}", expectedValueType, parameterValueType))
    {
    }

    public ParameterTypeException(DeviceParameterType expectedValueType, string message)
        : base(String.Format("Expected {0}: {1}", expectedValueType, message))
    {
    }
  }
}
