/*
 * AttributeLevel pairs a label with a numeric value. Attribute keeps its levels in a list, and the
 * list positions are the level indexes that the indexer and RemoveLevel use. Label, variable type,
 * rank order and price flag are written as XML attributes. The levels travel through the Levels
 * array property, which XmlSerializer writes as child elements. Levels hands out a fresh array, so
 * new levels must go through AddLevel or a whole array assigned back to Levels.
 */
using System ;
using System.Collections.Generic ;
using System.Linq ;
using System.Xml.Serialization ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   /// <summary>
   /// One level of an attribute: the label shown to people and the value used in coding.
   /// </summary>
   public class AttributeLevel
      {
      //********************************************************************
      public AttributeLevel()
         {
         }

      //********************************************************************
      public AttributeLevel(string label, double value)
         {
         Label = label ;
         Value = value ;
         }

      //********************************************************************
      [XmlAttribute("Label")]
      public string Label { get ; set ; }

      //********************************************************************
      [XmlAttribute("Value")]
      public double Value { get ; set ; }
      }

   //**********************************************************************
   /// <summary>
   /// One attribute of an AttributeTable with its levels in table order.
   /// </summary>
   public class Attribute
      {
      //********************************************************************
      protected List<AttributeLevel> lstLevels = new List<AttributeLevel>() ;

      //********************************************************************
      public Attribute()
         {
         }

      //********************************************************************
      public Attribute(string label, VariableDataType variableType, AttributeRankOrder rankOrder = AttributeRankOrder.None,
            bool isPrice = false, IEnumerable<AttributeLevel> levels = null)
         {
         Label = label ;
         VariableType = variableType ;
         RankOrder = rankOrder ;
         IsPrice = isPrice ;
         // A null sequence leaves the attribute without levels. Otherwise the levels are copied
         // into the attribute's own list, so later changes to the sequence are not seen.
         if(levels != null)
            lstLevels.AddRange(levels) ;
         }

      //********************************************************************
      [XmlAttribute("Label")]
      public string Label { get ; set ; }

      //********************************************************************
      [XmlAttribute("VariableType")]
      public VariableDataType VariableType { get ; set ; }

      //********************************************************************
      [XmlAttribute("RankOrder")]
      public AttributeRankOrder RankOrder { get ; set ; }

      //********************************************************************
      [XmlAttribute("IsPrice")]
      public bool IsPrice { get ; set ; }

      //********************************************************************
      public AttributeLevel[] Levels
         {
         // The array is new on each call, but its entries are the attribute's own level objects,
         // so editing a level's Label or Value through it does change the attribute.
         get
            { return(lstLevels.ToArray()) ; }
         // The old list is replaced rather than extended, so assigning Levels drops every earlier
         // level.
         set
            { lstLevels = new List<AttributeLevel>(value) ; }
         }

      //********************************************************************
      [XmlIgnore]
      public int LevelCount
         { get { return(lstLevels.Count) ; } }

      //********************************************************************
      [XmlIgnore]
      public int Count
         { get { return(LevelCount) ; } }

      //********************************************************************
      [XmlIgnore]
      public AttributeLevel this[int iLev]
         {
         get
            { return(lstLevels[iLev]) ; }
         }

      //********************************************************************
      /// <summary>
      /// True when the levels carry values of their own: at least one level exists and the
      /// values are not all zero.
      /// </summary>
      [XmlIgnore]
      public bool LevelValuesInitialized
         {
         // Examples: values 0, 0, 0 give false, values 0 and 2.5 give true, and no levels give
         // false.
         get
            { return(lstLevels.Any(l => l.Value != 0)) ; }
         }

      //********************************************************************
      public void AddLevel(AttributeLevel level)
         {
         // The level goes last, so its index equals the LevelCount from before the call.
         lstLevels.Add(level) ;
         }

      //********************************************************************
      public void RemoveLevel(int iLev)
         {
         // Levels after iLev move down one index, and an index outside 0 to LevelCount-1 throws.
         lstLevels.RemoveAt(iLev) ;
         }
      }
   //**********************************************************************
   }
