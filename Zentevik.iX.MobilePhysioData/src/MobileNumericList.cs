#region

using System;
using System.Collections.Generic;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  /// Mobile Numeric List container to store strongly typed numeric values
  /// </summary>
  [Serializable]
  public class MobileNumericList : List<MobileNumeric>
  {
  }
}
