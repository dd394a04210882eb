/*
 * Extends the attribute table with a coding method for each attribute index and an ordered list of
 * two-way interactions, both keyed by attribute position. Create fills a new model from any
 * IAttributeInfo, copying attributes, uncentered level values, coding methods and then
 * interactions. GetAttributeCodingMethod answers from the dictionary and otherwise falls back to
 * the table. GetInteractionLabels and UtilityCount combine those methods with the parameter counts
 * that AttributeCodingMethodExtensions and the table's GetCodedParameterCount give.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// An attribute table that also holds a coding method for each attribute and a list of
   /// two-way interactions.
   /// </summary>
   public class AttributeModel : AttributeTable, IAttributeModel
      {
      //********************************************************************
      protected Dictionary<int, AttributeCodingMethod> dicCodingMethods = new Dictionary<int, AttributeCodingMethod>() ;
      /// <summary>
      /// Each entry holds two attribute indexes, first then second. The same pair can be added more
      /// than once and then appears twice.
      /// </summary>
      protected List<int[]> lstInteractions = new List<int[]>() ;

      //********************************************************************
      public AttributeModel()
         {
         }

      //********************************************************************
      /// <summary>
      /// Copies the attributes, levels, coding methods and interactions of attinfo.
      /// </summary>
      public static new AttributeModel Create(IAttributeInfo attinfo)
         {
         AttributeModel model = new AttributeModel() ;

         for(int iAtt=0 ; iAtt < attinfo.AttributeCount ; iAtt++)
            {
            model.AddAttribute(attinfo.GetAttributeLabel(iAtt),
               attinfo.GetAttributeVariableType(iAtt),
               attinfo.GetAttributeRankOrder(iAtt),
               attinfo.GetAttributeIsPrice(iAtt)) ;
            // Passing bCenter false copies the raw level values, not values with their mean
            // subtracted.
            for(int iLev=0 ; iLev < attinfo.GetAttributeLevelCount(iAtt) ; iLev++)
               model.AddAttributeLevel(iAtt, attinfo.GetAttributeLevelLabel(iAtt, iLev), attinfo.GetAttributeLevelValue(iAtt, iLev, false)) ;
            // Writing the dictionary directly records even a method the source only falls back to.
            // It also skips the range check and the SetDirty call of SetAttributeCodingMethod.
            model.dicCodingMethods[iAtt] = attinfo.GetAttributeCodingMethod(iAtt) ;
            }

         // Interactions are copied after all attributes because AddInteraction rejects any index
         // that is not below AttributeCount.
         for(int i=0 ; i < attinfo.InteractionCount ; i++)
            {
            int iAtt1 = -1, iAtt2 = -1 ;
            attinfo.GetInteraction(i, ref iAtt1, ref iAtt2) ;
            model.AddInteraction(iAtt1, iAtt2) ;
            }

         return(model) ;
         }

      //********************************************************************
      /// <summary>
      /// An attribute whose method was never set is coded as the table codes its variable type.
      /// </summary>
      public override AttributeCodingMethod GetAttributeCodingMethod(int iAtt)
         {
         // The range check comes first, so an index without an attribute throws instead of
         // reaching the fallback.
         if(iAtt < 0 || iAtt >= AttributeCount)
            throw(new ArgumentException()) ;

         AttributeCodingMethod method ;
         if(dicCodingMethods.TryGetValue(iAtt, out method))
            return(method) ;

         return(base.GetAttributeCodingMethod(iAtt)) ;
         }

      //********************************************************************
      public void SetAttributeCodingMethod(int iAtt, AttributeCodingMethod method)
         {
         if(iAtt < 0 || iAtt >= AttributeCount)
            throw(new ArgumentException()) ;

         dicCodingMethods[iAtt] = method ;
         SetDirty() ;
         }

      //********************************************************************
      public override int InteractionCount
         { get { return(lstInteractions.Count) ; } }

      //********************************************************************
      public override void GetInteraction(int iInteraction, ref int iAtt1, ref int iAtt2)
         {
         // There is no range check here: an index outside the list throws
         // ArgumentOutOfRangeException.
         iAtt1 = lstInteractions[iInteraction][0] ;
         iAtt2 = lstInteractions[iInteraction][1] ;
         }

      //********************************************************************
      public IEnumerable<string> GetInteractionLabels(int iInteraction)
         {
         int iAtt1 = -1, iAtt2 = -1 ;
         GetInteraction(iInteraction, ref iAtt1, ref iAtt2) ;

         // Example: a Dummy first attribute with levels Low and High and a Linear second attribute
         // labelled Price give "Low x Price" and "High x Price". An excluded side gives no labels
         // at all.
         List<string> lstLabels = new List<string>() ;
         foreach(string strLabel1 in GetParameterLabels(iAtt1))
            {
            foreach(string strLabel2 in GetParameterLabels(iAtt2))
               lstLabels.Add(strLabel1 + " x " + strLabel2) ;
            }
         return(lstLabels) ;
         }

      //********************************************************************
      /// <summary>
      /// The label of each utility the attribute takes with full levels: its level labels when it
      /// is coded per level, its own label when it takes one utility, none when it is excluded.
      /// </summary>
      private IEnumerable<string> GetParameterLabels(int iAtt)
         {
         AttributeCodingMethod method = GetAttributeCodingMethod(iAtt) ;
         // Full levels are requested, so a per-level attribute lists every level label even when
         // effects coding would drop one.
         if(method.GetParameterCount(GetAttributeLevelCount(iAtt), true) == 0)
            return(Enumerable.Empty<string>()) ;
         if(method.IsPerLevel())
            return(this[iAtt].Levels.Select(l => l.Label)) ;
         return(new string[] { GetAttributeLabel(iAtt) }) ;
         }

      //********************************************************************
      public void AddInteraction(int iAtt1, int iAtt2)
         {
         if(iAtt1 < 0 || iAtt1 >= AttributeCount || iAtt2 < 0 || iAtt2 >= AttributeCount)
            throw(new ArgumentException()) ;

         lstInteractions.Add(new int[] { iAtt1, iAtt2 }) ;
         SetDirty() ;
         }

      //********************************************************************
      public int UtilityCount
         {
         // Part-worth coding with sharedutilbasetocase set and nonelevelid cleared counts every
         // level of each discrete attribute plus the interactions, but no none option.
         get { return(GetCodedParameterCount(VariableCodingMethod.PartWorth, true, false)) ; }
         }

      //********************************************************************
      public IList<AttributeCodingMethod> AttributeCodingMethods
         {
         // A new list is built from GetAttributeCodingMethod on each read, fallbacks included.
         // Changing that list sets no coding method.
         get { return(Enumerable.Range(0, AttributeCount).Select(GetAttributeCodingMethod).ToList()) ; }
         }
      }
   //**********************************************************************
   }
