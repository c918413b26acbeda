#region

using System;
using System.Collections.Generic;

#endregion

namespace Zentevik.iX.MobilePhysioData
{
  /// <summary>
  /// Mobile Numeric Observation container to store strongly typed MobileNumericAttribute objects
  /// </summary>
  [Serializable]
  public class MobileNumericAttributeList : List<MobileNumericAttribute>
  {
  }
}
