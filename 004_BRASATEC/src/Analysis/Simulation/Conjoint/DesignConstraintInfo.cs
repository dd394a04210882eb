/*
 * Holds the three kinds of design constraint: alternative-specific rules, prohibited combinations
 * and null-level prohibitions. The constructor is private, so Create is the way to build an
 * instance. Create gives each set either a copy made through that type's own Create or a new empty
 * instance, so none is null right after Create, although the public setters can replace them
 * later.
 */
using BRASATEC.Data.Conjoint;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class DesignConstraintInfo: IDesignConstraintInfo
    {
        DesignConstraintInfo() { }

        public static DesignConstraintInfo Create(IAlternativeSpecificRuleInfo altspecinfo = null, IProhibitedCombinationInfo prohibinfo = null, INullLevelProhibitionInfo nullprohibinfo = null)
        {
            var desconstrinfo = new DesignConstraintInfo();

            // Each passed-in set is copied rather than stored, so later changes to the argument do
            // not reach this object.
            desconstrinfo.AlternativeSpecificRuleInfo = altspecinfo != null ? Conjoint.AlternativeSpecificRuleInfo.Create(altspecinfo) : new AlternativeSpecificRuleInfo();
            desconstrinfo.ProhibitionInfo = prohibinfo != null ? Conjoint.ProhibitedCombinationInfo.Create(prohibinfo) : new ProhibitedCombinationInfo();
            desconstrinfo.NullLevelProhibitionInfo = nullprohibinfo != null ? Conjoint.NullLevelProhibitionInfo.Create(nullprohibinfo) : new NullLevelProhibitionInfo();

            return desconstrinfo;
        }

        public AlternativeSpecificRuleInfo AlternativeSpecificRuleInfo { get; set; }

        /// <summary>
        /// The explicit interface members expose the concrete properties as read-only interface
        /// types.
        /// </summary>
        IAlternativeSpecificRuleInfo IDesignConstraintInfo.AlternativeSpecificRuleInfo { get { return this.AlternativeSpecificRuleInfo; } }

        public ProhibitedCombinationInfo ProhibitionInfo { get; set; }

        IProhibitedCombinationInfo IDesignConstraintInfo.ProhibitionInfo { get { return this.ProhibitionInfo; } } 

        public NullLevelProhibitionInfo NullLevelProhibitionInfo  { get; set; }

        INullLevelProhibitionInfo IDesignConstraintInfo.NullLevelProhibitionInfo { get { return this.NullLevelProhibitionInfo; } }
    }
}
