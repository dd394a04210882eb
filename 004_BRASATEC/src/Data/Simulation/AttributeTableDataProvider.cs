using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Project data taken from an attribute table: one variable per attribute, one option per
    /// level. Text attributes are chosen by their level labels; every other attribute is entered
    /// by level value, which also admits formulas such as ranges.
    /// </summary>
    public class AttributeTableDataProvider : IProjectDataProvider
    {
        private readonly IAttributeInfo attributes;

        public AttributeTableDataProvider(IAttributeInfo attributes)
        {
            this.attributes = attributes;
        }

        public IEnumerable<string> VariableLabels
        {
            get { return Enumerable.Range(0, this.attributes.AttributeCount).Select(a => this.attributes.GetAttributeLabel(a)); }
        }

        public IEnumerable<string> GetOptionLabels(int var)
        {
            return Enumerable.Range(0, this.attributes.GetAttributeLevelCount(var)).Select(l => this.attributes.GetAttributeLevelLabel(var, l));
        }

        public string GetOptionLabel(int var, int opt)
        {
            return this.attributes.GetAttributeLevelLabel(var, opt);
        }

        public IEnumerable<VariableDataType> VariableTypes
        {
            get { return Enumerable.Range(0, this.attributes.AttributeCount).Select(a => this.GetVariableType(a)); }
        }

        public VariableDataType GetVariableType(int var)
        {
            return this.attributes.GetAttributeVariableType(var) == VariableDataType.Text ? VariableDataType.Text : VariableDataType.Numeric;
        }

        public IEnumerable<double> GetOptionValues(int var)
        {
            return this.attributes.GetAttributeLevelValues(var, false);
        }

        public double GetOptionValue(int var, int opt)
        {
            return this.attributes.GetAttributeLevelValue(var, opt, false);
        }
    }
}
