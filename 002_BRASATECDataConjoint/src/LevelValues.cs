using System ;
using System.Collections.Generic ;
using System.Linq ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// Converts between an attribute value and its level code. Level codes run from 1 for the
   /// first level to n for the last; a value between two neighbouring levels gets a fractional
   /// code on the straight line between them, and a value beyond the first or last level extends
   /// the line through the two end levels. Example: levels 10, 20, 40 give 15 -> 1.5,
   /// 30 -> 2.5, 5 -> 0.5 and 50 -> 3.5.
   /// </summary>
   public static class LevelValues
      {
      //********************************************************************
      /// <summary>
      /// Values this close to a level value, relative to the spread of the levels, count as that
      /// level, so that rounding in computed values does not make them extrapolated.
      /// </summary>
      private const double dRelativeTolerance = 1e-10 ;

      //********************************************************************
      public static double ToLevelCode(this double value, IEnumerable<double> levelvalues)
         {
         double[] ad = levelvalues.ToArray() ;
         if(ad.Length == 0)
            throw(new ArgumentException("An attribute without levels has no level codes.")) ;

         double dTolerance = GetTolerance(ad) ;

         // An exact level gives its whole code, even when the values are not in order.
         for(int iLev=0 ; iLev < ad.Length ; iLev++)
            {
            if(Math.Abs(value - ad[iLev]) <= dTolerance)
               return(iLev + 1) ;
            }

         if(ad.Length == 1)
            throw(new ArgumentException($"The value {value} cannot be coded against the single level value {ad[0]}.")) ;

         // Between two neighbouring levels
         for(int iLev=0 ; iLev < ad.Length - 1 ; iLev++)
            {
            double dLow = Math.Min(ad[iLev], ad[iLev + 1]) ;
            double dHigh = Math.Max(ad[iLev], ad[iLev + 1]) ;
            if(value > dLow && value < dHigh)
               return(iLev + 1 + (value - ad[iLev]) / (ad[iLev + 1] - ad[iLev])) ;
            }

         // Beyond the ends: the end that lies on the value's side
         int iLast = ad.Length - 1 ;
         if(Math.Abs(value - ad[0]) <= Math.Abs(value - ad[iLast]))
            return(1 + (value - ad[0]) / (ad[1] - ad[0])) ;
         else
            return(iLast + 1 + (value - ad[iLast]) / (ad[iLast] - ad[iLast - 1])) ;
         }

      //********************************************************************
      /// <summary>
      /// The value of a level code, the inverse of ToLevelCode. Example: levels 10, 20, 40 give
      /// 2.5 -> 30 and 0.5 -> 5.
      /// </summary>
      public static double ToLevelValue(double levelcode, IEnumerable<double> levelvalues)
         {
         double[] ad = levelvalues.ToArray() ;
         if(ad.Length == 0)
            throw(new ArgumentException("An attribute without levels has no level values.")) ;
         if(ad.Length == 1)
            return(ad[0]) ;

         // The segment that holds the code, or the end segment for codes beyond the ends
         int iLower = (int)Math.Floor(levelcode) - 1 ;
         iLower = Math.Max(0, Math.Min(ad.Length - 2, iLower)) ;

         return(ad[iLower] + (levelcode - (iLower + 1)) * (ad[iLower + 1] - ad[iLower])) ;
         }

      //********************************************************************
      /// <summary>
      /// True when the value lies below the smallest or above the largest level value.
      /// </summary>
      public static bool IsExtrapolatedValue(double value, IEnumerable<double> levelvalues)
         {
         double[] ad = levelvalues.ToArray() ;
         if(ad.Length == 0)
            return(false) ;

         double dTolerance = GetTolerance(ad) ;
         return(value < ad.Min() - dTolerance || value > ad.Max() + dTolerance) ;
         }

      //********************************************************************
      private static double GetTolerance(double[] ad)
         {
         double dScale = Math.Max(ad.Max() - ad.Min(), ad.Max(d => Math.Abs(d))) ;
         return(dRelativeTolerance * Math.Max(dScale, 1)) ;
         }
      }
   //**********************************************************************
   }
