using System.Collections.Generic ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// An attribute table whose coding methods and interactions can be set, as estimated
   /// utilities describe them.
   /// </summary>
   public interface IAttributeModel : IAttributeTable
      {
      //********************************************************************
      void SetAttributeCodingMethod(int iAtt, AttributeCodingMethod method) ;

      //********************************************************************
      void AddInteraction(int iAtt1, int iAtt2) ;

      //********************************************************************
      /// <summary>
      /// The number of utilities in a case with one utility per level of every discrete
      /// attribute, interactions included and the none option not.
      /// </summary>
      int UtilityCount { get ; }

      //********************************************************************
      /// <summary>
      /// The coding method of each attribute, in attribute order.
      /// </summary>
      IList<AttributeCodingMethod> AttributeCodingMethods { get ; }

      //********************************************************************
      /// <summary>
      /// One label per utility of an interaction, in the order of its utilities: the first
      /// attribute outer, the second inner. A side coded per level gives its level labels, any
      /// other side its attribute label; the two are joined by " x ".
      /// </summary>
      IEnumerable<string> GetInteractionLabels(int iInteraction) ;
      }
   //**********************************************************************
   }
