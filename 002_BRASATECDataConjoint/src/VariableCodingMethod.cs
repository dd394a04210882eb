namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// How the levels of a discrete attribute become parameters. Effects coding drops one level
   /// per attribute (its utility is minus the sum of the others); part-worth coding keeps one
   /// parameter per level. EffectsCoding is another name for Effects.
   /// </summary>
   public enum VariableCodingMethod
      {
      Effects,
      EffectsCoding = Effects,
      PartWorth
      }
   //**********************************************************************
   }
