/*
 * Holds a set of named relays, each with an optional on/off state; the keys-only constructor
 * creates entries whose Value stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace SOLSALIA.Metering.Base.Driver
{
  /// <summary>
  /// Model for a mixed bag of on/off relaises (if there are any).
  /// </summary>
  public class RelaisState
  {
    public RelaisState()
    {
      Relais = new List<RelaisStateValue>();
    }

    public RelaisState(IEnumerable<string> keys)
    {
      Relais = new List<RelaisStateValue>();

      // Each key adds one entry in order; duplicate keys give duplicate entries.
      foreach (string key in keys)
      {
        Relais.Add(new RelaisStateValue()
                       {
                         Key = key
                       });
      }
    }

    public List<RelaisStateValue> Relais { get; set; }
  }

  public class RelaisStateValue
  {
    public RelaisStateValue()
    {
    }

    public RelaisStateValue(string key, bool value)
    {
      Key = key;
      Value = value;
    }

    public string Key { get; set; }
    public bool? Value { get; set; }

    public override string ToString()
    {
      // A null Value prints as empty, e.g. "K1: ".
      return String.Format("{0}: {1}", Key, Value);
    }
  }
}
