using System;

namespace BRASATEC.Application
{
    /// <summary>
    /// Marks an integer setting with its default value and its allowed range.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class IntegerSettingAttribute : Attribute
    {
        public IntegerSettingAttribute(int defaultvalue, int minimum, int maximum)
        {
            DefaultValue = defaultvalue;
            Minimum = minimum;
            Maximum = maximum;
        }

        public int DefaultValue { get; }
        public int Minimum { get; }
        public int Maximum { get; }
    }

    /// <summary>
    /// Marks a real-valued setting with its default value and its allowed range.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DoubleSettingAttribute : Attribute
    {
        public DoubleSettingAttribute(double defaultvalue, double minimum, double maximum)
        {
            DefaultValue = defaultvalue;
            Minimum = minimum;
            Maximum = maximum;
        }

        public double DefaultValue { get; }
        public double Minimum { get; }
        public double Maximum { get; }
    }

    /// <summary>
    /// Marks a yes/no setting with its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class BooleanSettingAttribute : Attribute
    {
        public BooleanSettingAttribute(bool defaultvalue)
        {
            DefaultValue = defaultvalue;
        }

        public bool DefaultValue { get; }
    }
}
