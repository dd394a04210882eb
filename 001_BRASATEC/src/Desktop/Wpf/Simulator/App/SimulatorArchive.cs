/*
 * Packs a conjoint project into one archive file and reopens such an archive as a project the
 * simulator can work on. CreateAsync walks the source project's exercises, applying optional label
 * filters. It writes each utility run and any demographics to temporary files that become archive
 * members, copies per-scenario result files, and then stores an XML project description as
 * "projectinfo.xml" before saving. Open reads that description back, converting older description
 * versions to the current one, and builds one ExerciseSource per exercise; each exercise's utility
 * runs are read from archive members by UtilityRunManagerSource. SaveAsync rebuilds the
 * description from memory and saves again, and Dispose releases the exercises and then the
 * archive.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Utilities.Providers.Aggregate.Binary;
using BRASATEC.Analysis.Utilities.Providers.Individual.Binary;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Data;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Extensions.File.Core;
using BRASATEC.Files.Archive;
using BRASATEC.Shared.Serialization.Binary;
using BRASATEC;
using BRASATEC.Application;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// An opened archive presented as a project. The constructor is private, so instances come only
    /// from Open; CreateAsync writes a file and returns no object. The exercises, their run
    /// managers and the results provider all work on the single archive held here, so it must stay
    /// open for as long as any of them is used.
    /// </summary>
    internal class SimulatorArchive : IConjointProject, IDisposable
    {
        /// <summary>
        /// Read from the description in Open and written back by SaveAsync. CreateAsync fills it
        /// only when permissions were passed in.
        /// </summary>
        public SimulatorPermissionsManager Permissions { get; set; }

        /// <summary>
        /// Stored in the description as bytes. Open converts it only when bytes are present,
        /// otherwise it stays null, and SaveAsync then writes null bytes.
        /// </summary>
        public BitmapImage BrandingImage { get; set; }

        /// <summary>
        /// CreateAsync writes black when no colour is given, so archives it produces always carry a
        /// colour.
        /// </summary>
        public Color BrandingColor { get; set; }

        /// <summary>
        /// Text from the licensing helper; CreateAsync stores it only when it is non-empty.
        /// </summary>
        public string ClientLicense { get; set; }

        /// <summary>
        /// Archive member that holds the demographic data; Open and SaveAsync look for this exact
        /// name.
        /// </summary>
        public const string DemographicsInternalFile = "demographics.sdf";
        /// <summary>
        /// Extension appended to every utility-run member name, and also to the per-scenario ".bin"
        /// result members.
        /// </summary>
        private const string UtilityRunFileExtension = ".bin";
        private const string DefaultUtilityRunFileName = "utilityrun";

        /// <summary>
        /// Set by Open and set to null by Dispose. The nested run manager and the results provider
        /// reach the archive through this project, so their calls need it to still be open.
        /// </summary>
        private BRASATECArchive _archive;
        /// <summary>
        /// Keyed by exercise label, so Open throws ArgumentException if the description lists the
        /// same label twice.
        /// </summary>
        private readonly Dictionary<string, ExerciseSource> _exercises = new Dictionary<string, ExerciseSource>();
        /// <summary>
        /// Open replaces this with the dictionary from the description; SaveAsync writes out a
        /// copy.
        /// </summary>
        public IDictionary<string, string> AdditionalSettings { get; private set; } = new SerializableDictionary<string, string>();

        private SimulatorArchive() { }
        /// <summary>
        /// Falls back on Dispose when the caller never disposed the object. Dispose sets _archive
        /// to null, so the archive is not disposed a second time from here.
        /// </summary>
        ~SimulatorArchive()
        {
            Dispose();
        }

        /// <summary>
        /// Turns a run label into an archive member name. The label is made file-name compatible,
        /// then trimmed of spaces and trailing dots. A label that comes out empty uses "utilityrun"
        /// instead. The bare name is made unique against the names the manager already holds, and
        /// ".bin" is added only afterwards, so the manager deals in names without extension. With
        /// nothing yet taken, an empty label gives "utilityrun.bin".
        /// </summary>
        private static string MakeUtilityRunFileName(string runLabel, UniqueLabelManager usedFileNames)
        {
            var fileName = (runLabel ?? string.Empty).MakeFileNameCompatible().Trim().TrimEnd('.');
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = DefaultUtilityRunFileName;
            }
            fileName = usedFileNames.Uniqueify(fileName) + UtilityRunFileExtension;
            return fileName;
        }

        /// <summary>
        /// Writes a new archive at strFile from any project. A null filter includes everything, and
        /// a non-null filter keeps only the labels it contains. Exercise, run and scenario filters
        /// are applied independently. The archive is saved only at the end of the using block. An
        /// exception anywhere, including an unsupported utility type, leaves the block through
        /// dispose without reaching Save.
        /// </summary>
        public static async Task CreateAsync(string strFile, IConjointProject project, IEnumerable<string> exercisefilter = null, IEnumerable<string> utilitiesfilter = null, IEnumerable<string> scenariosfilter = null, ISimulatorPermissions permissions = null, BitmapImage brandimage = null, Color? brandcolor = null, Desktop.Licensing.LicenseManager.ILicenseManager licenseManager = null)
        {
            // One manager for the whole export, because every exercise's runs go into the same
            // flat member list.
            var labelmgr = new UniqueLabelManager();

            using (var archive = BRASATECArchive.Create(strFile))
            {
                var lstExercises = new List<SimArchiveProjectInfo_v150.SimArchiveExerciseInfo>();
                foreach (var exerciselabel in project.ExerciseLabels)
                {
                    // The exercise filter matches on the exercise label alone.
                    if (exercisefilter != null && !exercisefilter.Contains(exerciselabel))
                        continue;
                    var exercise = await project.GetExercise(exerciselabel, CancellationToken.None).ConfigureAwait(false);
                    // The attribute table is rebuilt through AttributeTable.Create rather than
                    // taken by reference from the source exercise.
                    var exerciseinfo = new SimArchiveProjectInfo_v150.SimArchiveExerciseInfo()
                    {
                        Label = exerciselabel,
                        AttributeInfo = AttributeTable.Create(exercise.AttributeInfo),
                        NoneParameter = exercise.NoneParameter,
                    };
                    if (exercise.Scenarios != null)
                    {
                        // Scenarios are copied with copyId so that each keeps its ID. The result
                        // files copied further down are keyed by that ID. When the exercise has no
                        // scenarios, exerciseinfo.Scenarios is left unset.
                        if (scenariosfilter != null)
                        {
                            exerciseinfo.Scenarios = exercise.Scenarios.Where(x => scenariosfilter.Contains(x.Label)).Select(x => new ConjointScenario(x, copyId: true)).ToArray();
                        }
                        else
                        {
                            exerciseinfo.Scenarios = exercise.Scenarios.Select(x => new ConjointScenario(x, copyId: true)).ToArray();
                        }
                    }

                    var lstUtilityRuns = new List<SimArchiveUtilityRunInfo>();
                    foreach (var runlabel in exercise.UtilityManager.RunLabels)
                    {
                        if (utilitiesfilter != null && !utilitiesfilter.Contains(runlabel))
                            continue;
                        // The member name is chosen from the label before the run is fetched, so
                        // two labels that clean to the same text still get different members.
                        var runfile = MakeUtilityRunFileName(runlabel, labelmgr);
                        var utilityProvider = await exercise.UtilityManager.GetRunAsync(runlabel, CancellationToken.None).ConfigureAwait(false);
                        // Individual and aggregate runs each go through their own binary writer
                        // into a temporary file, which is then added under the chosen member name.
                        // Any other utility type throws and ends the whole export.
                        if (utilityProvider.UtilityType == UtilityType.Individual)
                        {
                            var tempfile = Path.GetTempFileName();
                            await BinaryFileIndividualUtilitiesProvider.CreateAsync(tempfile, utilityProvider).ConfigureAwait(false);
                            archive.AddFile(tempfile, runfile);
                        }
                        else if (utilityProvider.UtilityType == UtilityType.Aggregate)
                        {
                            var tempfile = Path.GetTempFileName();
                            await BinaryFileAggregateUtilitiesProvider.CreateAsync(tempfile, utilityProvider).ConfigureAwait(false);
                            archive.AddFile(tempfile, runfile);
                        }
                        else
                        {
                            throw new Exception("Unsupported utility type");
                        }
                        // The Type stored here is what GetRunAsync later uses to pick the reader
                        // for this member.
                        lstUtilityRuns.Add(new SimArchiveUtilityRunInfo() { File = runfile, Type = utilityProvider.UtilityType, Label = runlabel });
                        // The provider is released once its data has been written to the temporary
                        // file.
                        if (utilityProvider is IDisposable d)
                        {
                            d.Dispose();
                        }
                    }
                    exerciseinfo.UtilityRuns = lstUtilityRuns.ToArray();
                    exerciseinfo.SelectedUtilityRun = exercise.UtilityManager.SelectedUtilityRun;

                    // Read-only entries go in first and editable ones are appended into one
                    // collection. On reopening, ExerciseSource reports no read-only part, so
                    // everything stored here comes back as editable.
                    exerciseinfo.ConditionalPriceInfo = new ConditionalPriceInfo();
                    if (exercise.ReadOnlyConditionalPriceInfo != null)
                        exerciseinfo.ConditionalPriceInfo.AddRange(exercise.ReadOnlyConditionalPriceInfo);
                    if (exercise.ConditionalPriceInfo != null)
                        exerciseinfo.ConditionalPriceInfo.AddRange(exercise.ConditionalPriceInfo);

                    exerciseinfo.PricingInfo = BRASATEC.Analysis.Simulation.PricingInfo.CreateFromInterface(exercise.PricingInfo);

                    // Holdout tasks are merged the same way: read-only first, then editable.
                    exerciseinfo.HoldoutTasks = new BRASATEC.Analysis.Simulation.Conjoint.Core.HoldoutTaskInfo();
                    if (exercise.ReadOnlyHoldoutTaskInfo != null)
                        exerciseinfo.HoldoutTasks.AddRange(exercise.ReadOnlyHoldoutTaskInfo);
                    if (exercise.HoldoutTaskInfo != null)
                        exerciseinfo.HoldoutTasks.AddRange(exercise.HoldoutTaskInfo);

                    // Rule and prohibition lists are appended, read-only first. Enforce, Minimum
                    // and Maximum are scalars, so when both parts exist the editable values
                    // overwrite the read-only ones. The per-attribute null-level map is merged by
                    // key, with editable entries winning: read-only {2:0} and editable {2:3, 5:1}
                    // give {2:3, 5:1}.
                    exerciseinfo.DesignConstraints = BRASATEC.Analysis.Simulation.Conjoint.DesignConstraintInfo.Create();
                    if (exercise.ReadOnlyDesignConstraintInfo != null)
                    {
                        exerciseinfo.DesignConstraints.AlternativeSpecificRuleInfo.AddRange(exercise.ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo);
                        exerciseinfo.DesignConstraints.ProhibitionInfo.AddRange(exercise.ReadOnlyDesignConstraintInfo.ProhibitionInfo);
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Enforce = exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Enforce;
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Minimum = exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Minimum;
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Maximum = exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Maximum;
                        // The map is created when missing so that the key-by-key copy below can
                        // index into it.
                        if (exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute == null)
                            exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute = new SortedDictionary<int, int>();
                        if (exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute != null)
                        {
                            foreach (int attribindex in exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute.Keys)
                            {
                                exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex] = exercise.ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex];
                            }
                        }
                    }
                    if (exercise.DesignConstraintInfo != null)
                    {
                        exerciseinfo.DesignConstraints.AlternativeSpecificRuleInfo.AddRange(exercise.DesignConstraintInfo.AlternativeSpecificRuleInfo);
                        exerciseinfo.DesignConstraints.ProhibitionInfo.AddRange(exercise.DesignConstraintInfo.ProhibitionInfo);
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Enforce = exercise.DesignConstraintInfo.NullLevelProhibitionInfo.Enforce;
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Minimum = exercise.DesignConstraintInfo.NullLevelProhibitionInfo.Minimum;
                        exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.Maximum = exercise.DesignConstraintInfo.NullLevelProhibitionInfo.Maximum;
                        if (exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute == null)
                            exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute = new SortedDictionary<int, int>();
                        if (exercise.DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute != null)
                        {
                            foreach (int attribindex in exercise.DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute.Keys)
                            {
                                exerciseinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex] = exercise.DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex];
                            }
                        }
                    }

                    // The settings are copied into a serializable dictionary so that the XML
                    // description can hold them.
                    exerciseinfo.AdditionalSettings = new SerializableDictionary<string, string>(exercise.AdditionalSettings);

                    // Result files from an earlier calculation are carried over only when the
                    // source project exposes a results provider.
                    if (project.ResultsProvider != null)
                    {
                        if (exercise.Scenarios != null)
                        {
                            // Save any previously calculated results files to the resulting project
                            foreach (ConjointScenario scenario in exercise.Scenarios)
                            {
                                // The provider is asked with the pair (scenario ID, "<ID>.xlsx").
                                // ArchiveResultsProvider uses only the second key as the member
                                // name, so after Open the same pair finds this copy again.
                                if (project.ResultsProvider.ContainsData(scenario.ID, $"{scenario.ID}.xlsx"))
                                {
                                    // Extract custom file data in chunks
                                    const int bufferSize = 1048576; //1MB
                                    // The bytes are already in memory; they are streamed into a
                                    // temporary file because AddFile takes a file path.
                                    var buffer = new byte[bufferSize];

                                    var target_file = Path.GetTempFileName();

                                    using (MemoryStream ms = new MemoryStream(project.ResultsProvider.GetData(scenario.ID, $"{scenario.ID}.xlsx")))
                                    using (FileStream fs = File.Create(target_file))
                                    {
                                        // Copies in 1 MB chunks until a read returns 0. For 2.5 MB
                                        // that is reads of 1 MB, 1 MB and 0.5 MB, then a read of 0
                                        // ends the loop.
                                        int bytesRead = ms.Read(buffer, 0, bufferSize);
                                        while (bytesRead > 0)
                                        {
                                            fs.Write(buffer, 0, bytesRead);
                                            bytesRead = ms.Read(buffer, 0, bufferSize);
                                        }
                                    }

                                    // The callback returns true for any message it is given.
                                    archive.AddFile(target_file, $"{scenario.ID}.xlsx", msg =>
                                    {
                                        return true;
                                    });
                                }

                                // Same copy for a "<ID>.bin" result member, using the same pair of
                                // keys.
                                if (project.ResultsProvider.ContainsData(scenario.ID, $"{scenario.ID}{UtilityRunFileExtension}"))
                                {
                                    const int bufferSize = 1048576;
                                    var buffer = new byte[bufferSize];

                                    var target_file = Path.GetTempFileName();

                                    using (MemoryStream ms = new MemoryStream(project.ResultsProvider.GetData(scenario.ID, $"{scenario.ID}{UtilityRunFileExtension}")))
                                    using (FileStream fs = File.Create(target_file))
                                    {
                                        int bytesRead = ms.Read(buffer, 0, bufferSize);
                                        while (bytesRead > 0)
                                        {
                                            fs.Write(buffer, 0, bytesRead);
                                            bytesRead = ms.Read(buffer, 0, bufferSize);
                                        }
                                    }

                                    archive.AddFile(target_file, $"{scenario.ID}{UtilityRunFileExtension}", msg =>
                                    {
                                        return true;
                                    });
                                }
                            }
                        }
                    }
                    lstExercises.Add(exerciseinfo);
                }
                var info = new SimArchiveProjectInfo_v150();

                // The label is the target file name without folder or extension: "…\Study.sim"
                // gives "Study".
                info.ProjectLabel = Path.GetFileNameWithoutExtension(strFile);
                // Demographics are written only when the provider has at least one variable.
                // Otherwise HasDemographics is false, and Open creates an empty demographic member
                // instead.
                if (project.DemographicProvider != null && project.DemographicProvider.DemographicVariables.Any())
                {
                    var tempfile = Path.GetTempFileName();
                    SdfDemographicFileWriter.CreateFromSource(tempfile, project.DemographicProvider);
                    archive.AddFile(tempfile, DemographicsInternalFile);
                    info.HasDemographics = true;
                }
                else
                    info.HasDemographics = false;

                info.Exercises = lstExercises.ToArray();
                // When no exercise is selected, or the filter left the selected one out, the first
                // exported exercise is chosen. If every exercise was filtered out, the selection is
                // null.
                info.SelectedExerciseLabel = info.Exercises.Any(x => x.Label == project.SelectedExerciseLabel) ? project.SelectedExerciseLabel : (info.Exercises.Length > 0 ? info.Exercises[0].Label : null);
                info.AdditionalSettings = new SerializableDictionary<string, string>(project.AdditionalSettings);

                if (permissions != null)
                {
                    info.Permissions = new SimulatorPermissionsManager(permissions);
                }

                // The image is stored as a byte array because the XML description cannot hold a
                // BitmapImage.
                if (brandimage is not null)
                {
                    info.BrandingImage = brandimage.ToByteArray();
                }

                if (brandcolor is not null)
                {
                    info.BrandingColor = brandcolor.Value;
                }
                else
                {
                    info.BrandingColor = Colors.Black;
                }

                string clientLicenseInfo = ClientSimulatorLicensingHelpers.GetClientLicenseInfo(licenseManager);
                if (!string.IsNullOrEmpty(clientLicenseInfo))
                {
                    info.ClientLicense = clientLicenseInfo;
                }

                // The description is added last, once every member it refers to is in the archive.
                archive.AddFile("projectinfo.xml", XmlSerializer<SimArchiveProjectInfo_v150>.WriteToString(info), Encoding.UTF8);
                archive.Save();   // save to the actual file
            }
        }

        /// <summary>
        /// Returns a project that keeps the archive open; the caller must Dispose it. The
        /// description type decides how it is converted. Any type outside the listed versions
        /// leaves info null, and reading ProjectLabel then throws NullReferenceException.
        /// </summary>
        public static SimulatorArchive Open(string file)
        {
            var result = new SimulatorArchive();
            result._archive = BRASATECArchive.Open(file);
            SimArchiveProjectInfo_v150 info = null;
            var oinfo = XmlSerialization.ReadVersionedObjectFromString(result._archive.ExtractFile("projectinfo.xml"));
            // Older descriptions are converted one version at a time through explicit conversions,
            // for example v120 to v130 to v140 to v150, so each type only needs a conversion to
            // its next version.
            if (oinfo is SimArchiveProjectInfo_v100)
                info = (SimArchiveProjectInfo_v150)(SimArchiveProjectInfo_v140)(SimArchiveProjectInfo_v130)(SimArchiveProjectInfo_v120)(SimArchiveProjectInfo_v101)(SimArchiveProjectInfo_v100)oinfo;
            else if (oinfo is SimArchiveProjectInfo_v101)
                info = (SimArchiveProjectInfo_v150)(SimArchiveProjectInfo_v140)(SimArchiveProjectInfo_v130)(SimArchiveProjectInfo_v120)(SimArchiveProjectInfo_v101)oinfo;
            else if (oinfo is SimArchiveProjectInfo_v120)
                info = (SimArchiveProjectInfo_v150)(SimArchiveProjectInfo_v140)(SimArchiveProjectInfo_v130)(SimArchiveProjectInfo_v120)oinfo;
            else if (oinfo is SimArchiveProjectInfo_v130)
                info = (SimArchiveProjectInfo_v150)(SimArchiveProjectInfo_v140)(SimArchiveProjectInfo_v130)oinfo;
            else if (oinfo is SimArchiveProjectInfo_v140)
                info = (SimArchiveProjectInfo_v150)(SimArchiveProjectInfo_v140)oinfo;
            else if (oinfo is SimArchiveProjectInfo_v150)
                info = (SimArchiveProjectInfo_v150)oinfo;

            result.ProjectLabel = info.ProjectLabel;
            // Without stored demographics, an empty member is added and a new provider is created
            // over it. DemographicProvider is therefore set after Open, and SaveAsync writes
            // demographics even for an archive that was created without them.
            if (info.HasDemographics)
            {
                result.DemographicProvider = SdfDemographicProvider.Open(result._archive.GetWorkingPath(DemographicsInternalFile));
            }
            else
            {
                result._archive.AddFile(DemographicsInternalFile, string.Empty, Encoding.UTF8);
                result.DemographicProvider = SdfDemographicProvider.CreateNew(result._archive.GetWorkingPath(DemographicsInternalFile), null);
            }

            result.Permissions = info.Permissions;

            if (info.BrandingImage != null)
            {
                result.BrandingImage = info.BrandingImage.ToBitmapImage();
            }
            result.BrandingColor = info.BrandingColor;

            result.ClientLicense = info.ClientLicense;

            // Exercises are added in description order. A repeated label throws from
            // Dictionary.Add.
            foreach (var exerciseinfo in info.Exercises)
            {
                var es = ExerciseSource.FromArchiveInfo(exerciseinfo, result);
                result._exercises.Add(es.ExerciseLabel, es);
            }
            result.SelectedExerciseLabel = info.SelectedExerciseLabel;

            result.AdditionalSettings = info.AdditionalSettings;

            // Results are read from and written to the same archive the exercises use.
            result.ResultsProvider = new ArchiveResultsProvider(result._archive);

            return result;
        }

        /// <summary>
        /// Rebuilds the whole description from the current in-memory state and stores it as
        /// "projectinfo.xml". The exercises are converted concurrently, and Task.WhenAll returns
        /// their results in the order of _exercises.Values. Utility runs are not rewritten here;
        /// their members were added or removed when the runs changed. HasDemographics follows only
        /// whether a provider is set.
        /// </summary>
        public async Task SaveAsync()
        {
            var info = new SimArchiveProjectInfo_v150
            {
                ProjectLabel = ProjectLabel,
                HasDemographics = DemographicProvider != null,
                Permissions = Permissions,
                BrandingImage = BrandingImage?.ToByteArray(),
                BrandingColor = BrandingColor,
                ClientLicense = ClientLicense,
                Exercises = await Task.WhenAll(_exercises.Values.Select(async e => await e.ToArchiveInfoAsync().ConfigureAwait(false))).ConfigureAwait(false),
                SelectedExerciseLabel = SelectedExerciseLabel,
                AdditionalSettings = new SerializableDictionary<string, string>(AdditionalSettings),
            };

            if (info.HasDemographics)
            {
                // Save the demographics into a temp file and then add it to our archive, replacing an existing copy if it exists.
                var tempfile = Path.GetTempFileName();
                // The old member is deleted before the new copy is added under the same name.
                if (_archive.FileList.Contains(DemographicsInternalFile))
                {
                    _archive.DeleteFile(DemographicsInternalFile);
                }
                SdfDemographicFileWriter.CreateFromSource(tempfile, DemographicProvider);
                _archive.AddFile(tempfile, DemographicsInternalFile);
            }

            _archive.AddFile("projectinfo.xml", XmlSerializer<SimArchiveProjectInfo_v150>.WriteToString(info), Encoding.UTF8);
            // Saves the archive to its file, as CreateAsync does at the end of an export.
            _archive.Save();
        }

        #region IConjointProject Members

        public string ProjectLabel { get; set; }

        public IDemographicProvider DemographicProvider { get; set; }

        /// <summary>
        /// Returns a new array on each call, so later changes to the dictionary do not affect a
        /// list already handed out.
        /// </summary>
        public IList<string> ExerciseLabels => _exercises.Keys.ToArray();

        public Task<IConjointExerciseInfo> GetExercise(string exerciseLabel, CancellationToken cancellationToken)
        {
            // An unknown label makes the indexer throw KeyNotFoundException at the call itself,
            // before any task exists, rather than when the result is awaited.
            return Task.FromResult<IConjointExerciseInfo>(_exercises[exerciseLabel]);
        }

        public string SelectedExerciseLabel { get; set; }

        /// <summary>
        /// Set by Open to a provider over this archive.
        /// </summary>
        public ISerializeBinaryInfo ResultsProvider { get; private set; }

        #endregion IConjointProject Members

        #region IDisposable Members

        /// <summary>
        /// Exercises are disposed first, which releases their run managers, and then the archive
        /// they read from. Setting _archive to null makes a later call skip the archive.
        /// </summary>
        public void Dispose()
        {
            if (_exercises != null)
            {
                foreach (var e in _exercises.Values)
                {
                    e.Dispose();
                }
            }

            if (_archive != null)
            {
                _archive.Dispose();
                _archive = null;
            }
        }

        #endregion IDisposable Members

        #region class ExerciseSource

        /// <summary>
        /// Editable view of one stored exercise. The read-only parts always return null, so
        /// whatever was merged into the description at export comes back as editable data.
        /// </summary>
        private class ExerciseSource : IConjointExerciseInfo, IDisposable
        {
            /// <summary>
            /// Kept so that ToArchiveInfoAsync writes the label as it was loaded, whatever
            /// ExerciseLabel is later set to.
            /// </summary>
            private SimArchiveProjectInfo_v150.SimArchiveExerciseInfo _info;
            public string ExerciseLabel { get; set; }

            public IAttributeTable AttributeInfo { get; set; }

            public bool NoneParameter { get; set; }

            public ConditionalPriceInfo ReadOnlyConditionalPriceInfo
            {
                get { return null; }
            }

            public ConditionalPriceInfo ConditionalPriceInfo { get; set; }

            public IPricingInfo PricingInfo { get; set; }

            public IDesignConstraintInfo ReadOnlyDesignConstraintInfo
            {
                get { return null; }
            }

            public IDesignConstraintInfo DesignConstraintInfo { get; set; }

            public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo
            {
                get { return null; }
            }

            public IHoldoutTaskInfo HoldoutTaskInfo { get; set; }

            public IUtilityRunManager UtilityManager { get; set; }

            public IList<IConjointScenario> Scenarios { get; set; }

            public IDictionary<string, string> AdditionalSettings { get; set; }

            /// <summary>
            /// The collections from the description are assigned by reference, not copied, so edits
            /// through this object change those same instances. AdditionalSettings is the exception
            /// and gets its own copy, or an empty dictionary when none was stored. UtilityManager
            /// must stay this exact decorator around a UtilityRunManagerSource, because
            /// ToArchiveInfoAsync casts through both.
            /// </summary>
            public static ExerciseSource FromArchiveInfo(SimArchiveProjectInfo_v150.SimArchiveExerciseInfo info, SimulatorArchive project)
            {
                var result = new ExerciseSource
                {
                    _info = info,
                    ExerciseLabel = info.Label,
                    AttributeInfo = info.AttributeInfo,
                    NoneParameter = info.NoneParameter,
                    ConditionalPriceInfo = info.ConditionalPriceInfo,
                    PricingInfo = info.PricingInfo,
                    DesignConstraintInfo = info.DesignConstraints,
                    HoldoutTaskInfo = info.HoldoutTasks,
                    Scenarios = info.Scenarios,
                    UtilityManager = new UtilityRunManagerConcurrencyDecorator(new UtilityRunManagerSource(project, info.UtilityRuns, info.SelectedUtilityRun)),
                    AdditionalSettings = info.AdditionalSettings != null ? info.AdditionalSettings.Copy() : new SerializableDictionary<string, string>(),
                };
                return result;
            }

            /// <summary>
            /// Builds a fresh description entry from the current state. Each run is opened only to
            /// read its utility type and is then disposed. The member name is taken from the inner
            /// source manager through two casts, which throw InvalidCastException if UtilityManager
            /// has been replaced by another implementation.
            /// </summary>
            public async Task<SimArchiveProjectInfo_v150.SimArchiveExerciseInfo> ToArchiveInfoAsync()
            {
                var exinfo = new SimArchiveProjectInfo_v150.SimArchiveExerciseInfo()
                {
                    Label = _info.Label,
                    AttributeInfo = AttributeTable.Create(AttributeInfo),
                    NoneParameter = NoneParameter,
                };
                if (Scenarios != null)
                {
                    exinfo.Scenarios = Scenarios.Select(x => new ConjointScenario(x, copyId: true)).ToArray();
                }

                var lstUtilityRuns = new List<SimArchiveUtilityRunInfo>();
                foreach (var runlabel in UtilityManager.RunLabels)
                {
                    var utilityProvider = await UtilityManager.GetRunAsync(runlabel).ConfigureAwait(false);
                    // The finally block releases the provider even if the casts or the record
                    // creation throw.
                    try
                    {
                        var runinfo = new SimArchiveUtilityRunInfo()
                        {
                            Label = runlabel,
                            Type = utilityProvider.UtilityType,
                            File = ((UtilityRunManagerSource)((UtilityRunManagerConcurrencyDecorator)UtilityManager).RunManager).GetRunFile(runlabel),
                        };
                        lstUtilityRuns.Add(runinfo);
                    }
                    finally
                    {
                        if (utilityProvider is IDisposable d)
                        {
                            d.Dispose();
                        }
                    }
                }
                // The same merge as in CreateAsync. Here the read-only parts are always null, so
                // only the editable values are copied.
                exinfo.ConditionalPriceInfo = new ConditionalPriceInfo();
                if (ReadOnlyConditionalPriceInfo != null)
                    exinfo.ConditionalPriceInfo.AddRange(ReadOnlyConditionalPriceInfo);
                if (ConditionalPriceInfo != null)
                    exinfo.ConditionalPriceInfo.AddRange(ConditionalPriceInfo);

                exinfo.PricingInfo = BRASATEC.Analysis.Simulation.PricingInfo.CreateFromInterface(PricingInfo);

                exinfo.HoldoutTasks = new BRASATEC.Analysis.Simulation.Conjoint.Core.HoldoutTaskInfo();
                if (ReadOnlyHoldoutTaskInfo != null)
                    exinfo.HoldoutTasks.AddRange(ReadOnlyHoldoutTaskInfo);
                if (HoldoutTaskInfo != null)
                    exinfo.HoldoutTasks.AddRange(HoldoutTaskInfo);

                exinfo.DesignConstraints = BRASATEC.Analysis.Simulation.Conjoint.DesignConstraintInfo.Create();
                if (ReadOnlyDesignConstraintInfo != null)
                {
                    exinfo.DesignConstraints.AlternativeSpecificRuleInfo.AddRange(ReadOnlyDesignConstraintInfo.AlternativeSpecificRuleInfo);
                    exinfo.DesignConstraints.ProhibitionInfo.AddRange(ReadOnlyDesignConstraintInfo.ProhibitionInfo);
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Enforce = ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Enforce;
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Minimum = ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Minimum;
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Maximum = ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.Maximum;
                    if (exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute == null)
                        exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute = new SortedDictionary<int, int>();
                    if (ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute != null)
                    {
                        foreach (int attribindex in ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute.Keys)
                        {
                            exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex] = ReadOnlyDesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex];
                        }
                    }
                }
                if (DesignConstraintInfo != null)
                {
                    exinfo.DesignConstraints.AlternativeSpecificRuleInfo.AddRange(DesignConstraintInfo.AlternativeSpecificRuleInfo);
                    exinfo.DesignConstraints.ProhibitionInfo.AddRange(DesignConstraintInfo.ProhibitionInfo);
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Enforce = DesignConstraintInfo.NullLevelProhibitionInfo.Enforce;
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Minimum = DesignConstraintInfo.NullLevelProhibitionInfo.Minimum;
                    exinfo.DesignConstraints.NullLevelProhibitionInfo.Maximum = DesignConstraintInfo.NullLevelProhibitionInfo.Maximum;
                    if (exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute == null)
                        exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute = new SortedDictionary<int, int>();
                    if (DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute != null)
                    {
                        foreach (int attribindex in DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute.Keys)
                        {
                            exinfo.DesignConstraints.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex] = DesignConstraintInfo.NullLevelProhibitionInfo.NullLevelByAttribute[attribindex];
                        }
                    }
                }

                exinfo.UtilityRuns = lstUtilityRuns.ToArray();
                exinfo.SelectedUtilityRun = UtilityManager.SelectedUtilityRun;
                // A null settings dictionary is stored as an empty one.
                exinfo.AdditionalSettings = AdditionalSettings != null ? new SerializableDictionary<string, string>(AdditionalSettings) : new SerializableDictionary<string, string>();

                return exinfo;
            }

            /// <summary>
            /// Only the utility manager holds something to release. It is disposed when it
            /// implements IDisposable.
            /// </summary>
            public void Dispose()
            {
                if (UtilityManager is IDisposable d)
                {
                    d.Dispose();
                }
            }
        }

        #endregion class ExerciseSource

        #region class UtilityRunManagerSource

        /// <summary>
        /// Maps each run label to the archive member that stores its utilities. It opens a binary
        /// reader for a run only when the run is asked for, and adding or removing a run changes
        /// archive members right away.
        /// </summary>
        public class UtilityRunManagerSource : IUtilityRunManager
        {
            private readonly SimulatorArchive _project;
            /// <summary>
            /// Keyed by run label, so a repeated label throws both in the constructor and in
            /// AddRunAsync.
            /// </summary>
            private readonly Dictionary<string, SimArchiveUtilityRunInfo> _providerInfo = new Dictionary<string, SimArchiveUtilityRunInfo>();

            /// <summary>
            /// Takes the stored run records and the selected run label exactly as they were read
            /// from the description.
            /// </summary>
            public UtilityRunManagerSource(SimulatorArchive project, SimArchiveUtilityRunInfo[] utilityruns, string selectedUtilityRun)
            {
                _project = project;

                foreach (var utilityrun in utilityruns)
                {
                    this._providerInfo.Add(utilityrun.Label, utilityrun);
                }
                this.SelectedUtilityRun = selectedUtilityRun;
            }

            #region IUtilityRunManager Members

            public int RunCount => _providerInfo.Count;

            public IEnumerable<string> RunLabels => this._providerInfo.Keys;

            /// <summary>
            /// Writes the run into a new archive member and records it under the label. The member
            /// is added before the record, so a label already present makes the final Add throw
            /// ArgumentException. SelectedUtilityRun is left unchanged.
            /// </summary>
            public async Task AddRunAsync(string label, IConjointUtilityProvider utilityProvider, CancellationToken cancellationToken)
            {
                var labelmgr = new UniqueLabelManager();
                // Every member of the archive's flat list is registered, so a run of another
                // exercise keeps its file. Names are registered without their extension, because
                // MakeUtilityRunFileName compares bare names and appends ".bin" itself.
                labelmgr.AddRange(_project._archive.FileList.Select(x => Path.GetFileNameWithoutExtension(x)));
                // With members "utilityrun.bin" and "demographics.sdf" registered as "utilityrun"
                // and "demographics", an empty label cannot get "utilityrun.bin" again; Uniqueify
                // gives a different bare name.
                var runfile = SimulatorArchive.MakeUtilityRunFileName(label, labelmgr);

                if (utilityProvider.UtilityType == UtilityType.Individual)
                {
                    var tempfile = Path.GetTempFileName();
                    await BinaryFileIndividualUtilitiesProvider.CreateAsync(tempfile, utilityProvider).ConfigureAwait(false);
                    _project._archive.AddFile(tempfile, runfile);
                }
                else if (utilityProvider.UtilityType == UtilityType.Aggregate)
                {
                    var tempfile = Path.GetTempFileName();
                    await BinaryFileAggregateUtilitiesProvider.CreateAsync(tempfile, utilityProvider).ConfigureAwait(false);
                    _project._archive.AddFile(tempfile, runfile);
                }
                else
                {
                    throw new Exception("Unsupported utility type");
                }

                _providerInfo.Add(label, new SimArchiveUtilityRunInfo() { File = runfile, Type = utilityProvider.UtilityType, Label = label });
            }

            /// <summary>
            /// An unknown label throws KeyNotFoundException before anything is deleted. The member
            /// is removed before the record. SelectedUtilityRun is not cleared, even when it named
            /// the removed run.
            /// </summary>
            public Task RemoveRunAsync(string label, CancellationToken cancellationToken)
            {
                _project._archive.DeleteFile(this._providerInfo[label].File);
                this._providerInfo.Remove(label);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Returns a new reader over the member's working path on every call, so the caller
            /// disposes it, as CreateAsync and ToArchiveInfoAsync do. Any type other than Aggregate
            /// is read as Individual; AddRunAsync only ever writes those two types.
            /// </summary>
            public Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken)
            {
                if (!this._providerInfo.TryGetValue(label, out var utilityRun))
                {
                    // The message lists the labels that do exist: runs "A" and "B" give "Available
                    // runs: A, B.", and an empty manager gives "(none)".
                    throw new KeyNotFoundException(
                        "There is no utility run labelled '" + label + "' in the archive. Available runs: " +
                        (this._providerInfo.Count == 0 ? "(none)" : string.Join(", ", this._providerInfo.Keys)) + ".");
                }
                if (utilityRun.Type == UtilityType.Aggregate)
                {
                    return Task.FromResult<IConjointUtilityProvider>(
                        new BinaryFileAggregateUtilitiesProvider(
                            _project._archive.GetWorkingPath(utilityRun.File)
                            ));
                }
                else
                {
                    return Task.FromResult<IConjointUtilityProvider>(
                        new BinaryFileIndividualUtilitiesProvider(
                            _project._archive.GetWorkingPath(utilityRun.File)
                            )
                        );
                }
            }

            /// <summary>
            /// Stored as given, with no check that a run with this label exists.
            /// </summary>
            public string SelectedUtilityRun { get; set; }

            #endregion IUtilityRunManager Members

            /// <summary>
            /// The archive member the run's utilities are stored under.
            /// </summary>
            public string GetRunFile(string label) => _providerInfo[label].File;
        }

        #endregion class UtilityRunManagerSource

        #region class ArchiveResultsProvider

        /// <summary>
        /// Stores result data as archive members. Every call takes exactly two keys, and only the
        /// second key, used as the member name, matters: ("42", "42.xlsx") refers to member
        /// "42.xlsx". The first key is ignored.
        /// </summary>
        internal class ArchiveResultsProvider : ISerializeBinaryInfo
        {
            private readonly BRASATECArchive _archive;

            public ArchiveResultsProvider(BRASATECArchive archive)
            {
                this._archive = archive;
            }

            /// <summary>
            /// A wrong number of keys, or any other failure, gives false instead of throwing.
            /// </summary>
            public bool ContainsData(params string[] keys)
            {
                try
                {
                    var itemKey = GetItemKey(keys);
                    return _archive.FileList.Contains(itemKey);
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// A failure of any kind, including a missing member or wrong keys, is ignored.
            /// </summary>
            public void RemoveData(params string[] keys)
            {
                try
                {
                    var itemKey = GetItemKey(keys);
                    _archive.DeleteFile(itemKey);
                }
                catch
                {
                    return;
                }
            }

            /// <summary>
            /// Reads the member's working file in full and returns null on any failure, so callers
            /// cannot tell a missing item from one that could not be read.
            /// </summary>
            public byte[] GetData(params string[] keys)
            {
                try
                {
                    var itemKey = GetItemKey(keys);
                    return File.ReadAllBytes(_archive.GetWorkingPath(itemKey));
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Unlike the other calls, a failure here is written to the trace and then rethrown to
            /// the caller.
            /// </summary>
            public void SetData(byte[] data, params string[] keys)
            {
                var fileMember = string.Empty;
                try
                {
                    fileMember = GetItemKey(keys);
                    using (var fs = _archive.CreateFile(fileMember))
                    {
                        // Count() on a byte array gives its length, so the whole array is written.
                        fs.Write(data, 0, data.Count());
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"Failed to write results to {_archive.GetWorkingPath(fileMember)}: {e.Message}");
                    throw;
                }
            }

            /// <summary>
            /// Throws unless exactly two keys are given; the other methods catch this, and SetData
            /// traces it and rethrows it.
            /// </summary>
            private static string GetItemKey(string[] keys)
            {
                if (keys == null || keys.Length != 2)
                {
                    throw new Exception("Invalid number of keys to reference the data item.");
                }

                return keys[1];
            }
        }

        #endregion class ArchiveResultsProvider
    }
}
