using System;

namespace Zentevik.Platform
{
   /// <summary>
   /// Represents information about a file in the database
   /// </summary>
   public class DbFileInfo
   {
      /// <summary>
      /// Sizes are in kilobytes as doubles, so fractional values are allowed.
      /// </summary>
      public Double  SizeInKb { get; set; }
      
      public Double  GrowthIncrementInKb { get; set; }
      
      public Boolean IsDataFile { get; set; }

      public Boolean IsLogFile { get; set; }
   }
}
