using System;
using System.Collections;
using Sherpa.SherpaBSTier;

namespace ValraRia.Data
{
  /// <summary>
  /// AddInManager's purpose is to create an instance of the callers request. The GetBSTier
  /// method determines the request callers type and creates the type.
  /// </summary>
  public class AddInManager : IAddInMgr
  {
    public AddInManager()
    {
    }

    /// <summary>
    /// Returns null for any data type name other than the two listed in GetDataTypeList, so callers
    /// must handle a null tier.
    /// </summary>
    public BSTier GetBSTier(BSTierInfo bsTierInfo)
    {
      BSTier bsTier = null;

      if (bsTierInfo.DataTypeName.CompareTo("Samples File") == 0)
      {
        bsTier = new BSTSamplesFile();
      }
      else if (bsTierInfo.DataTypeName.CompareTo("Monitor") == 0)
      {
        bsTier = new BSTMonitor();
      }
      return bsTier;
    }

    /// <summary>
    /// These names must match the strings compared in GetBSTier exactly.
    /// </summary>
    public ArrayList GetDataTypeList()
    {
      ArrayList list = new ArrayList();      
      list.Add("Samples File");
      list.Add("Monitor");
      return list;
    }

    public byte[] GetWhat()
    {
      return new byte[64];
    }
  }
}
