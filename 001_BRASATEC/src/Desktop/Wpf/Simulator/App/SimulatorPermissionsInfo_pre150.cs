using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BRASATEC.Extensions.Core;
using ManagerPermission = BRASATEC.Desktop.Wpf.Simulator.App.SimulatorPermission;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    ///   A class that contains information about the permissions that a user has with Simulator.
    /// </summary>
    public class SimulatorPermissionsInfo_pre150 : IXmlSerializable
    {
        #region Private Fields

        /// <summary>
        ///   Gets the several pieces of permissions information about the Simulator.
        /// </summary>
        private readonly Dictionary<SimulatorPermission, PermissionLevel> _permissions;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="SimulatorPermissionsInfo_pre150" /> class.
        /// </summary>
        public SimulatorPermissionsInfo_pre150()
        {
            // The dictionary holds an entry for every enum value before any XML is read, so the
            // lookups in the conversion operator never miss a key. ReadXml only overwrites
            // entries, so any permission absent from the file keeps the default set here.
            _permissions = new Dictionary<SimulatorPermission, PermissionLevel>();
            foreach (SimulatorPermission permission in Enum.GetValues(typeof(SimulatorPermission)).Cast<SimulatorPermission>())
            {
                // Default everything to full permissions so that users who didn't have permissions files before get full permissions
                _permissions[permission] = PermissionLevel.Full;
            }

            // Defaults to maintain old behavior
            _permissions[SimulatorPermission.ProjectDataMenuItem] = PermissionLevel.Hide;
            // These entries override the blanket Full default for files that do not mention them.
            // For example, a file with no Exponent entries converts to Exponent = (false, false),
            // because ExponentButton is Hide and the second flag needs Full, Show or Yes.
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
            _permissions[SimulatorPermission.NettedSharesButton] = PermissionLevel.Hide;
            _permissions[SimulatorPermission.NettedShares] = PermissionLevel.ReadOnly;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        ///   Explicit conversion to <see cref="SimulatorPermissionsManager"/>
        /// </summary>
        /// <param name="source">The permissions info object being converted from.</param>
        public static explicit operator SimulatorPermissionsManager(SimulatorPermissionsInfo_pre150 source)
        {
            SimulatorPermissionsManager result = new SimulatorPermissionsManager();
            
            // Each value is looked up in the source dictionary, which the constructor filled for
            // every enum value, so this loop cannot hit a missing key.
            foreach (SimulatorPermission simulatorPermission in Enum.GetValues(typeof(SimulatorPermission)).Cast<SimulatorPermission>())
            {
                (bool read, bool write) prereqs;
                
                // Determine prerequisites based on saved level
                switch (source._permissions[simulatorPermission])
                {
                    // Show counts as full read and write here, just like Full and Yes. Only
                    // ReadOnly gives a read-only pair.
                    case PermissionLevel.Full:
                    case PermissionLevel.Show:
                    case PermissionLevel.Yes:
                        // Read = true, Write = true
                        prereqs = (true, true);
                        break;
                    case PermissionLevel.ReadOnly:
                        // Read = true, Write = false
                        prereqs = (true, false);
                        break;
                    // Hide has no case of its own and falls to default along with No, so a hidden
                    // entry converts to no read and no write. Any integer outside the named values
                    // also lands here.
                    case PermissionLevel.No:
                    default:
                        // Read = false, Write = false
                        prereqs = (false, false);
                        break;
                }
                
                // Save prereqs
                switch (simulatorPermission)
                {
                    // Only the entries listed in this switch are copied one-to-one.
                    // AddDuplicateScenario, RenameScenario and Precision are not assigned anywhere
                    // in this operator. The paired button and view/edit entries are not copied
                    // here either; they are combined after the loop.
                    case SimulatorPermission.UtilityRun:
                        result[ManagerPermission.UtilityRun] = prereqs;
                        break;
                    case SimulatorPermission.UtilityReport:
                        result[ManagerPermission.UtilityReport] = prereqs;
                        break;
                    case SimulatorPermission.ExcelReport:
                        result[ManagerPermission.ExcelReport] = prereqs;
                        break;
                    case SimulatorPermission.PowerPointReport:
                        result[ManagerPermission.PowerPointReport] = prereqs;
                        break;
                    case SimulatorPermission.SimulationMethod:
                        result[ManagerPermission.SimulationMethod] = prereqs;
                        break;
                    case SimulatorPermission.SimulationMethodSettings:
                        result[ManagerPermission.SimulationMethodSettings] = prereqs;
                        break;
                    case SimulatorPermission.RangeBehavior:
                        result[ManagerPermission.RangeBehavior] = prereqs;
                        break;
                    case SimulatorPermission.RangeBehaviorSettings:
                        result[ManagerPermission.RangeBehaviorSettings] = prereqs;
                        break;
                    case SimulatorPermission.NoneOption:
                        result[ManagerPermission.NoneOption] = prereqs;
                        break;
                    case SimulatorPermission.Metrics:
                        result[ManagerPermission.Metrics] = prereqs;
                        break;
                    case SimulatorPermission.Segments:
                        result[ManagerPermission.Segments] = prereqs;
                        break;
                    case SimulatorPermission.Weighting:
                        result[ManagerPermission.Weighting] = prereqs;
                        break;
                    case SimulatorPermission.ProductAvailability:
                        result[ManagerPermission.ProductAvailability] = prereqs;
                        break;
                    case SimulatorPermission.ProductAwareness:
                        result[ManagerPermission.ProductAwareness] = prereqs;
                        break;
                    case SimulatorPermission.ShareAdjustment:
                        result[ManagerPermission.ShareAdjustment] = prereqs;
                        break;
                    case SimulatorPermission.IndividualResults:
                        result[ManagerPermission.IndividualResults] = prereqs;
                        break;
                }     
            }
            
            // These three are set to (false, false) whatever the file says, so a saved Full for
            // NewProject or ClientSimulations does not carry over. ProjectDataUtilityRuns has no
            // counterpart in the old enum.
            result[ManagerPermission.ProjectDataUtilityRuns] = (false,false);
            result[ManagerPermission.NewProject] = (false, false);
            result[ManagerPermission.ClientSimulations] = (false, false);
            // Read access follows the show/hide setting, write access follows the view/edit setting
            result[ManagerPermission.ProjectData] = (source._permissions[SimulatorPermission.ProjectDataMenuItem].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                       source._permissions[SimulatorPermission.ProjectData].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            // Each paired permission takes its read flag from the show/hide entry and its write
            // flag from the view/edit entry. A view/edit value of ReadOnly therefore gives write =
            // false. With the defaults, AttributeInfoButton = Show and AttributeInfo = ReadOnly
            // give (true, false). A hidden button with a Full view/edit entry gives (false, true).
            result[ManagerPermission.AttributeInfo] = (source._permissions[SimulatorPermission.AttributeInfoButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                         source._permissions[SimulatorPermission.AttributeInfo].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            result[ManagerPermission.ConditionalPrice] = (source._permissions[SimulatorPermission.ConditionalPriceButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                            source._permissions[SimulatorPermission.ConditionalPrice].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            result[ManagerPermission.Prohibitions] = (source._permissions[SimulatorPermission.ProhibitionsButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                        source._permissions[SimulatorPermission.Prohibitions].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            result[ManagerPermission.PricingInfo] = (source._permissions[SimulatorPermission.PricingInfoButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                       source._permissions[SimulatorPermission.PricingInfo].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            // With the defaults, ExponentButton = Hide and Exponent = ReadOnly give (false,
            // false). NettedShares below follows the same pattern and also comes out as (false,
            // false).
            result[ManagerPermission.Exponent] = (source._permissions[SimulatorPermission.ExponentButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                    source._permissions[SimulatorPermission.Exponent].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            result[ManagerPermission.NettedShares] = (source._permissions[SimulatorPermission.NettedSharesButton].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes), 
                                                        source._permissions[SimulatorPermission.NettedShares].IsOneOf(PermissionLevel.Full, PermissionLevel.Show, PermissionLevel.Yes));
            
            // The manager comes from its own constructor, so any permission not assigned above
            // keeps whatever value that constructor gives it.
            return result;
        }

        /// <summary>
        ///   Gets the schema of the Permissions.
        /// </summary>
        /// <returns>The Schema of the Permissions.</returns>
        public XmlSchema GetSchema()
        {
            // Returning null is the usual answer for IXmlSerializable; the XML shape is defined
            // entirely by ReadXml.
            return null;
        }
        
        /// <summary>
        ///   Reads the permissions in from a file
        /// </summary>
        /// <param name="reader">The XML Reader that will read the Permissions.</param>
        public void ReadXml(XmlReader reader)
        {
            // The serializers read the enum by its member name, as in
            // <SimulatorPermission>UtilityRun</SimulatorPermission>. A name that no longer exists
            // in the enum makes Deserialize throw and aborts the whole read.
            XmlSerializer keySerializer = new XmlSerializer(typeof(SimulatorPermission));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(PermissionLevel));
            // IsEmptyElement must be captured before Read(), because Read() moves off the start
            // tag. A self-closing wrapper has no end tag, so returning early avoids the
            // ReadEndElement at the end of the method. In that case every permission keeps its
            // constructor default.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty) return;

            // Read in each key/value pair until the end of the element is reached.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // Each entry must be exactly <Permission><Key>…</Key><Value>…</Value></Permission>
                // in that order. Key must come before Value, because the reads are sequential.
                reader.ReadStartElement("Permission");
                reader.ReadStartElement("Key");
                // Deserialize consumes the inner enum element and leaves the reader on Key's end
                // tag, which the next line closes.
                SimulatorPermission key = (SimulatorPermission)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("Value");
                PermissionLevel val = (PermissionLevel)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // Indexer assignment means a key repeated in the file is not an error; the last
                // occurrence wins.
                _permissions[key] = val;
                // This closes the Permission element.
                reader.ReadEndElement();
                // MoveToContent skips whitespace between entries so the loop condition sees either
                // the next Permission start tag or the wrapper's end tag.
                reader.MoveToContent();
            }
            // This consumes the wrapper's end tag, so the caller's reader is positioned after this
            // element, as XmlSerializer expects.
            reader.ReadEndElement();
        }

        /// <summary>
        ///   Writes the Permissions info to an XML file.
        /// </summary>
        /// <param name="writer">The XML Writer that will handle the writing.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The class only reads old files for conversion, so any attempt to serialize an
            // instance always throws.
            throw new NotImplementedException("This class is for updating and converting from a previous version.  It should never be writing its data.");
        }

        #endregion Public Methods
        
        #region Public Enums

        /// <summary>
        ///   Enumerates the control permissions under fine-grain security.
        /// </summary>
        public enum SimulatorPermission
        {
            /// <summary>
            ///   The show/hide control for the project data tab on the file menu.
            /// </summary>
            [Description("Show/hide the Project Data tab on the File menu")]
            ProjectDataMenuItem,

            /// <summary>
            ///   The view/edit control for the project data tab on the file menu.
            /// </summary>
            [Description("View/edit the Project Data tab on the File menu")]
            ProjectData,

            /// <summary>
            ///   The control for the ability to create new projects.
            /// </summary>
            [Description("Ability to create new projects")]
            NewProject,

            /// <summary>
            ///   The control for the ability to add or duplicate scenarios.
            /// </summary>
            [Description("Ability to add or duplicate scenarios")]
            AddDuplicateScenario,

            /// <summary>
            ///   The control for the ability to rename scenarios
            /// </summary>
            [Description("Ability to rename scenarios")]
            RenameScenario,

            /// <summary>
            ///   The control for the ability to select utility run.
            /// </summary>
            [Description("Ability to select utility run")]
            UtilityRun,

            /// <summary>
            ///   The show/hide control for the attribute info button.
            /// </summary>
            [Description("Show/hide attribute information button")]
            AttributeInfoButton,

            /// <summary>
            ///   The view/edit control for attribute info.
            /// </summary>
            [Description("View/edit attribute information")]
            AttributeInfo,

            /// <summary>
            ///   The show/hide control for the conditional price info button.
            /// </summary>
            [Description("Show/hide conditional price information button")]
            ConditionalPriceButton,

            /// <summary>
            ///   The view/edit control for the conditional price info button.
            /// </summary>
            [Description("View/edit conditional price information")]
            ConditionalPrice,

            /// <summary>
            ///   The show/hide control for the pricing info button.
            /// </summary>
            [Description("Show/hide revenues & costs information button")]
            PricingInfoButton,

            /// <summary>
            ///   The view/edit control for the pricing info button.
            /// </summary>
            [Description("View/edit revenues & costs information")]
            PricingInfo,

            /// <summary>
            ///   The show/hide control for the prohibitions button.
            /// </summary>
            [Description("Show/hide design constraints")]
            ProhibitionsButton,

            /// <summary>
            ///  The control for prohibitions.
            /// </summary>
            [Description("View/edit design constraints")]
            Prohibitions,

            #region Output Subtabs

            /// <summary>
            ///    The view control for the Utility Report subtab of the output tab
            /// </summary>
            [Description("View utility report")]
            UtilityReport,

            /// <summary>
            ///    The view control for creating the Excel Report subtab of the Output tab
            /// </summary>
            [Description("Create Excel report")]
            ExcelReport,

            /// <summary>
            ///    The view control for creating the PowerPoint Report subtab of the output tab.
            /// </summary>
            [Description("Create PowerPoint report")]
            PowerPointReport,

            /// <summary>
            ///    The export simulator to clients.
            /// </summary>
            [Description("Create client simulators")]
            ClientSimulations,

            /// <summary>
            ///    The view/edit control for the simulation method.
            /// </summary>
            [Description("View/edit the simulation method")]
            SimulationMethod,
            
            /// <summary>
            ///    The show/hide control for the simulation method settings button.
            /// </summary>
            [Description("Show/hide the simulation method settings button")]
            SimulationMethodSettings,

            /// <summary>
            ///    The control for range behaviors.
            /// </summary>
            [Description("View/edit the range behavior")]
            RangeBehavior,
            
            /// <summary>
            ///    The show/hide control for the range behavior settings button.
            /// </summary>
            [Description("Show/hide the range behavior settings button")]
            RangeBehaviorSettings,

            /// <summary>
            ///    The control for the none option.
            /// </summary>
            [Description("View/edit whether to include the none option")]
            NoneOption,

            /// <summary>
            ///    The control for selecting the metrics to be reported in the results.
            /// </summary>
            [Description("Show/hide the metrics to be reported in results")]
            Metrics,

            /// <summary>
            ///    The control for segments.
            /// </summary>
            [Description("View/edit segments")]
            Segments,

            /// <summary>
            ///    The control for weighting.
            /// </summary>
            [Description("View/edit respondent weighting")]
            Weighting,

            /// <summary>
            ///    The control for product availability.
            /// </summary>
            [Description("View/edit product availability and its settings")]
            ProductAvailability,

            /// <summary>
            ///    The control for product awareness.
            /// </summary>
            [Description("View/edit product awareness and its settings")]
            ProductAwareness,

            /// <summary>
            ///    The control for share adjustment.
            /// </summary>
            [Description("View/edit share adjustment and its settings")]
            ShareAdjustment,

            /// <summary>
            ///    The show/hide control for the exponent button.
            /// </summary>
            [Description("Show/hide exponent button")]
            ExponentButton,

            /// <summary>
            ///    The control for the exponent.
            /// </summary>
            [Description("View/edit exponent settings")]
            Exponent,

            /// <summary>
            ///    The control for including individual results.
            /// </summary>
            [Description("View/edit including individual results")]
            IndividualResults,

            /// <summary>
            ///    The show/hide control for the netted shares button.
            /// </summary>
            [Description("Show/hide netted shares button")]
            NettedSharesButton,

            /// <summary>
            ///    The control for the netted shares.
            /// </summary>
            [Description("View/edit netted shares")]
            NettedShares,

            /// <summary>
            ///     The control for the precision.
            /// </summary>
            [Description("View/edit precision")]
            Precision,

            #endregion Output Subtabs
        }

        /// <summary>
        ///   Enumerates the levels of permission that a control can have in relation to itself and/or other controls.
        /// </summary>
        public enum PermissionLevel
        {
            /// <summary>
            ///   Full control of the permission.
            /// </summary>
            [Description("Full")]
            Full,

            /// <summary>
            ///   Read only access to the permission.
            /// </summary>
            [Description("Read-only")]
            ReadOnly,

            /// <summary>
            ///   No access to the permission, hidden completely.
            /// </summary>
            [Description("Hide")]
            Hide,

            /// <summary>
            ///   No read/update access to the permission, but still visible.
            /// </summary>
            [Description("Show")]
            Show,

            /// <summary>
            ///   Yes to the permission.
            /// </summary>
            [Description("Yes")]
            Yes,

            /// <summary>
            ///   No to the permission.
            /// </summary>
            [Description("No")]
            No
        }

        #endregion Public Enums
    }
}
