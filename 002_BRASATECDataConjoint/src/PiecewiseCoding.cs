using System ;
using System.Collections.Generic ;
using System.Linq ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// Piecewise linear coding: a utility at each level value (break point) and straight lines
   /// between them. A value gets one column per level, split between the two break points around
   /// it. Example: levels 10, 20, 40 and value 30 give 0, 0.5, 0.5.
   /// </summary>
   public static class PiecewiseCoding
      {
      //********************************************************************
      /// <summary>
      /// With validate set, a value outside the levels' range cannot be coded and throws;
      /// otherwise it is coded on the extension of the end segment.
      /// </summary>
      public static double[] Code(IEnumerable<double> levelvalues, double value, bool validate)
         {
         double[] ad = levelvalues.ToArray() ;

         if(validate && LevelValues.IsExtrapolatedValue(value, ad))
            throw(new ArgumentOutOfRangeException(nameof(value), value, $"The value {value} lies outside the piecewise levels {ad.Min()} to {ad.Max()}.")) ;

         return(VariableCoder.DummyFull(ad.Length, LevelValues.ToLevelCode(value, ad), true)) ;
         }
      }
   //**********************************************************************
   }
