using System ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// Codes a level code into design columns.
   /// </summary>
   public static class VariableCoder
      {
      //********************************************************************
      /// <summary>
      /// Full dummy coding: one column per level, 1 in the column of the coded level. A
      /// fractional code splits the 1 between its two neighbouring levels. Example: 3 levels and
      /// code 1.25 give 0.75, 0.25, 0.
      /// A code below 1 or above the level count gives all zeros unless extrapolate is set; then
      /// the two end columns carry the straight-line extension, so 3 levels and code 3.5 give
      /// 0, -0.5, 1.5.
      /// </summary>
      public static double[] DummyFull(int levelcount, double levelcode, bool extrapolate)
         {
         double[] ad = new double[levelcount] ;

         if(levelcode < 1 || levelcode > levelcount)
            {
            if(extrapolate && levelcount > 1)
               {
               // The end segment on the code's side
               int iLow = (levelcode < 1) ? 0 : levelcount - 2 ;
               double dFraction = levelcode - (iLow + 1) ;
               ad[iLow] = 1 - dFraction ;
               ad[iLow + 1] = dFraction ;
               }
            return(ad) ;
            }

         int iLower = (int)Math.Floor(levelcode) - 1 ;
         double dFrac = levelcode - (iLower + 1) ;
         ad[iLower] = 1 - dFrac ;
         if(dFrac > 0)
            ad[iLower + 1] = dFrac ;

         return(ad) ;
         }
      }
   //**********************************************************************
   }
