/*
 * Describes a provider of individual HB utilities read from .hbu files. It reports a file-based
 * source with a fit statistic per respondent, level labels and effects, but no attribute labels or
 * level values. It holds no state and serves no data itself, and GetAttributeInfo always throws
 * NotSupportedException.
 */
using System;
using System.Linq;
using System.IO;

namespace BRASATEC.Data.Simulation
{
	public class HbuDataProvider : IUtilityFileDataProvider, IAttributeInfoProvider
	{
		#region IAttributeInfoProvider Members

        public string Name
        {
            get { return "Fabrikam HB Utilities"; }
        }

        public UtilityProviderType ProviderType
        {
            get { return UtilityProviderType.File; }
        }

		public string FileFilter
		{
			// The string pairs a description with the *.hbu pattern, in the filter format of the
			// .NET file dialogs.
			get { return "HBU Files (*.hbu)|*.hbu|"; }
		}

		public bool SupportsAttributeLabels
		{
			get { return false; }
		}

		public bool SupportsLevelLabels
		{
			get { return true; }
		}

		public bool SupportsLevelValues
		{
			get { return false; }
		}

		public bool SupportsEffects
		{
			get { return true; }
		}

		public BRASATEC.Data.Conjoint.IAttributeInfo GetAttributeInfo()
		{
			throw new NotSupportedException("Attribute information is not available from this provider.");
		}

        #endregion

        #region IUtilityDataProvider Members

        public bool SupportsFitStatistic
        {
            get { return true; }
        }

        #endregion

        #region IUtilityDataProvider Members


        public UtilityType UtilityType
        {
            get { return UtilityType.Individual; }
        }

        #endregion
    }
}
