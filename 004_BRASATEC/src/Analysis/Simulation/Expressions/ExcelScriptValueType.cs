/*
 * Kinds of script values: a number or a boolean, each either single or as a list.
 */
using System;
using System.Xml.Serialization;

namespace BRASATEC.Analysis.Simulation.Expressions
{
    internal enum ExcelScriptValueType
    {
        Number,
        NumberList,
        Boolean,
        BooleanList
    }
}
