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

      //********************************************************************
      /// <summary>
      /// The attributes in table order. The table itself is not an IEnumerable, so that
      /// XmlSerializer keeps writing AttributeTable as an object with its Attributes element and
      /// not as a bare list.
      /// </summary>
      Attribute[] Attributes { get ; }
      }
   //**********************************************************************
   }
