using System.Collections.Generic ;
using System.Linq ;


namespace BRASATEC.Data.Conjoint.Attributes.Core.Extensions
   {
   //**********************************************************************
   public static class AttributeExtensions
      {
      //********************************************************************
      public static IList<string> GetLevelLabels(this Attribute attribute)
         {
         return(attribute.Levels.Select(l => l.Label).ToList()) ;
         }

      //********************************************************************
      /// <summary>
      /// The level values in level order; centering subtracts their mean, as the attribute
      /// table's GetAttributeLevelValues does.
      /// </summary>
      public static IList<double> GetLevelValues(this Attribute attribute, bool bCenter)
         {
         double dAvg = bCenter ? attribute.Levels.Average(l => l.Value) : 0 ;
         return(attribute.Levels.Select(l => l.Value - dAvg).ToList()) ;
         }
      }
   //**********************************************************************
   }
