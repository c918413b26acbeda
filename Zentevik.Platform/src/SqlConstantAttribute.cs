using System;

namespace Zentevik.Platform
{
   /// <summary>
   /// decorator class for sql constants
   /// </summary>
   
   [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field)]
   public sealed class SqlConstantAttribute : System.Attribute
   {  
      /// <summary>
      /// Fixed prefix given by this attribute for names of SQL constant functions.
      /// </summary>
      public const string FunctionPrefix = "Constant";

      public SqlConstantAttribute()
      {
      }
      
   }
}
