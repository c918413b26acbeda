#region

using System;
using System.Collections.Generic;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  /// Mobile alert list container to store strongly typed alert objects
  /// </summary>
  [Serializable]
  public class MobileAlertList : List<MobileAlert>
  {
  }
}
