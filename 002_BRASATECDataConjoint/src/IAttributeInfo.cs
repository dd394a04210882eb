using System.Collections.Generic ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// Read access to an attribute table by attribute and level index, together with the coding
   /// that turns its attributes into utility parameters.
   /// </summary>
   public interface IAttributeInfo
      {
      //********************************************************************
      int AttributeCount { get ; }

      //********************************************************************
      string GetAttributeLabel(int iAtt) ;
      VariableDataType GetAttributeVariableType(int iAtt) ;
      AttributeRankOrder GetAttributeRankOrder(int iAtt) ;
      bool GetAttributeIsPrice(int iAtt) ;

      //********************************************************************
      int GetAttributeLevelCount(int iAtt) ;
      IEnumerable<double> GetAttributeLevelValues(int iAtt, bool bCenter = false) ;
      string GetAttributeLevelLabel(int iAtt, int iLev) ;
      double GetAttributeLevelValue(int iAtt, int iLev, bool bCenter = false) ;

      //********************************************************************
      AttributeCodingMethod GetAttributeCodingMethod(int iAtt) ;

      //********************************************************************
      /// <summary>
      /// Two-way interactions between attributes, in the order their parameters follow the main
      /// effects.
      /// </summary>
      int InteractionCount { get ; }
      void GetInteraction(int iInteraction, ref int iAtt1, ref int iAtt2) ;

      //********************************************************************
      /// <summary>
      /// The number of utility parameters: main effects in attribute order, then the interactions
      /// (the product of both attributes' parameter counts), then one for the none option when
      /// nonelevelid is set. With part-worth coding, or with sharedutilbasetocase (the effects
      /// coded level is written back into each case), a discrete attribute counts all its levels;
      /// with effects coding alone it counts one less.
      /// </summary>
      int GetCodedParameterCount(VariableCodingMethod codingmethod, bool sharedutilbasetocase, bool nonelevelid) ;
      }
   //**********************************************************************
   }
