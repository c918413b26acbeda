#region

using System;
using System.Collections.Generic;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  /// Physio data list to store bulk of physio data
  /// </summary>
  [Serializable]
  public class MobilePhysioDataList : List<MobilePhysioData>
  {
  }
}
