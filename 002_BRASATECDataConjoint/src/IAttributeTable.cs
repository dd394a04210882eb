namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// An attribute table read as a list of its attributes.
   /// </summary>
   public interface IAttributeTable : IAttributeInfo
      {
      //********************************************************************
      int Count { get ; }

      //********************************************************************
      Attribute this[int iIdx] { get ; }
      }
   //**********************************************************************
   }
