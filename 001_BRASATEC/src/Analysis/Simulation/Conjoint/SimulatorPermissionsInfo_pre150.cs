/*
 * Reads a stored set of simulator permissions in an older XML layout and turns it into a
 * SimulatorPermissionsManager. The constructor first fills a map with a level for every
 * SimulatorPermission member. ReadXml then overwrites whichever entries the XML lists. The
 * explicit conversion finally reduces each level to a pair of flags keyed by the manager's own
 * permission enum, looking up members in that map as it goes. Only reading is supported: WriteXml
 * throws.
 */
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using ManagerPermission = BRASATEC.Analysis.Simulation.Conjoint.SimulatorPermission;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Implements IXmlSerializable so that XmlSerializer calls ReadXml to fill the private map,
    /// since the class exposes no public members it could read instead.
    /// </summary>
    public class SimulatorPermissionsInfo_pre150 : IXmlSerializable
    {
        /// <summary>
        /// XmlSerializer reads enum members by name, so renaming a member stops stored XML that
        /// uses the old name from loading, while reordering members does not affect it.
        /// </summary>
        public enum SimulatorPermission
        {
            #region To Be Deprecated

            [Description("Show/hide the Project Data tab on the File menu")]
            ProjectDataMenuItem,

            [Description("View/edit the Project Data tab on the File menu")]
            ProjectData,

            [Description("Ability to create new projects")]
            NewProject,

            [Description("Ability to add or duplicate scenarios")]
            AddDuplicateScenario,

            /// <summary>
            /// The conversion drops this level, but the member still has to exist because
            /// XmlSerializer fails on a stored name that has no matching member.
            /// </summary>
            [Description("Ability to rename scenarios")]
            RenameScenario,

            /// <summary>
            /// This member is never overridden in the constructor, so it stays Full unless the XML
            /// says otherwise, and it converts one-to-one to the manager's UtilityRun.
            /// </summary>
            [Description("Ability to select utility run")]
            UtilityRun,

            [Description("Show/hide attribute information button")]
            AttributeInfoButton,

            [Description("View/edit attribute information")]
            AttributeInfo,

            /// <summary>
            /// Button and view/edit pairs like this one have no case in the conversion loop; after
            /// the loop they are merged into a single manager entry, with the button's level giving
            /// the first flag.
            /// </summary>
            [Description("Show/hide conditional price information button")]
            ConditionalPriceButton,

            [Description("View/edit conditional price information")]
            ConditionalPrice,

            [Description("Show/hide revenues & costs information button")]
            PricingInfoButton,

            [Description("View/edit revenues & costs information")]
            PricingInfo,

            [Description("Show/hide design constraints")]
            ProhibitionsButton,

            [Description("View/edit design constraints")]
            Prohibitions,

            [Description("View utility report")]
            UtilityReport,

            [Description("Create Excel report")]
            ExcelReport,

            [Description("Create PowerPoint report")]
            PowerPointReport,

            /// <summary>
            /// Whatever level is stored here, the conversion sets the manager's ClientSimulations
            /// to (false, false).
            /// </summary>
            [Description("Create client simulators")]
            ClientSimulations,

            [Description("View/edit the simulation method")]
            SimulationMethod,

            [Description("Show/hide the simulation method settings button")]
            SimulationMethodSettings,

            [Description("View/edit the range behavior")]
            RangeBehavior,

            [Description("Show/hide the range behavior settings button")]
            RangeBehaviorSettings,

            [Description("View/edit whether to include the none option")]
            NoneOption,

            [Description("Show/hide the metrics to be reported in results")]
            Metrics,

            [Description("View/edit segments")]
            Segments,

            [Description("View/edit respondent weighting")]
            Weighting,

            /// <summary>
            /// ProductAvailability, ProductAwareness and ShareAdjustment each convert directly to
            /// the manager member of the same name.
            /// </summary>
            [Description("View/edit product availability and its settings")]
            ProductAvailability,  // was "Product Information"

            [Description("View/edit product awareness and its settings")]
            ProductAwareness,  // was "Product Information"

            [Description("View/edit share adjustment and its settings")]
            ShareAdjustment,  // was "Product Information"

            [Description("Show/hide exponent button")]
            ExponentButton,

            [Description("View/edit exponent settings")]
            Exponent,

            [Description("View/edit including individual results")]
            IndividualResults,

            #endregion 

            // Added for First Choice Constant Sum

            [Description("Show/hide netted shares button")]
            NettedSharesButton,

            /// <summary>
            /// NettedSharesButton and NettedShares fall into the skipped cases of the conversion
            /// loop, yet both feed the manager's NettedShares entry after the loop; Precision is
            /// only skipped.
            /// </summary>
            [Description("View/edit netted shares")]
            NettedShares,

            // Added for user defined precision

            [Description("View/edit precision")]
            Precision,
        }

        /// <summary>
        /// In the conversion, Full, Show and Yes act alike. ReadOnly sets only the first flag in
        /// the loop and neither flag in the paired entries. Hide and No leave both flags false.
        /// </summary>
        public enum PermissionLevel
        {
            [Description("Full")]
            Full,
            [Description("Read-only")]
            ReadOnly,
            [Description("Hide")]
            Hide,
            [Description("Show")]
            Show,
            [Description("Yes")]
            Yes,
            [Description("No")]
            No
        }

        /// <summary>
        /// After construction this map holds an entry for every SimulatorPermission member, and the
        /// conversion relies on that for its direct indexer lookups.
        /// </summary>
        private readonly Dictionary<SimulatorPermission, PermissionLevel> _permissions =
            new Dictionary<SimulatorPermission, PermissionLevel>();

        /// <summary>
        /// Sets every member to Full and then applies the overrides below; XML read later replaces
        /// only the entries it names.
        /// </summary>
        public SimulatorPermissionsInfo_pre150()
        {
            // initialize all permissions to "Full"
            foreach (SimulatorPermission value in Enum.GetValues(typeof (SimulatorPermission)).Cast<SimulatorPermission>())
                _permissions[value] = PermissionLevel.Full;

            #region To Be Deprecated

            // These overrides replace the Full default; members not named here, such as
            // UtilityRun, Metrics, Segments or Precision, stay Full.
            _permissions[SimulatorPermission.ProjectDataMenuItem] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.ProjectData] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.NewProject] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.AddDuplicateScenario] = PermissionLevel.Show;
            _permissions[SimulatorPermission.AttributeInfoButton] = PermissionLevel.Show;
            _permissions[SimulatorPermission.AttributeInfo] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.ConditionalPriceButton] = PermissionLevel.Show;
            _permissions[SimulatorPermission.ConditionalPrice] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.PricingInfoButton] = PermissionLevel.Show;
            _permissions[SimulatorPermission.PricingInfo] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.ProhibitionsButton] = PermissionLevel.Show;
            _permissions[SimulatorPermission.Prohibitions] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.ClientSimulations] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.SimulationMethod] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.SimulationMethodSettings] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.RangeBehavior] = PermissionLevel.ReadOnly;
            _permissions[SimulatorPermission.RangeBehaviorSettings] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.ProductAvailability] = PermissionLevel.Show;
            _permissions[SimulatorPermission.ProductAwareness] = PermissionLevel.Show;
            _permissions[SimulatorPermission.ShareAdjustment] = PermissionLevel.Show;
            _permissions[SimulatorPermission.ExponentButton] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.Exponent] = PermissionLevel.ReadOnly;

            #endregion

            // Added for First Choice Constant Sum
            _permissions[SimulatorPermission.NettedSharesButton] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.NettedShares] = PermissionLevel.ReadOnly;
        }

        /// <summary>
        /// NOTE: This converter routine defaults everything to false, "to be deprecated" items to false,
        /// and then converts specified items appropriately.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static explicit operator SimulatorPermissionsManager(SimulatorPermissionsInfo_pre150 source)
        {
            // Starts from a new manager; manager entries that the code below never assigns keep
            // whatever value the manager starts with.
            var permissionsList = new SimulatorPermissionsManager();

            // The foreach casts each boxed value from Enum.GetValues, so every member, including
            // the ones that are later skipped, passes through the lookup below.
            foreach(SimulatorPermission permission in Enum.GetValues(typeof(SimulatorPermission)))
            {
                // Hide and No have no case in the switch that follows, so for them both flags stay
                // false.
                bool hidden = false, readonlyAccess = false;
                switch (source._permissions[permission])
                {
                    // For example, with the constructor defaults UtilityRun (Full) gives (true,
                    // true), SimulationMethod (ReadOnly) gives (true, false) and
                    // SimulationMethodSettings (Hide) gives (false, false).
                    case PermissionLevel.Full:
                    case PermissionLevel.Show:
                    case PermissionLevel.Yes:
                        hidden = true;
                        readonlyAccess = true;
                        break;
                    case PermissionLevel.ReadOnly:
                        hidden = true;
                        break;
                }

                // Only members with a one-to-one manager counterpart are stored here. Members that
                // have no case at all, such as the button/view pairs and ClientSimulations, are
                // handled after the loop.
                switch (permission)
                {
                    case SimulatorPermission.UtilityRun:
                        permissionsList[ManagerPermission.UtilityRun] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.UtilityReport:
                        permissionsList[ManagerPermission.UtilityReport] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.ExcelReport:
                        permissionsList[ManagerPermission.ExcelReport] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.PowerPointReport:
                        permissionsList[ManagerPermission.PowerPointReport] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.SimulationMethod:
                        permissionsList[ManagerPermission.SimulationMethod] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.SimulationMethodSettings:
                        permissionsList[ManagerPermission.SimulationMethodSettings] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.RangeBehavior:
                        permissionsList[ManagerPermission.RangeBehavior] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.RangeBehaviorSettings:
                        permissionsList[ManagerPermission.RangeBehaviorSettings] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.NoneOption:
                        permissionsList[ManagerPermission.NoneOption] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.Metrics:
                        permissionsList[ManagerPermission.Metrics] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.Segments:
                        permissionsList[ManagerPermission.Segments] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.Weighting:
                        permissionsList[ManagerPermission.Weighting] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.ProductAvailability:
                        permissionsList[ManagerPermission.ProductAvailability] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.ProductAwareness:
                        permissionsList[ManagerPermission.ProductAwareness] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.ShareAdjustment:
                        permissionsList[ManagerPermission.ShareAdjustment] = (hidden, readonlyAccess);
                        break;
                    case SimulatorPermission.IndividualResults:
                        permissionsList[ManagerPermission.IndividualResults] = (hidden, readonlyAccess);
                        break;

                        // These previously-supported ones are not carried over
                    case SimulatorPermission.ProjectDataMenuItem:
                    // ProjectData, NewProject and NettedShares still reach the manager through the
                    // fixed or paired assignments after the loop, even though they land in this
                    // case.
                    case SimulatorPermission.ProjectData:
                    case SimulatorPermission.NewProject:
                    case SimulatorPermission.AddDuplicateScenario:
                    case SimulatorPermission.RenameScenario:
                    case SimulatorPermission.NettedSharesButton:
                    case SimulatorPermission.NettedShares:
                    case SimulatorPermission.Precision:
                        break;
                }
            }

            // These three manager entries are fixed at (false, false), whatever levels the source
            // holds.
            permissionsList[ManagerPermission.ProjectDataUtilityRuns] = (false, false);

            permissionsList[ManagerPermission.NewProject] = (false, false);

            permissionsList[ManagerPermission.ClientSimulations] = (false, false);

            // For each pair, the first flag comes from the menu-item or button level and the
            // second from the view/edit level, and both are tested against Full, Show and Yes
            // only. A ReadOnly level therefore does not set the first flag here, unlike in the
            // loop above.
            permissionsList[ManagerPermission.ProjectData] = (
                source._permissions[SimulatorPermission.ProjectDataMenuItem].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.ProjectData].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.AttributeInfo] = (
                source._permissions[SimulatorPermission.AttributeInfoButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.AttributeInfo].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.ConditionalPrice] = (    // There is no ConditionalPriceButton now
                source._permissions[SimulatorPermission.ConditionalPriceButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.ConditionalPrice].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.Prohibitions] = (
                source._permissions[SimulatorPermission.ProhibitionsButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.Prohibitions].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.PricingInfo] = (
                source._permissions[SimulatorPermission.PricingInfoButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.PricingInfo].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.Exponent] = (
                source._permissions[SimulatorPermission.ExponentButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.Exponent].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            permissionsList[ManagerPermission.NettedShares] = (
                source._permissions[SimulatorPermission.NettedSharesButton].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes),
                source._permissions[SimulatorPermission.NettedShares].IsOneOf(
                    PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));

            // The manager is returned without keeping any reference to the source map.
            return permissionsList;
        }

        /// <summary>
        /// No schema is supplied; the XML layout is defined only by what ReadXml consumes.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Expects a wrapper element whose children are Permission elements, each holding a Key
        /// element and then a Value element that wrap a serialized SimulatorPermission and
        /// PermissionLevel in that order.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(SimulatorPermission));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(PermissionLevel));

            // An empty wrapper has no end tag, so after Read moves past it the method must return
            // at once rather than treat the following sibling as a Permission or consume someone
            // else's end element.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            // The loop stops at the wrapper's end tag. MoveToContent at the bottom of each pass
            // skips whitespace so that this check sees either the next Permission or that end tag.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
            {
                // ReadStartElement throws if the next element has a different name, so any child
                // other than Permission, Key or Value aborts the read.
                reader.ReadStartElement("Permission");

                reader.ReadStartElement("Key");
                var key = (SimulatorPermission)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                var value = (PermissionLevel)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // Overwrites the constructor default for this key; members missing from the XML
                // keep their defaults, and if a key appears twice the later value wins.
                _permissions[key] = value;

                reader.ReadEndElement();
                reader.MoveToContent();
            }

            // Consumes the wrapper's end tag so the reader is left after this element for whatever
            // reads next.
            reader.ReadEndElement();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // Always throws, so serializing an instance with XmlSerializer fails; instances are
            // only meant to be read and then converted.
            throw new NotImplementedException("This class is for updating and converting from a previous version.  It should never be writing its data.");
        }
    }
}
