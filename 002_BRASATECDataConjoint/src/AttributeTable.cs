/*
 * Holds an editable, ordered list of conjoint attributes, each with its levels, and exposes them
 * by attribute and level index. Tables are built empty, from per-attribute level counts with
 * default labels and values, or by copying another IAttributeInfo. Every mutator checks the
 * indices, writes into the shared list, sets the dirty flag and then raises a change event, so
 * subscribers already see IsDirty true. The class also derives the coded parameter count from each
 * attribute's coding method, and it reports an error when the table holds no attributes.
 */
using BRASATEC.Application ;
using System ;
using System.Collections.Generic ;
using System.Linq ;
using System.Xml.Serialization ;


namespace BRASATEC.Data.Conjoint
   {
   //**********************************************************************
   public class AttributeTable : IAttributeInfo, IAttributeTable, ISupportDirtyEvents, ISupportErrorQueries
      {
      //********************************************************************
      protected List<Attribute> lstAttributes = new List<Attribute>() ;
      /// <summary>
      /// Table-wide flag: SetDirty sets it and only ClearDirty resets it, so the setters return
      /// true for as long as any earlier change is still uncleared.
      /// </summary>
      protected bool bIsDirty = false ;

      //********************************************************************
      public AttributeTable()
         {
         }

      //********************************************************************
      public static AttributeTable Create(IEnumerable<int> levelcounts, 
            IEnumerable<VariableDataType> vartypes = null,
            IEnumerable<AttributeRankOrder> rankorders = null,
            IEnumerable<bool> areprices = null, double[][] aadLevelValues = null)
         {
         // Attributes are added straight to the list, not through AddAttribute, so a table built
         // here starts with IsDirty false.
         AttributeTable att = new AttributeTable() ;

         // levelcounts is enumerated twice, once for Count and once for ToArray.
         int iAttCount = levelcounts.Count() ;
         int[] ai = levelcounts.ToArray() ;

         // Each optional sequence must hold at least iAttCount entries; a shorter one throws
         // IndexOutOfRangeException in the loop below.
         VariableDataType[] avt = null ;
         if(vartypes != null)
            avt = vartypes.ToArray() ;
         else
            avt = Enumerable.Repeat(VariableDataType.Categorical, iAttCount).ToArray() ;

         // With no rank orders given, every attribute gets AttributeRankOrder.None.
         AttributeRankOrder[] ar = null ;
         if(rankorders != null)
            ar = rankorders.ToArray() ;
         else
            ar = Enumerable.Repeat(AttributeRankOrder.None, iAttCount).ToArray() ;

         // A new bool array is all false, so without areprices no attribute is a price.
         bool[] ap = null ;
         if(areprices != null)
            ap = areprices.ToArray() ;
         else
            ap = new bool[iAttCount] ;

         for(int iAtt=0 ; iAtt<iAttCount ; iAtt++)
            {
            // Names are 1-based, so the first attribute is "Attribute 1".
            Attribute attribute = new Attribute($"Attribute {iAtt + 1}", avt[iAtt], ar[iAtt], ap[iAtt], null) ;

            for(int iLev=0 ; iLev<ai[iAtt] ; iLev++)
               {
               // Default values count from 1: an attribute with 3 levels gets values 1, 2 and 3
               // and labels "Level 1" to "Level 3".
               double dLevelValue = iLev + 1;
               // When given, aadLevelValues[iAtt] must hold at least ai[iAtt] values.
               if(aadLevelValues != null)
                  dLevelValue = aadLevelValues[iAtt][iLev];

               attribute.AddLevel(new AttributeLevel()
                  {
                  Label =$"Level {iLev + 1}",
                  Value = dLevelValue
                  }) ;
               }

            att.lstAttributes.Add(attribute) ;
            }

         return(att) ;
         }

      //********************************************************************
      public static AttributeTable Create(IAttributeInfo attinfo)
         {
         // Unlike the other Create overload, this one goes through AddAttribute and
         // AddAttributeLevel, so the new table ends up dirty unless the source has no attributes.
         AttributeTable att = new AttributeTable() ;

         for(int iAtt=0 ; iAtt < attinfo.AttributeCount ; iAtt++)
            {
            att.AddAttribute(attinfo.GetAttributeLabel(iAtt),
               attinfo.GetAttributeVariableType(iAtt),
               attinfo.GetAttributeRankOrder(iAtt),
               attinfo.GetAttributeIsPrice(iAtt)) ;
            // Values are copied uncentered (bCenter false), so the copy keeps the source's raw
            // level values.
            for(int iLev=0 ; iLev < attinfo.GetAttributeLevelCount(iAtt) ; iLev++)
               att.AddAttributeLevel(iAtt, attinfo.GetAttributeLevelLabel(iAtt, iLev), attinfo.GetAttributeLevelValue(iAtt, iLev, false)) ;
            }

         return(att) ;
         }

      //********************************************************************
      public Attribute[] Attributes
         {
         // Returns a new array on each call, but its elements are the same Attribute objects the
         // table holds, so editing one bypasses the dirty flag and events.
         get
            { return(lstAttributes.ToArray()); }
         // Replaces the whole list without setting the dirty flag or raising any event; a null
         // value throws ArgumentNullException from the List constructor.
         set
            { lstAttributes = new List<Attribute>(value); }
         }

      //********************************************************************
      [XmlIgnore]
      public Attribute this[int iIdx]
         {
         // No range check here; a bad index throws ArgumentOutOfRangeException from the list.
         get
            { return(lstAttributes[iIdx]); }
         set
            { lstAttributes[iIdx] = value; }
         }

      //********************************************************************
      [XmlIgnore]
      public bool AttributeLevelValuesInitialized
         {
         get
            {
            // Counts the attributes that report initialized level values.
            int iCount = 0 ;
            for(int iAtt=0 ; iAtt < lstAttributes.Count ; iAtt++)
               {
               if(this[iAtt].LevelValuesInitialized)
                  iCount++ ;
               }

            // Values must be set for all attributes or for none; a mix throws. An empty table
            // passes and returns false.
            if(iCount != 0 && iCount != lstAttributes.Count)
               throw(new Exception("Some attributes have initialized level values while others do not.  This is usually caused by an invalid ATT file.")) ;

            return(iCount > 0) ;
            }
         }

      //********************************************************************
      [XmlIgnore]
      public bool AttributeLabelsInitialized
         {
         get
            {
            // A label counts as set when it is non-null and non-empty; whitespace-only text still
            // counts.
            int iCount = 0 ;
            for(int iAtt=0 ; iAtt < lstAttributes.Count ; iAtt++)
               {
               if(this[iAtt].Label != null && this[iAtt].Label.Length > 0)
                  iCount++ ;
               }

            // Same all-or-none rule as for level values: a mix throws, and an empty table returns
            // false.
            if(iCount != 0 && iCount != lstAttributes.Count)
               throw(new Exception("Some attributes have initialized labels while others do not.  This is usually caused by an invalid ATT file.")) ;

            return(iCount > 0) ;
            }
         }
      //********************************************************************
      public int AttributeCount
         { get { return(lstAttributes.Count) ; } }

      //********************************************************************
      public int Count
         { get { return(AttributeCount) ; } }

      //====================================================================
      //** Attribute label functions
      //====================================================================
      public string GetAttributeLabel(int iAtt)
         {
         // Every Get/Set by attribute index below throws a bare ArgumentException for an index
         // outside 0..AttributeCount-1.
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         return(lstAttributes[iAtt].Label) ;
         }

      //********************************************************************
      public bool SetAttributeLabel(int iAtt, string strLabel)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Compares the trimmed text with the stored label, so "  Size " against a stored "Size"
         // changes nothing and raises no event. A null strLabel throws NullReferenceException.
         if(strLabel.Trim() != lstAttributes[iAtt].Label)
            {
            lstAttributes[iAtt].Label = strLabel.Trim() ;
            // SetDirty runs before the event, so label-change handlers already see IsDirty true.
            SetDirty() ;
            eventAttLabelChanged?.Invoke(iAtt);
            }
         // This is the table-wide flag, not whether this call changed the label.
         return(bIsDirty) ;
         }
      #region Attribute label changed events
      //--------------------------------------------------------------------
      private event AttributeEventHandler eventAttLabelChanged ;
      public event AttributeEventHandler AttributeLabelChanged
         {
         add
            {
            // Skips a handler that is already subscribed, since delegate equality compares target
            // and method; each add accessor below follows the same rule.
            if(eventAttLabelChanged == null || !eventAttLabelChanged.GetInvocationList().Contains(value))
               eventAttLabelChanged += value ;
            }
         remove
            {
            eventAttLabelChanged -= value ;
            }
         }
      #endregion

      //====================================================================
      //** Variable Type Related Functions
      //--------------------------------------------------------------------
      public VariableDataType GetAttributeVariableType(int iAtt)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         return(lstAttributes[iAtt].VariableType) ;
         }

      //********************************************************************
      public bool SetAttributeVariableType(int iAtt, VariableDataType vartype)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Setting the same type again does nothing and raises no event.
         if(vartype != lstAttributes[iAtt].VariableType)
            {
            lstAttributes[iAtt].VariableType = vartype ;
            SetDirty() ;
            eventAttVarTypeChanged?.Invoke(iAtt);
            }
         return(bIsDirty) ;
         }
      #region Attribute variable type changed events
      //--------------------------------------------------------------------
      private event AttributeEventHandler eventAttVarTypeChanged ;
      public event AttributeEventHandler AttributeVariableTypeChanged
         {
         add
            {
            if(eventAttVarTypeChanged == null || !eventAttVarTypeChanged.GetInvocationList().Contains(value))
               eventAttVarTypeChanged += value ;
            }
         remove
            {
            eventAttVarTypeChanged -= value ;
            }
         }
      #endregion

      //====================================================================
      //** Rank Order Related Functions
      //--------------------------------------------------------------------
      public AttributeRankOrder GetAttributeRankOrder(int iAtt)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         return(lstAttributes[iAtt].RankOrder) ;
         }

      //********************************************************************
      public bool SetAttributeRankOrder(int iAtt, AttributeRankOrder order)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Only a different rank order marks the table dirty and raises AttributeRankOrderChanged.
         if(order != lstAttributes[iAtt].RankOrder)
            {
            lstAttributes[iAtt].RankOrder = order ;
            SetDirty() ;
            eventAttRankChanged?.Invoke(iAtt);
            }
         return(bIsDirty) ;
         }
      #region Attribute rank order changed events
      //--------------------------------------------------------------------
      private event AttributeEventHandler eventAttRankChanged ;
      public event AttributeEventHandler AttributeRankOrderChanged
         {
         add
            {
            if(eventAttRankChanged == null || !eventAttRankChanged.GetInvocationList().Contains(value))
               eventAttRankChanged += value ;
            }
         remove
            {
            eventAttRankChanged -= value ;
            }
         }
      #endregion

      //====================================================================
      //** Price Related Functions
      //--------------------------------------------------------------------
      public bool GetAttributeIsPrice(int iAtt)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         return(lstAttributes[iAtt].IsPrice) ;
         }

      //********************************************************************
      public bool SetAttributeIsPrice(int iAtt, bool isprice)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Only a change in the flag marks the table dirty and raises AttributeIsPriceChanged.
         if(isprice != lstAttributes[iAtt].IsPrice)
            {
            lstAttributes[iAtt].IsPrice = isprice ;
            SetDirty() ;
            eventAttIsPriceChanged?.Invoke(iAtt);
            }
         return(bIsDirty) ;
         }
      #region Attribute is-price changed events
      //--------------------------------------------------------------------
      private event AttributeEventHandler eventAttIsPriceChanged ;
      public event AttributeEventHandler AttributeIsPriceChanged
         {
         add
            {
            if(eventAttIsPriceChanged == null || !eventAttIsPriceChanged.GetInvocationList().Contains(value))
               eventAttIsPriceChanged += value ;
            }
         remove
            {
            eventAttIsPriceChanged -= value ;
            }
         }
      #endregion

      //====================================================================
      //** Adding and Removing Attribute Functions
      //--------------------------------------------------------------------
      public bool AddAttribute(Attribute att)
         {
         // No null check and no attribute-added event; only DirtyChanged is raised.
         lstAttributes.Add(att) ;
         SetDirty() ;
         return(bIsDirty) ;
         }

      //********************************************************************
      public bool AddAttribute(string label, VariableDataType vartype, AttributeRankOrder order, bool isprice)
         {
         return(AddAttribute(new Attribute(label, vartype, order, isprice, null))) ;
         }

      //********************************************************************
      public bool RemoveAttribute(int iAtt)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Later attributes shift down by one, so any index a caller kept for them now points one
         // place further on.
         lstAttributes.RemoveAt(iAtt) ;
         SetDirty() ;
         return(bIsDirty) ;
         }

      #region Level Functions
      //====================================================================
      //** Getting Level Information and Level Values Functions
      //--------------------------------------------------------------------
      public int GetAttributeLevelCount(int iAtt)
         {
         // The level getters do no range check of their own; a bad attribute index throws
         // ArgumentOutOfRangeException from the list.
         return(lstAttributes[iAtt].LevelCount) ;
         }

      //********************************************************************
      public IEnumerable<string> GetAttributeLevelLabels(int iAtt)
         {
         // The labels are read lazily, when the caller enumerates the result.
         return(lstAttributes[iAtt].Levels.Select((l) => { return(l.Label) ; })) ;
         }

      //********************************************************************
      public IEnumerable<double> GetAttributeLevelValues(int iAtt, bool bCenter)
         {
         if(bCenter)
            {
            // The average is computed now, but the centered values are produced lazily. Values 1,
            // 2, 3 give an average of 2 and centered values -1, 0, 1. Average throws
            // InvalidOperationException for an attribute with no levels.
            double dAvg = lstAttributes[iAtt].Levels.Select(l => { return(l.Value) ; }).Average() ;

            // Each value is read when enumerated, so a change made before enumeration shows up,
            // but against the average taken earlier.
            return(lstAttributes[iAtt].Levels.Select((l) => { return(l.Value - dAvg) ; })) ;
            }
         else
            return(lstAttributes[iAtt].Levels.Select((l) => { return(l.Value) ; })) ;
         }
      
      //********************************************************************
      public string GetAttributeLevelLabel(int iAtt, int iLev)
         {
         return(lstAttributes[iAtt][iLev].Label) ;
         }

      //********************************************************************
      public bool SetAttributeLevelLabel(int iAtt, int iLev, string strLabel)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // Checked after the attribute index, because LevelCount needs a valid attribute.
         if(iLev < 0 || iLev >= lstAttributes[iAtt].LevelCount)
            throw(new ArgumentException()) ;

         // The trimmed text is compared with the stored label, so text that differs only by outer
         // whitespace is no change.
         if(strLabel.Trim() != lstAttributes[iAtt][iLev].Label)
            {
            lstAttributes[iAtt][iLev].Label = strLabel.Trim() ;
            SetDirty() ;
            // Handlers get both the attribute and the level index.
            eventLevLabelChanged?.Invoke(iAtt, iLev);
            }
         return(bIsDirty) ;
         }
      #region Attribute level label changed events
      //--------------------------------------------------------------------
      private event AttributeLevelEventHandler eventLevLabelChanged ;
      public event AttributeLevelEventHandler AttributeLevelLabelChanged
         {
         add
            {
            if(eventLevLabelChanged == null || !eventLevLabelChanged.GetInvocationList().Contains(value))
               eventLevLabelChanged += value ;
            }
         remove
            {
            eventLevLabelChanged -= value ;
            }
         }
      #endregion

      //********************************************************************
      public double GetAttributeLevelValue(int iAtt, int iLev, bool bCenter)
         {
         // Recomputes the attribute's average on every call. Level values 2, 4, 9 give an average
         // of 5, so level 2 returns 4. No levels makes Average throw.
         if(bCenter)
            return(lstAttributes[iAtt][iLev].Value -
               lstAttributes[iAtt].Levels.Select((l) => { return(l.Value) ; }).Average()) ;
         else
            return(lstAttributes[iAtt][iLev].Value) ;
         }

      //********************************************************************
      public bool SetAttributeLevelValue(int iAtt, int iLev, double dValue)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         if(iLev < 0 || iLev >= lstAttributes[iAtt].LevelCount)
            throw(new ArgumentException()) ;

         // Exact double comparison; NaN never equals anything, so setting NaN always counts as a
         // change and raises the event.
         if(dValue != lstAttributes[iAtt][iLev].Value)
            {
            lstAttributes[iAtt][iLev].Value = dValue ;
            SetDirty() ;
            eventLevValueChanged?.Invoke(iAtt, iLev);
            }
         return(bIsDirty) ;
         }
      #region Attribute level value changed events
      //--------------------------------------------------------------------
      private event AttributeLevelEventHandler eventLevValueChanged ;
      public event AttributeLevelEventHandler AttributeLevelValueChanged
         {
         add
            {
            if(eventLevValueChanged == null || !eventLevValueChanged.GetInvocationList().Contains(value))
               eventLevValueChanged += value ;
            }
         remove
            {
            eventLevValueChanged -= value ;
            }
         }
      #endregion

      //====================================================================
      //** Adding and Removing Attribute Levels
      //--------------------------------------------------------------------
      public bool AddAttributeLevel(int iAtt, string strLabel, double dValue)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         // No level-added event is raised; only DirtyChanged fires.
         lstAttributes[iAtt].AddLevel(new AttributeLevel() { Label = strLabel, Value = dValue }) ;
         SetDirty() ;
         return(bIsDirty) ;
         }
      
      //********************************************************************
      public bool RemoveAttributeLevel(int iAtt, int iLev)
         {
         if(iAtt < 0 || iAtt >= lstAttributes.Count)
            throw(new ArgumentException()) ;

         if(iLev < 0 || iLev >= lstAttributes[iAtt].LevelCount)
            throw(new ArgumentException()) ;

         // Later levels of this attribute move down one index.
         lstAttributes[iAtt].RemoveLevel(iLev) ;
         SetDirty() ;
         return(bIsDirty) ;
         }
      #endregion

      //====================================================================
      //** Coding Functions
      //--------------------------------------------------------------------
      /// <summary>
      /// A table codes an attribute by its variable type: continuous values are coded linearly,
      /// every other type categorically, one utility per level.
      /// </summary>
      public virtual AttributeCodingMethod GetAttributeCodingMethod(int iAtt)
         {
         // The index check comes from GetAttributeVariableType, so a bad index throws
         // ArgumentException here too.
         switch(GetAttributeVariableType(iAtt))
            {
            case VariableDataType.ContinuousInteger:
            case VariableDataType.ContinuousReal:
               return(AttributeCodingMethod.Linear) ;
            default:
               return(AttributeCodingMethod.Categorical) ;
            }
         }

      //********************************************************************
      /// <summary>
      /// A table holds no interactions.
      /// </summary>
      public virtual int InteractionCount
         { get { return(0) ; } }

      //********************************************************************
      public virtual void GetInteraction(int iInteraction, ref int iAtt1, ref int iAtt2)
         {
         // InteractionCount is 0 here, so the base loop in GetCodedParameterCount never reaches
         // this; an override that reports interactions must override this too.
         throw(new ArgumentOutOfRangeException(nameof(iInteraction))) ;
         }

      //********************************************************************
      public int GetCodedParameterCount(VariableCodingMethod codingmethod, bool sharedutilbasetocase, bool nonelevelid)
         {
         // Levels are counted in full for part-worth coding or when sharedutilbasetocase is set.
         // In every other case bFullLevels is false, and GetParameterCount decides the count from
         // that.
         bool bFullLevels = (codingmethod == VariableCodingMethod.PartWorth) || sharedutilbasetocase ;

         // Main effects: each attribute adds what its coding method gives for its level count.
         int iCount = 0 ;
         for(int iAtt=0 ; iAtt < AttributeCount ; iAtt++)
            iCount += GetAttributeCodingMethod(iAtt).GetParameterCount(GetAttributeLevelCount(iAtt), bFullLevels) ;

         // Each interaction adds the product of both sides' counts, so an interaction with an
         // excluded attribute adds nothing.
         for(int i=0 ; i < InteractionCount ; i++)
            {
            // -1 marks "not filled in" until GetInteraction sets both indices.
            int iAtt1 = -1, iAtt2 = -1 ;
            GetInteraction(i, ref iAtt1, ref iAtt2) ;
            iCount += GetAttributeCodingMethod(iAtt1).GetParameterCount(GetAttributeLevelCount(iAtt1), bFullLevels) *
               GetAttributeCodingMethod(iAtt2).GetParameterCount(GetAttributeLevelCount(iAtt2), bFullLevels) ;
            }

         // nonelevelid adds exactly one parameter on top of the attribute and interaction counts.
         if(nonelevelid)
            iCount++ ;

         return(iCount) ;
         }

      //********************************************************************
      #region ISupportDirtyEvents Members
      //--------------------------------------------------------------------
      protected event DirtyEventHandler eventDirtyChanged ;
      public event DirtyEventHandler DirtyChanged
         {
         add
            {
            // Duplicate subscriptions are skipped, so each handler gets one notification per
            // SetDirty or ClearDirty.
            if(eventDirtyChanged == null || !eventDirtyChanged.GetInvocationList().Contains(value))
               eventDirtyChanged += value ;
            }
         remove
            {
            eventDirtyChanged -= value;
            }
         }
      public bool IsDirty
         {
         get { return bIsDirty; }
         }
      public void SetDirty()
         {
         // The flag can only turn true here; only ClearDirty resets it.
         bool bIsNowDirty = true ;
         bIsDirty |= bIsNowDirty ;
         // Raised on every call, even when the table was already dirty, so handlers can get
         // repeated Dirty notices.
         eventDirtyChanged?.Invoke(this, bIsDirty ? (DirtyEventArgs.Dirty) : (DirtyEventArgs.NotDirty)) ;
         }
      public void ClearDirty()
         {
         // Always raises NotDirty, even if the table was clean already.
         bIsDirty = false ;
         eventDirtyChanged?.Invoke(this, bIsDirty ? (DirtyEventArgs.Dirty) : (DirtyEventArgs.NotDirty)) ;
         }
      #endregion

      //********************************************************************
      #region ISupportErrorQueries Members
      //--------------------------------------------------------------------
      public IEnumerable<ErrorQueryInfo> QueryErrors(object obj = null)
         {
         ErrorQueryList errorQueryList = new ErrorQueryList() ;

         // The only check made: an empty table reports one error, and any other table reports an
         // empty list.
         if(lstAttributes.Count == 0)
            {
            errorQueryList.Add("Error: There are no defined attributes.") ;
            }

         return(errorQueryList) ;
         }
      #endregion
      }
   //**********************************************************************
   }
