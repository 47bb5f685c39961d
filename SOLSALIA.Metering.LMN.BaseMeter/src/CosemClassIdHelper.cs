/*
 * Turns a class id into two bytes, high byte first on little-endian hosts: 3 gives 00 03.
 */
using System;
using System.Linq;
using SOLSALIA.Metering.Sml.ComplexTypes;

namespace SOLSALIA.Metering.LMN.BaseMeter
{
  internal static class CosemClassIdHelper
  {
    public static byte[] ToBytes(this CosemClassId c)
    {
      return BitConverter.GetBytes((ushort) c).Reverse().ToArray();
    }
  }
}
