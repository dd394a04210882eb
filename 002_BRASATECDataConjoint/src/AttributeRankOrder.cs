namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// The order in which an attribute's levels are expected to be preferred. None means no
   /// order is assumed.
   /// </summary>
   public enum AttributeRankOrder
      {
      None
      }

   //**********************************************************************
   /// <summary>
   /// Raised by AttributeTable when a property of one attribute changes.
   /// </summary>
   public delegate void AttributeEventHandler(int iAtt) ;

   //**********************************************************************
   /// <summary>
   /// Raised by AttributeTable when a property of one level changes.
   /// </summary>
   public delegate void AttributeLevelEventHandler(int iAtt, int iLev) ;
   //**********************************************************************
   }
