namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// How an attribute enters the utility model. Categorical, Dummy, Effects,
   /// Piecewise, Discrete and Ordinal take one utility per level; ExcludeFromModel, Excluded,
   /// Absent and NONE take none; every other method takes one utility for the whole attribute.
   /// </summary>
   public enum AttributeCodingMethod
      {
      Categorical,
      ExcludeFromModel,
      Linear,
      Log,
      MustHave,
      Piecewise,
      Absent,
      Mono,
      MonoZc,
      Pw,
      Continuous,
      Dummy,
      Effects,
      Quadratic,
      Discrete,
      Excluded,
      NONE,
      Ordinal
      }
   //**********************************************************************

   //**********************************************************************
   internal static class AttributeCodingMethodExtensions
      {
      //********************************************************************
      /// <summary>
      /// The number of utility parameters an attribute with this coding method and level count
      /// takes. A discrete attribute takes one per level when bFullLevels is set, and one less
      /// otherwise (effects coding drops a level); Piecewise always keeps one per level break.
      /// Example: 4 levels give 4 full or 3 effects-coded parameters, Linear gives 1.
      /// </summary>
      internal static int GetParameterCount(this AttributeCodingMethod method, int iLevelCount, bool bFullLevels)
         {
         switch(method)
            {
            case AttributeCodingMethod.ExcludeFromModel:
            case AttributeCodingMethod.Excluded:
            case AttributeCodingMethod.Absent:
            case AttributeCodingMethod.NONE:
               return(0) ;

            case AttributeCodingMethod.Piecewise:
               return(iLevelCount) ;

            case AttributeCodingMethod.Categorical:
            case AttributeCodingMethod.Dummy:
            case AttributeCodingMethod.Effects:
            case AttributeCodingMethod.Discrete:
            case AttributeCodingMethod.Ordinal:
               return(bFullLevels ? iLevelCount : iLevelCount - 1) ;

            default:
               return(1) ;
            }
         }

      //********************************************************************
      /// <summary>
      /// True for the methods that give every level a utility of its own.
      /// </summary>
      internal static bool IsPerLevel(this AttributeCodingMethod method)
         {
         return(method.GetParameterCount(2, true) == 2) ;
         }
      }
   //**********************************************************************
   }
