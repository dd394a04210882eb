using System.Collections.Generic ;
using System.Linq ;


namespace BRASATEC.Data.Conjoint.Attributes.Core.Extensions
   {
   //**********************************************************************
   /// <summary>
   /// Level labels and values of an attribute, and the attributes of a table by label and price
   /// flag.
   /// </summary>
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

      //********************************************************************
      /// <summary>
      /// True when the level values are still the defaults a new attribute gets, 1, 2, 3 and so
      /// on in level order.
      /// </summary>
      public static bool AreLevelValuesDefaults(this Attribute attribute)
         {
         return(attribute.Levels.Select((l, i) => l.Value == i + 1).All(b => b)) ;
         }

      //********************************************************************
      public static IList<string> GetAttributeLabels(this IAttributeTable table)
         {
         return(table.Attributes.Select(a => a.Label).ToList()) ;
         }

      //********************************************************************
      /// <summary>
      /// The index of the first attribute with the label, or -1 when no attribute has it.
      /// </summary>
      public static int GetAttributeIndex(this IAttributeTable table, string label)
         {
         for(int iAtt=0 ; iAtt < table.Count ; iAtt++)
            {
            if(table[iAtt].Label == label)
               return(iAtt) ;
            }
         return(-1) ;
         }

      //********************************************************************
      /// <summary>
      /// The attributes flagged as price, in table order.
      /// </summary>
      public static IList<Attribute> GetPriceAttributes(this IAttributeTable table)
         {
         return(table.Attributes.Where(a => a.IsPrice).ToList()) ;
         }
      }
   //**********************************************************************
   }
