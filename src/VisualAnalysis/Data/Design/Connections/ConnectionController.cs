/*
 * Runs connection design for one connection group. It writes the group's members, sections,
 * materials, project criteria and analysis results to an XML file, then launches an external
 * design executable on that file. PerformDesign builds a controller around the group and project.
 * Run then checks preconditions, writes the XML through a writer chosen by connection type, shows
 * any warnings, and launches the tool; it returns null after showing an error dialog on failure.
 * Every writer gets its loads through WriteLoads, which uses either service-case or factored
 * strength results depending on the project's export setting. Static helpers check that members
 * share section, material and, for bolted end plates, support sections.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Extensions;
using IXRARIX.Data.Load;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.VisualAnalysis.Data.Design.Connections
{
    public class ConnectionController
    {
        /// <summary>
        /// Outcome of a design run: a unity value set from the tool's exit code, and the path of
        /// the generated PDF report, or null when the report file was not created.
        /// </summary>
        public class Result
        {
            private readonly double unity;
            private readonly string report;
            public double Unity => unity;
            public string Report => report;
            public Result(double unity, string report)
            {
                this.unity = unity;
                this.report = report;
            }
        }
        /// <summary>
        /// Entry point. It returns null when a precondition, export or unexpected error stopped the
        /// run; the user has already seen a message box by then.
        /// </summary>
        public static Result PerformDesign(ConnectionGroup group, IReadOnlyVAProject project,
            Action<string> showMsg)
        {
            ConnectionController cc = new ConnectionController(group, project);
            return cc.Run(showMsg);
        }
        /// <summary>
        /// Group and project are fixed for the life of one controller, which serves a single Run.
        /// </summary>
        private readonly ConnectionGroup mGroup;
        private readonly IReadOnlyVAProject mProject;
        private ConnectionController(ConnectionGroup group, IReadOnlyVAProject project)
        {
            mGroup = group;
            mProject = project;
        }
        /// <summary>
        /// Steps run in a fixed order. Preconditions come first. Then the XML export, which also
        /// proves that loads exist. Then the non-blocking warnings, and then the launch. Any
        /// exception not turned into a message earlier lands in the catch below, so callers never
        /// see an exception from here.
        /// </summary>
        private Result Run(Action<string> showMsg)
        {
            try
            {
                // A non-null string is a user-facing reason the design cannot start. The first
                // failing check in InitialError wins.
                string error = InitialError();
                if (error != null)
                {
                    MessageBoxLink.ShowError(error, Product.Information.Name);
                    return null;
                }
                // Temp file names are created before export; the PDF path is only a target for the
                // external tool, which is expected to create it.
                string xmlFile = DataFolders.GetTempFile("xml");
                string report = DataFolders.GetTempFile("pdf");
                error = WriteXML(xmlFile);
                if (error != null)
                {
                    MessageBoxLink.ShowError(error, Product.Information.Name);
                    return null;
                }
                // Warnings are informational: the dialog is shown and the design still proceeds.
                // WarningCheck rebuilds load XML that WriteXML has already produced once.
                string warning = WarningCheck();
                if (warning != null)
                {
                    MessageBoxLink.ShowWarning(warning, Product.Information.Name);
                }
                // Blocks until the external process exits.
                return RunVAConnect(xmlFile, report);
            }
            catch (Exception ex)
            {
                MessageBoxLink.ShowError("Design failed unexpectedly: " + ex.Message, Product.Information.Name);
                return null;
            }
        }
        /// <summary>
        /// Chooses the root writer for the group's connection type. Welded and bolted flange plates
        /// share one writer distinguished by a flag. An unrecognised type throws here, outside
        /// TryWrite, so Run reports it as an unexpected failure.
        /// </summary>
        private string WriteXML(string xmlFileName)
        {
            switch (mGroup.ConnectionType)
            {
                case CxnType.BasePlate: return WriteXML(xmlFileName, WriteBasePlate);
                case CxnType.ShearTab: return WriteXML(xmlFileName, WriteShearTab);
                case CxnType.WeldedFlangePlate: return WriteXML(xmlFileName, () => WriteWeldedOrBoltedFlangePlate(true));
                case CxnType.BoltedFlangePlate: return WriteXML(xmlFileName, () => WriteWeldedOrBoltedFlangePlate(false));
                case CxnType.BoltedEndPlate: return WriteXML(xmlFileName, WriteBoltedEndPlate);
                case CxnType.DoubleAngleBolted: return WriteXML(xmlFileName, WriteDoubleAngleBolted);
                case CxnType.DoubleAngleWeldedBolted: return WriteXML(xmlFileName, WriteDoubleAngleWeldedBolted);
                case CxnType.DoubleAngleWelded: return WriteXML(xmlFileName, WriteDoubleAngleWelded);
                case CxnType.DoubleAngleBoltedWelded: return WriteXML(xmlFileName, WriteDoubleAngleBoltedWelded);
                default: throw new IXRARIXException("Bad connection type in WriteXML");
            }
        }
        /// <summary>
        /// Writer errors raised as IXRARIXException come back as the returned message, and no file
        /// is saved in that case. On success the document is saved with a UTF-8, standalone
        /// declaration and null is returned.
        /// </summary>
        private static string WriteXML(string xmlFileName, Func<XElement> Writer)
        {
            Debugging.AssertString(xmlFileName, "filename in WriteXML");
            // Return<XElement> carries either the element or an error string; both conversions are
            // implicit in TryWrite.
            Return<XElement> xml = TryWrite(Writer);
            if (xml.Error != null)
                return xml.Error;
            XDocument doc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                xml.Item);
            doc.Save(xmlFileName);
            return null;
        }
        /// <summary>
        /// Wraps a writer so that validation failures thrown deep inside the XML builders surface
        /// as a plain message instead of an exception.
        /// </summary>
        private static Return<XElement> TryWrite(Func<XElement> Writer)
        {
            try
            {
                // Only IXRARIXException is turned into a user message. Any other exception
                // propagates up to Run's general catch.
                return Writer();
            }
            catch (IXRARIXException ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// The report path is returned only if the file exists after the process ends. Example:
        /// exit code 0 with a report written gives unity 0.99 and the path; a non-zero exit with no
        /// file gives 10.0 and null.
        /// </summary>
        private static Result RunVAConnect(string xml, string report)
        {
            int exitCode = ConnectionToolLaunch(xml, report);
            bool success = File.Exists(report);
            return new Result(exitCode == 0 ? 0.99 : 10.0, success ? report : null);
        }
        /// <summary>
        /// Starts the executable associated with the ".vxp" extension. It passes the quoted XML
        /// path and then the quoted report path as two arguments, and waits synchronously for exit.
        /// No output is captured; only the exit code is read.
        /// </summary>
        private static int ConnectionToolLaunch(string xmlPath, string reportPath)
        {
            Process p = new Process()
            {
                StartInfo =
                {
                    FileName = GetConnectionToolExePath(),
                    Arguments = xmlPath.Quote() + " " + reportPath.Quote(),
                }
            };
            p.Start();
            p.WaitForExit();
            return p.ExitCode;
        }
        /// <summary>
        /// Looks up the file association for ".vxp". The result may be null when nothing is
        /// registered.
        /// </summary>
        private static string GetConnectionToolExePath()
        {
            return FileAssociation.GetExecFileAssociatedToExtension(".vxp");
        }
        /// <summary>
        /// True only when an association exists and the file it names is present on disk.
        /// </summary>
        private static bool IsVAConnectInstalled()
        {
            return GetConnectionToolExePath().Map(path => path != null && File.Exists(path));
        }
        /// <summary>
        /// Checks run cheapest and most global first. The first failure found is returned, so the
        /// user sees one reason at a time. Group validation runs last, because it needs a populated
        /// group and model.
        /// </summary>
        private string InitialError()
        {
            // Without the associated executable the run could not launch, so this is checked
            // before any export work.
            if (!IsVAConnectInstalled())
                return "Could not find the VAConnect executable file. Please re-install the latest release of VAConnect.";
            // Both a missing auto-grouping state and one carrying an error block the design.
            if (mProject.AGConnectionInfo == null ||
                mProject.AGConnectionInfo.Error != null)
                return "Auto-grouping connections must be finished before performing connection design.";
            if (!mProject.Results.Any())
                return "The analysis must be finished before performing connection design.";
            if (!mGroup.Any())
                return "The connection group does not contain any connections.";
            string valMsg = ValidateGroup(mGroup, mProject.Model);
            if (valMsg != null)
                return valMsg;
            return null;
        }
        /// <summary>
        /// Collects up to five optional warnings and numbers only the non-null ones in order.
        /// Example: if only the service-case and end-plate warnings apply, they are labelled
        /// "Warning 1:" and "Warning 2:". They are joined with a blank line between them. With no
        /// warnings the joined text is empty and null is returned.
        /// </summary>
        private string WarningCheck()
        {
            // The order here fixes the numbering shown to the user.
            IEnumerable<string> warnings = new[]
            {
                SuperpositionWarning(),
                ServiceCaseWarning(),
                MultipleCxnAtSupportWarning(),
                ShearConnectionWarnings(),
                BEPWarnings(),
            }
            .Enumerate()
            .Where(w => w != null)
            .Select((w, i) => w.PrependLine($"Warning {i + 1}:"));
            return warnings
                .Map(ws => string.Join(
                    Environment.NewLine + Environment.NewLine,
                    ws))
                .Map(message => string.IsNullOrEmpty(message) ? null : message);
        }
        /// <summary>
        /// Only relevant in service export mode. It flags service cases that carry loads or self
        /// weight but are excluded from analysis, because their results would be missing from the
        /// export.
        /// </summary>
        private string ServiceCaseWarning()
        {
            if (!ExportServiceResults)
                return null;
            // Cases with no loads and no self weight are ignored even when excluded, since they
            // contribute nothing.
            bool missing = (mProject.LoadManager.ServiceCases
                .Where(sc => sc.LoadCount > 0 || sc.HasSelfWeight)
                .Where(sc => !sc.IncludeInAnalysis)
                .Any());
            if (missing)
                return "You have elected to export Service Results (in Project Settings) but not all service cases are included in the analysis results.\r\nYou may want to consider analyzing all service cases (Load Case Manager) or change the design criteria setting to export Factored Results.";
            return null;
        }
        /// <summary>
        /// In service export mode, any nonlinear result case triggers this warning, because service
        /// results cannot be combined by superposition.
        /// </summary>
        private string SuperpositionWarning()
        {
            if (!ExportServiceResults)
                return null;
            bool superpositionError = (mProject.Results.Any(r => r.IsNonlinear));
            if (superpositionError)
                return "Currently exporting service case results from a non-linear model (superposition is invalid). \r\nThe connection design will not be consistent with the analysis results.  Consider exporting combination results instead.\r\nSee the 'Export Results Type' setting in the Project Criteria.";
            return null;
        }
        /// <summary>
        /// Applies only to framing connection types. It warns when two connections in the group
        /// share the same node.
        /// </summary>
        private string MultipleCxnAtSupportWarning()
        {
            bool multiple = (ConnectionEnums.IsFraming(mGroup.ConnectionType) &&
                mGroup.Select(c => c.Node).HasDuplicates());
            if (multiple)
                return "One or more connections in the group are supported by the same node.\r\nThe interaction between these connections at the support is not considered within VAConnect.\r\nPlease check the VAConnect model, loading, and results carefully.";
            return null;
        }
        /// <summary>
        /// At most one shear warning is returned. The axial-or-moment check comes first, so the
        /// moment-only message appears only when the first does not apply.
        /// </summary>
        private string ShearConnectionWarnings()
        {
            return new[]
            {
                ShearConnectionAxialOrMomentWarning(),
                ShearConnectionMomentWarning()
            }
            .Enumerate()
            .FirstOrDefault(w => w != null);
        }
        /// <summary>
        /// For shear-only framing types, it builds throwaway load XML where each member end becomes
        /// "None" or "HasMoment". The test is whether Mz at the connection end is zero within
        /// 0.00001. Any "HasMoment" element triggers the warning.
        /// </summary>
        private string ShearConnectionMomentWarning()
        {
            if (!ConnectionEnums.IsShearOnlyFraming(mGroup.ConnectionType) ||
                !WriteLoads("temp", (mr, isStart) => new XElement(DoubleUtility.IsZeroWithTolerance(Force(mr, MemberForce.Mz, isStart), 0.00001) ? "None" : "HasMoment")).Descendants("HasMoment").Any()
                )
                return null;
            return "One or more members have a non-zero moment at their connection end. You may want to review your member end releases. \nThe " + ConnectionEnums.Name(mGroup.ConnectionType) + " connection group will only be designed for the shear and axial force in the members.";
        }
        /// <summary>
        /// Same probe as the moment warning, for types that ignore axial force too. An end is
        /// flagged unless both Fx and Mz are zero within 0.00001. Example: Fx = 0.2 with Mz = 0
        /// still produces "HasAxialOrMoment".
        /// </summary>
        private string ShearConnectionAxialOrMomentWarning()
        {
            if (!ConnectionEnums.IsShearOnlyFramingNoAxial(mGroup.ConnectionType) ||
               !WriteLoads("temp", (mr, isStart) => new XElement(DoubleUtility.IsZeroWithTolerance(Force(mr, MemberForce.Fx, isStart), 0.00001) && DoubleUtility.IsZeroWithTolerance(Force(mr, MemberForce.Mz, isStart), 0.00001) ? "None" : "HasAxialOrMoment")).Descendants("HasAxialOrMoment").Any())
                    return null;
            return $"One or more members have a non-zero moment or axial force at their connection end. You may want to review your member end releases. \nThe {ConnectionEnums.Name(mGroup.ConnectionType)} connection group will only be designed for the shear force in the members.";
        }
        /// <summary>
        /// Bolted end plates only: probes Fx at each connection end with the same 0.00001
        /// tolerance, and warns when any axial force is present.
        /// </summary>
        private string BEPWarnings()
        {
            if (this.mGroup.ConnectionType != CxnType.BoltedEndPlate ||
                !WriteLoads("temp", (mr, isStart) => new XElement(DoubleUtility.IsZeroWithTolerance(Force(mr, MemberForce.Fx, isStart), 0.00001) ? "None" : "HasAxial")).Descendants("HasAxial").Any())
                return null;
            return "One or more members of the connection group have a non-zero axial force at their end.\r\nThe bolted end plate connection connection group will only be designed for the shear and moment force in the members.";
        }
        #region Validation
        /// <summary>
        /// Group-wide rules are checked first, then each connection. The first error found is
        /// returned, or null when everything passes.
        /// </summary>
        public static string ValidateGroup(ConnectionGroup group, IReadonlyModel model)
        {
            string err = ValidateMatch(group, group.ConnectionType, model);
            if (err != null)
                return err;
            return group
                .Select(c => ValidateConnection(c, group.ConnectionType, model))
                .FirstOrDefault(error => error != null);
        }
        /// <summary>
        /// Checks run in sequence: section, then material, then support. Only the first failing
        /// check's message is returned.
        /// </summary>
        public static string ValidateMatch(IReadOnlyList<Connection> proposed,
            CxnType type, IReadonlyModel model)
        {
            string err = SameSectionError(proposed.Select(g => g.Member));
            if (err == null)
            {
                err = SameMaterialError(proposed.Select(g => g.Member)) ??
                    ValidateSupport(proposed, type, model);
            }
            return err;
        }
        /// <summary>
        /// Delegates to the validator for the given connection type. A failure message gets the
        /// connection name appended; for example, error "X" on connection "C1" becomes "X (C1)". An
        /// unhandled type throws.
        /// </summary>
        public static string ValidateConnection(Connection n, CxnType type,
            IReadonlyModel model)
        {
            string error;
            switch (type)
            {
                case CxnType.BasePlate: error = BasePlate.IsValid(n, model); break;
                case CxnType.ShearTab: error = ShearTab.Instance.IsValid(n, model); break;
                case CxnType.WeldedFlangePlate: error = FlangePlateMoment.WFPInstance.IsValid(n, model); break;
                case CxnType.BoltedFlangePlate: error = FlangePlateMoment.BFPInstance.IsValid(n, model); break;
                case CxnType.BoltedEndPlate: error = BoltedEndPlate.Instance.IsValid(n, model); break;
                case CxnType.DoubleAngleBolted: error = DoubleAngleBolted.Instance.IsValid(n, model); break;
                case CxnType.DoubleAngleWeldedBolted: error = DoubleAngleWeldedBolted.Instance.IsValid(n, model); break;
                case CxnType.DoubleAngleWelded: error = DoubleAngleWelded.Instance.IsValid(n, model); break;
                case CxnType.DoubleAngleBoltedWelded: error = DoubleAngleBoltedWelded.Instance.IsValid(n, model); break;
                default: throw new IXRARIXException("Add a new connection type?");
            }
            if (error == null)
                return null;
            return error + " (" + n.Name + ")";
        }
        /// <summary>
        /// Only bolted end plates have a shared-support rule; every other type passes this check.
        /// </summary>
        public static string ValidateSupport(IReadOnlyList<Connection> cxns, CxnType type, IReadonlyModel model)
        {
            switch (type)
            {
                case CxnType.BoltedEndPlate:
                    return BoltedEndPlate.Instance.HaveSameSupportSections(cxns, model);
            }
            return null;
        }
        #endregion
        #region XML files
        #region BasePlate
        /// <summary>
        /// Base plate export: a project element holding the export comments, design criteria, the
        /// column connection and the column reactions.
        /// </summary>
        private XElement WriteBasePlate()
        {
            return new XElement("BasePlateProject",
                Comments(),
                WriteCriteria(),
                WriteBPConnection(),
                WriteLoads(
                "ColumnReactions",
                WriteBPLoads));
        }
        /// <summary>
        /// The column section comes from all group members and must be identical across them, or
        /// WriteSection throws. No material is written for base plates.
        /// </summary>
        private XElement WriteBPConnection()
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                new XElement("Column",
                    new XAttribute("UseDefault", false),
                    WriteSection(mGroup.Select(c => c.Member)
                    )
                )
            );
        }
        /// <summary>
        /// Maps member end forces to the base plate's own axes: Fx from Vz, Fy from Vy, Fz from
        /// axial Fx, Mx from Mz, My from My. Components that are zero are left out, so an end with
        /// only axial force writes a single Fz element.
        /// </summary>
        private static XElement WriteBPLoads(MemberResult result, bool atStart)
        {
            return new XElement("Loads",
                new[]
                {
                    new { Tag = "Fx", Direction = MemberForce.Vz },
                    new { Tag = "Fy", Direction = MemberForce.Vy },
                    new { Tag = "Fz", Direction = MemberForce.Fx },
                    new { Tag = "Mx", Direction = MemberForce.Mz },
                    new { Tag = "My", Direction = MemberForce.My }
                }
                .Select(f => new { f.Tag, Force = Force(result, f.Direction, atStart) })
                .Where(f => !f.Force.IsZero())
                .Select(f => new XElement(f.Tag, f.Force)));
        }
        #endregion
        #region ShearTab
        /// <summary>
        /// Shear tab export: the beam, the minimum support found for the group, and framing loads
        /// under the "ShearTabReactions" tag.
        /// </summary>
        private XElement WriteShearTab()
        {
            return new XElement("ShearTabProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(ShearTab.Instance),
                WriteLoads("ShearTabReactions", WriteFramingCxnLoads)
            );
        }
        /// <summary>
        /// Each connection type has its own WriteConnection overload. Overload resolution on the
        /// instance type picks the matching support writer.
        /// </summary>
        private XElement WriteConnection(ShearTab cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteSupport(cxn)
            );
        }
        /// <summary>
        /// The beam section and material come from every group member. Each must be uniform across
        /// the group, or an IXRARIXException stops the export.
        /// </summary>
        private XElement WriteBeam()
        {
            return new XElement("Beam",
                new XAttribute("UseDefault", false),
                WriteSection(mGroup.Select(g => g.Member)),
                WriteMaterial(mGroup.Select(g => g.Member)));
        }
        /// <summary>
        /// The support comes from the connection type's MinimumSupport for the whole group. With
        /// none found, the export stops with a user message. The support axis is written as Strong
        /// or Weak according to the returned flag.
        /// </summary>
        private XElement WriteSupport(ShearTab cxn)
        {
            FramingCxnSupport fcs = cxn.MinimumSupport(mGroup, mProject.Model);
            if (fcs == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Support",
                new XAttribute("UseDefault", false),
                new XElement("SupportMemberAxisConnection", fcs.IsStrong ? "Strong" : "Weak"),
                WriteSection(fcs.Member),
                WriteMaterial(fcs.Member));
        }
        #endregion
        #region FlangePlate Moment
        /// <summary>
        /// The flag selects the root tag, the flange-plate instance and the reaction tag. Welded
        /// uses "WeldedFlangePlateReactions"; bolted uses "ConnectionReactions".
        /// </summary>
        private XElement WriteWeldedOrBoltedFlangePlate(bool wfp)
        {
            return new XElement(wfp ? "WeldedFlangePlateProject" : "BoltedFlangePlateProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(wfp ? FlangePlateMoment.WFPInstance : FlangePlateMoment.BFPInstance),
                WriteLoads(wfp ? "WeldedFlangePlateReactions" : "ConnectionReactions",
                WriteFramingCxnLoads)
            );
        }
        #endregion
        #region Bolted End Plate
        /// <summary>
        /// Bolted end plate export. Its supporting member is written as a Column rather than a
        /// Support with an axis flag.
        /// </summary>
        private XElement WriteBoltedEndPlate()
        {
            return new XElement("BoltedEndPlateProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(BoltedEndPlate.Instance),
                WriteLoads("ConnectionReactions", WriteFramingCxnLoads)
            );
        }
        private XElement WriteConnection(BoltedEndPlate cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteColumn(cxn)
            );
        }
        /// <summary>
        /// Uses the connection's Support lookup instead of MinimumSupport. A null result stops the
        /// export with a user message.
        /// </summary>
        private XElement WriteColumn(BoltedEndPlate cxn)
        {
            Member member = cxn.Support(mGroup, mProject.Model);
            if (member == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Column",
                new XAttribute("UseDefault", false),
                WriteSection(member),
                WriteMaterial(member));
        }
        #endregion
        #region Double Angle Bolted
        /// <summary>
        /// Double-angle variants all follow the same shape: beam, minimum support with axis, and
        /// framing loads under "ConnectionReactions".
        /// </summary>
        private XElement WriteDoubleAngleBolted()
        {
            return new XElement("DoubleAngleBoltedProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(DoubleAngleBolted.Instance),
                WriteLoads("ConnectionReactions", WriteFramingCxnLoads)
            );
        }
        private XElement WriteConnection(DoubleAngleBolted cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteSupport(cxn)
            );
        }
        /// <summary>
        /// Same support logic as the shear tab, resolved through this connection type's
        /// MinimumSupport.
        /// </summary>
        private XElement WriteSupport(DoubleAngleBolted cxn)
        {
            FramingCxnSupport fcs = cxn.MinimumSupport(mGroup, mProject.Model);
            if (fcs == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Support",
                new XAttribute("UseDefault", false),
                new XElement("SupportMemberAxisConnection", fcs.IsStrong ? "Strong" : "Weak"),
                WriteSection(fcs.Member),
                WriteMaterial(fcs.Member));
        }
        #endregion
        #region Double Angle Welded Bolted
        private XElement WriteDoubleAngleWeldedBolted()
        {
            return new XElement("DoubleAngleWeldedBoltedProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(DoubleAngleWeldedBolted.Instance),
                WriteLoads("ConnectionReactions", WriteFramingCxnLoads)
            );
        }
        private XElement WriteConnection(DoubleAngleWeldedBolted cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteSupport(cxn)
            );
        }
        private XElement WriteSupport(DoubleAngleWeldedBolted cxn)
        {
            FramingCxnSupport fcs = cxn.MinimumSupport(mGroup, mProject.Model);
            if (fcs == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Support",
                new XAttribute("UseDefault", false),
                new XElement("SupportMemberAxisConnection", fcs.IsStrong ? "Strong" : "Weak"),
                WriteSection(fcs.Member),
                WriteMaterial(fcs.Member));
        }
        #endregion
        #region Double Angle Welded
        private XElement WriteDoubleAngleWelded()
        {
            return new XElement("DoubleAngleWeldedProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(DoubleAngleWelded.Instance),
                WriteLoads("ConnectionReactions", WriteFramingCxnLoads)
            );
        }
        private XElement WriteConnection(DoubleAngleWelded cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteSupport(cxn)
            );
        }
        private XElement WriteSupport(DoubleAngleWelded cxn)
        {
            FramingCxnSupport fcs = cxn.MinimumSupport(mGroup, mProject.Model);
            if (fcs == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Support",
                new XAttribute("UseDefault", false),
                new XElement("SupportMemberAxisConnection", fcs.IsStrong ? "Strong" : "Weak"),
                WriteSection(fcs.Member),
                WriteMaterial(fcs.Member));
        }
        #endregion
        #region Double Angle First Welded Then Bolted
        private XElement WriteDoubleAngleBoltedWelded()
        {
            return new XElement("DoubleAngleBoltedWeldedProject",
                Comments(),
                WriteCriteria(),
                WriteConnection(DoubleAngleBoltedWelded.Instance),
                WriteLoads("ConnectionReactions", WriteFramingCxnLoads)
            );
        }
        private XElement WriteConnection(DoubleAngleBoltedWelded cxn)
        {
            return new XElement("Connection",
                new XElement("Name", mGroup.Name),
                WriteBeam(),
                WriteSupport(cxn)
            );
        }
        private XElement WriteSupport(DoubleAngleBoltedWelded cxn)
        {
            FramingCxnSupport fcs = cxn.MinimumSupport(mGroup, mProject.Model);
            if (fcs == null)
                throw new IXRARIXException(cxn.Name + " connection doesn't have a valid supporting member.");
            return new XElement("Support",
                new XAttribute("UseDefault", false),
                new XElement("SupportMemberAxisConnection", fcs.IsStrong ? "Strong" : "Weak"),
                WriteSection(fcs.Member),
                WriteMaterial(fcs.Member));
        }
        #endregion
        /// <summary>
        /// Writes the framing connection's shear, axial and moment at one member end. Any component
        /// that is exactly zero is omitted.
        /// </summary>
        private static XElement WriteFramingCxnLoads(MemberResult memberResult, bool atStart)
        {
            XElement l = new XElement("Loads");
            // Shear is negated at the start end only. Example: Vy = 5 at the start is written as
            // FShear = -5, while Vy = 5 at the end stays 5.
            AddForce(l, memberResult, atStart, MemberForce.Vy, "FShear", start => start ? -1 : 1);
            AddForce(l, memberResult, atStart, MemberForce.Fx, "FAxial", start => 1);
            AddForce(l, memberResult, atStart, MemberForce.Mz, "FMoment", start => 1);
            return l;
        }
        /// <summary>
        /// Reads the force at the chosen end, applies the sign factor for that end, and adds the
        /// named element only when the result is non-zero.
        /// </summary>
        private static void AddForce(XElement l, MemberResult memberResult, bool atStart,
            MemberForce direction, string name, Func<bool, int> transform)
        {
            double force = Force(memberResult, direction, atStart);
            force *= transform(atStart);
            if (!force.IsZero())
                l.Add(new XElement(name, force));
        }
        /// <summary>
        /// Station 0 is the member start and the last station, Locations - 1, is the end. Example:
        /// with 11 locations, the end reads index 10.
        /// </summary>
        private static double Force(MemberResult result, MemberForce direction, bool atStart)
        {
            return result[direction, atStart ? 0 : result.Locations - 1];
        }
        /// <summary>
        /// Lists each building-code combination by name, with its combination type as text.
        /// </summary>
        private XElement WriteCodeCombos()
        {
            IEnumerable<string> combos = CodeCombos();
            return new XElement("LoadCaseDefinitions",
                combos.Select(code => new XElement("BuildingCodeCombination",
                    new XElement("Name", code),
                    new XElement("Type", PrintCombinationType(code)))));
        }
        /// <summary>
        /// Starts from the enabled building codes. In service export mode, when none of them and no
        /// custom combination is a strength combination, the first strength code from the code
        /// library is appended. If the library has none, nothing is added.
        /// </summary>
        private IEnumerable<string> CodeCombos()
        {
            List<string> active = ActiveCodeCombos().ToList();
            if (NeedLRFDCode(active))
            {
                string defaultCombo = DefaultLRFDCombo();
                if (defaultCombo != null)
                    active.Add(defaultCombo);
            }
            return active;
        }
        /// <summary>
        /// Only service exports need a strength code supplied; factored exports already carry their
        /// own strength results.
        /// </summary>
        private bool NeedLRFDCode(IEnumerable<string> activeCodes)
        {
            if (!ExportServiceResults)
                return false;
            if (activeCodes.Any(IsStrength))
                return false;
            // Don't need an extra code because there's one here already
            if (CustomCombos.Any(c => c.CombinationType == CombinationType.Strength))
                return false;
            // Don't need an extra code because there's a custom code here already
            return true;
            // We definitely need a default LRFD
        }
        /// <summary>
        /// Keeps the project's building code names that are enabled, in their original order.
        /// </summary>
        private IEnumerable<string> ActiveCodeCombos()
        {
            return mProject.LoadManager.BuildingCodeNames
                .Where(code => mProject.LoadManager.IsCodeEnabled(code));
        }
        /// <summary>
        /// Searches the global code library rather than the project, so the added code may not be
        /// one the project uses. Returns null when no strength code exists.
        /// </summary>
        private string DefaultLRFDCombo()
        {
            return BuildingCodes.Combos.BuildingCodeNames
                .FirstOrDefault(c => BuildingCodeType(c) == CombinationType.Strength);
        }
        private static bool IsStrength(string code)
        {
            return BuildingCodeType(code) == CombinationType.Strength;
        }
        private static CombinationType BuildingCodeType(string code)
        {
            return BuildingCodes.Combos.BuildingCode(code).CombinationType;
        }
        /// <summary>
        /// The enum's text form, with every "&amp;" replaced by "-".
        /// </summary>
        private static string PrintCombinationType(string code)
        {
            return BuildingCodeType(code).ToString().Replace("&", "-");
        }
        /// <summary>
        /// Writes each custom factored combination with its type and the service cases and factors
        /// that make it up.
        /// </summary>
        private IEnumerable<XElement> WriteUserCombos()
        {
            return CustomCombos.Select(fc => new XElement("UserDefinedCombination",
                new XElement("Name", fc.Name),
                new XElement("Type", fc.CombinationType.ToString()),
                WriteFCServiceCases(fc.CasesAndFactors)));
        }
        /// <summary>
        /// Recomputed each time it is read, so it reflects the current load manager.
        /// </summary>
        private IEnumerable<FactoredCombination> CustomCombos =>
            mProject.LoadManager.FactoredCombinations.Where(c => c.IsCustom);
        /// <summary>
        /// One element per service case in the combination. It carries the name, load source name,
        /// pattern and the factor applied to that case.
        /// </summary>
        private IEnumerable<XElement> WriteFCServiceCases(IDictionary<ServiceCase, double> serviceCases)
        {
            return serviceCases.Select(sc => new XElement("ServiceCase",
                    new XElement("Name", sc.Key.Name),
                    new XElement("LoadSourceName", sc.Key.LoadSourceName),
                    new XElement("LoadPattern", sc.Key.LoadPattern),
                     new XElement("LoadFactor", sc.Value)));
        }
        /// <summary>
        /// Builds the Loading element shared by all writers and probes. The tag names the per-case
        /// element that writeLoads fills. If no connection gets even one such element, the export
        /// stops with a message that depends on the export mode.
        /// </summary>
        private XElement WriteLoads(string tag, Func<MemberResult, bool, XElement> writeLoads)
        {
            XElement loading = new XElement("Loading");
            // Combination definitions are exported only in service mode, so the tool can rebuild
            // the factored combinations from service results.
            if (ExportServiceResults)
            {
                loading.Add(WriteCodeCombos());
                loading.Add(WriteUserCombos());
            }
            IEnumerable<XElement> conns = mGroup.Select(conn => WriteLoadSet(conn, tag, writeLoads));
            // This checks the tag element rather than LoadSet, because a LoadSet is written for
            // every connection even when it has no results.
            if (!conns.Descendants(tag).Any())
                throw new IXRARIXException(NoLoadsMessage());
            loading.Add(conns);
            return loading;
        }
        /// <summary>
        /// One LoadSet per connection, named after the connection. It holds either per-service-case
        /// or factored strength results depending on ExportServiceResults.
        /// </summary>
        private XElement WriteLoadSet(Connection connection, string tag,
            Func<MemberResult, bool, XElement> writeLoads)
        {
            return new XElement("LoadSet",
                new XElement("Name", connection.Name),
                ExportServiceResults ?
                    ServiceCaseLoads(connection, tag, writeLoads) :
                    FactoredLoads(connection, tag, writeLoads)
                );
        }
        /// <summary>
        /// For each service case, finds its result case and the member result for this connection's
        /// member. Cases with no result, or whose results lack the member, are skipped without
        /// error. Loads are taken at the connection's end of the member.
        /// </summary>
        private XElement ServiceCaseLoads(Connection connection, string tag, Func<MemberResult, bool, XElement> writeLoads)
        {
            XElement caseResults = new XElement("ServiceCaseResults");
            foreach (ServiceCase sc in mProject.LoadManager.ServiceCases)
            {
                // FincRC returns null for unanalysed cases; such cases are skipped.
                ResultCase rc = FincRC(sc);
                if (rc == null)
                    continue;
                MemberResult mr = FindResult(rc, connection);
                if (mr == null)
                    continue;
                caseResults.Add(new XElement(tag,
                    new XElement("ServiceCaseName", sc.Name),
                    new XElement("LoadSource", LoadUtilities.LoadSourceNameShort(sc.LoadSource)),
                    new XElement("LoadPattern", sc.LoadPattern),
                    writeLoads(mr, connection.Start)
                    )
                );
            }
            return caseResults;
        }
        /// <summary>
        /// Gathers the result cases whose parent is this service case. None gives null and exactly
        /// one is returned as is. With several, the first nonlinear one is chosen, or null if none
        /// of them is nonlinear.
        /// </summary>
        private ResultCase FincRC(ServiceCase sc)
        {
            List<ResultCase> allOfThem = mProject.Results
                .Where(rc => FindSC(rc) == sc)
                .ToList();
            if (allOfThem.Count == 0)
                return null;
            if (allOfThem.Count == 1)
                return allOfThem[0];
            return allOfThem.FirstOrDefault(r => r.IsNonlinear);
        }
        /// <summary>
        /// Only a factored combination marked as a service case maps back. The match is by name to
        /// the first service case with that name; any other parent gives null.
        /// </summary>
        private ServiceCase FindSC(ResultCase rc)
        {
            FactoredCombination combo = rc.Parent as FactoredCombination;
            if (!(combo?.IsServiceCase ?? false))
                return null;
            return mProject.LoadManager.ServiceCases.FirstOrDefault(sc => sc.Name == combo.Name);
        }
        /// <summary>
        /// Writes one element per included strength result case that contains this connection's
        /// member. Cases missing the member are dropped.
        /// </summary>
        private XElement FactoredLoads(Connection connection, string tag,
            Func<MemberResult, bool, XElement> writeLoads)
        {
            return new XElement("FactoredStrengthCaseResults",
                mProject.Results
                    .Where(resultCase => IncludeFactoredResult(resultCase))
                    .Select(resultCase => WriteFactoredLoads(connection, resultCase, tag, writeLoads))
                    .Where(element => element != null));
        }
        /// <summary>
        /// If it's a strength case, we want it.  
        /// If it used overstrength, we want it only if the connection USES overstrength.
        /// (Should only have true or be overstrength if strength.)
        /// </summary>
        private bool IncludeFactoredResult(ResultCase resultCase)
        {
            // Non-strength combinations never reach the factored export.
            if (resultCase.ComboType() != CombinationType.Strength)
                return false;
            // A seismic strength combination is kept only when its overstrength flag equals the
            // group's setting. Example: with the group not using overstrength, an overstrength
            // seismic combo is dropped and the plain seismic one is kept. Non-seismic strength
            // combinations are always kept.
            if ((resultCase.Parent as FactoredCombination)?.ContainsSeismic == true &&
                (resultCase.Parent as FactoredCombination)?.IsSeismicOS != mGroup.UseSeismicOverstrength)
                return false;
            // This solves the problem of LRFD OS used for Caltrans connections in the U.S.
            // We are currently not providing this option within VAConnct (other than member-by-member).
            return true;
        }
        /// <summary>
        /// Returns null when the result case lacks the member, so the caller's filter can drop it.
        /// The case name replaces "»" with a space.
        /// </summary>
        private XElement WriteFactoredLoads(Connection connection, ResultCase rc, string tag,
            Func<MemberResult, bool, XElement> writeLoads)
        {
            MemberResult mr = FindResult(rc, connection);
            if (mr != null)
            {
                return new XElement(tag,
                    new XElement("FactoredCaseName", rc.FullName.Replace("»", " ")),
                    writeLoads(mr, connection.Start));
            }
            return null;
        }
        /// <summary>
        /// Matches on the member object itself, and returns the first member result belonging to
        /// the connection's member.
        /// </summary>
        private static MemberResult FindResult(ResultCase resultCase, Connection connection)
        {
            return resultCase.MemberResults
             .FirstOrDefault(mr => mr.ModelObject == connection.Member);
        }
        /// <summary>
        /// The message names the export mode in use, so the user knows which results were expected.
        /// </summary>
        private string NoLoadsMessage()
        {
            if (!ExportServiceResults)
                return "You have elected to export Factored Results (in Project Settings) but no Strength (LRFD) results exist.\r\nPlease correct the design criteria setting or fix up your design load combinations (Load Case Manager).";
            return "You have elected to export Service Results (in Project Settings) but no service case results exist.\r\nPlease correct the design criteria setting or analyze the service cases (Load Case Manager).";
        }
        /// <summary>
        /// Single switch between service-case export and factored strength export, read by every
        /// loading and warning method.
        /// </summary>
        private bool ExportServiceResults =>
            mProject.Criteria.DesignExportType == DesignResultsExportType.ServiceResults;
        /// <summary>
        /// Copies the seismic and project criteria and the licensee details into the file. All
        /// values are written through XElement's default formatting.
        /// </summary>
        private XElement WriteCriteria()
        {
            VACriteria criteria = mProject.Criteria;
            return new XElement("DesignCriteria",
                new XElement("RiskCategory", criteria.RiskCategory),
                new XElement("SDS", criteria.SDS),
                new XElement("VerticalDirection", criteria.VerticalDirection),
                new XElement("SeismicType5", criteria.Type5Irregularity),
                new XElement("SDC", criteria.SeismicDesignCategory),
                new XElement("Omega",
                    new XElement("X", criteria.OmegaX),
                    new XElement("Y", criteria.OmegaY),
                    new XElement("Z", criteria.OmegaZ)),
                new XElement("Rho",
                    new XElement("X", criteria.RhoX),
                    new XElement("Y", criteria.RhoY),
                    new XElement("Z", criteria.RhoZ)),
                new XElement("ProjectName", criteria.ProjectTitle),
                new XElement("Billing", criteria.BillingInformation),
                new XElement("IsTrial", LicenseeInformation.IsFreeTrial),
                new XElement("EngineerName", LicenseeInformation.Engineer),
                new XElement("EngineerCompany", LicenseeInformation.Company),
                new XElement("OPS", OPS()));
        }
        /// <summary>
        /// Returns one of three constants. With the advanced flag set, the choice alternates by day
        /// of month: an odd day gives 1164, an even day 941. Without the flag it gives 507.
        /// </summary>
        private static int OPS()
        {
            if (LicenseeInformation.VAHasAdvanced)
                return DateTime.Today.Day % 2 != 0 ? 1164 : 941;
            return 507;
        }
        /// <summary>
        /// Two XML comments lead each export root: the product name and version, and the current
        /// local time.
        /// </summary>
        private IEnumerable<XComment> Comments()
        {
            return new[]
            {
                new XComment("Exported from " + Product.Information.ProductNameAndVersion),
                new XComment(DateTime.Now.ToString()),
            }.Enumerate();
        }
        /// <summary>
        /// The caller must pass a non-empty sequence, as First is used after the uniformity check.
        /// Run's InitialError rejects empty groups earlier.
        /// </summary>
        private static XElement WriteSection(IEnumerable<Member> members)
        {
            string err = SameSectionError(members);
            if (err != null)
                throw new IXRARIXException(err);
            return WriteSection(members.First());
        }
        /// <summary>
        /// Compares the members' base shapes with the shared section equality comparer. A non-null
        /// result means at least two members differ. The assertions only flag null input while
        /// debugging.
        /// </summary>
        private static string SameSectionError(IEnumerable<Member> members)
        {
            Debugging.AssertObject(members, "members sent to WriteSection");
            Debugging.AssertCondition(!members.Any(m => m == null), "null member sent to WriteSection");
            if (members.Select(m => m.Section.BaseShape).Varies(EqualSections.Instance))
                return "All members in the connection group must have the same cross-section.";
            return null;
        }
        private static XElement WriteSection(Member member)
        {
            return WriteSection(member.Section.BaseShape);
        }
        /// <summary>
        /// Builds the same XML used for export and reads back the strong or weak connection
        /// thickness. For example, a rectangle returns its depth for strong and its width for weak.
        /// </summary>
        public static double Thickness(ISection section, bool isStrong)
        {
            return WriteSection(section).ParseDouble(isStrong ? "StrongConnectionT" : "WeakConnectionT");
        }
        /// <summary>
        /// Tries each supported shape interface in the listed order and keeps the first match, so a
        /// section implementing several interfaces is written as the earliest one. An unmatched
        /// section stops the export with a message.
        /// </summary>
        private static XElement WriteSection(ISection section)
        {
            XElement e = new[]
            {
                WriteSection<I_IShape>(section, WriteIBeam),
                WriteSection<IChannel>(section, WriteChannel),
                WriteSection<IRectangularTube>(section, WriteHSS),
                WriteSection<IPipe>(section, WritePipe),
                WriteSection<IRectangle>(section, WriteRectangle),
                WriteSection<ICircle>(section, WriteCircle),
            }
            .Enumerate()
            .FirstOrDefault(x => x != null);
            if (e == null)
                throw new IXRARIXException("Unknown shape type in WriteSection");
            return e;
        }
        /// <summary>
        /// Returns null when the section is not a T, which lets the caller try the next shape kind.
        /// </summary>
        private static XElement WriteSection<T>(ISection section, Func<T, string, XElement> writer)
            where T : class
        {
            if (section is T)
                return writer(section as T, section.SectionName);
            return null;
        }
        private static XElement WriteIBeam(I_IShape shape, string sectionName)
        {
            return WriteBaseShape("IBEAM", sectionName,
                shape.FlangeThickness, shape.WebThickness,
                new XElement("Depth", shape.Depth),
                new XElement("FlangeWidth", shape.Width),
                new XElement("FlangeThickness", shape.FlangeThickness),
                new XElement("WebThickness", shape.WebThickness));
        }
        private static XElement WriteChannel(IChannel shape, string sectionName)
        {
            return WriteBaseShape("CHANNEL", sectionName,
                shape.FlangeThickness, shape.WebThickness,
                new XElement("Depth", shape.Depth),
                new XElement("FlangeWidth", shape.Width),
                new XElement("FlangeThickness", shape.FlangeThickness),
                new XElement("WebThickness", shape.WebThickness));
        }
        /// <summary>
        /// Tubes and pipes use the one wall thickness for both connection thicknesses.
        /// </summary>
        private static XElement WriteHSS(IRectangularTube shape, string sectionName)
        {
            return WriteBaseShape("TUBE", sectionName,
                shape.Thickness, shape.Thickness,
                XDim(shape), YDim(shape),
                new XElement("YThickness", shape.Thickness), // strong - but is dropped in VAConnect, defaulting to uniform thickness
                new XElement("XThickness", shape.Thickness)); // weak - but is dropped in VAConnect, defaulting to uniform thickness
        }
        private static XElement WritePipe(IPipe shape, string sectionName)
        {
            return WriteBaseShape("PIPE", sectionName,
                shape.Thickness, shape.Thickness,
                new XElement("Diameter", shape.OuterDiameter),
                new XElement("WallThickness", shape.Thickness));
        }
        /// <summary>
        /// Solid rectangles use depth as the strong thickness and width as the weak one. Their X
        /// and Y dimensions come from the inertia comparison.
        /// </summary>
        private static XElement WriteRectangle(IRectangle shape, string sectionName)
        {
            return WriteBaseShape("RECTANGLE", sectionName,
                shape.Depth, shape.Width,
                XDim(shape), YDim(shape));
        }
        private static XElement WriteCircle(ICircle shape, string sectionName)
        {
            return WriteBaseShape("CIRCLE", sectionName,
                shape.Diameter, shape.Diameter,
                new XElement("Diameter", shape.Diameter));
        }
        /// <summary>
        /// When Ix &lt; Iy, depth is written as the X dimension; otherwise width is. Example: Ix =
        /// 10 and Iy = 20 give XDimension = Depth and YDimension = Width. YDim mirrors this, so the
        /// two never repeat the same measure.
        /// </summary>
        private static XElement XDim(ICrossSectionProperties xs)
        {
            return xs.Ix < xs.Iy ?
                new XElement("XDimension", xs.Depth) :
                new XElement("XDimension", xs.Width);
        }
        private static XElement YDim(ICrossSectionProperties xs)
        {
            return xs.Ix < xs.Iy ?
                new XElement("YDimension", xs.Width) :
                new XElement("YDimension", xs.Depth);
        }
        /// <summary>
        /// Common envelope for every shape: type keyword, section name, and the two connection
        /// thicknesses, followed by the shape-specific elements.
        /// </summary>
        private static XElement WriteBaseShape(string shapeType, string shapeName,
            double strongT, double weakT, params XElement[] properties)
        {
            return new XElement("ConnectionShape",
                new XElement("ShapeType", shapeType),
                new XElement("ShapeName", shapeName),
                new XElement("StrongConnectionT", strongT),
                new XElement("WeakConnectionT", weakT),
                properties);
        }
        /// <summary>
        /// The material must be uniform across the members, and the sequence non-empty because
        /// First is used.
        /// </summary>
        private static XElement WriteMaterial(IEnumerable<Member> members)
        {
            string err = SameMaterialError(members);
            if (err != null)
                throw new IXRARIXException(err);
            return WriteMaterial(members.First());
        }
        private static string SameMaterialError(IEnumerable<Member> members)
        {
            Debugging.AssertObject(members, "members sent to WriteSection");
            Debugging.AssertCondition(!members.Any(m => m == null), "null member sent to WriteSection");
            if (members.Select(m => m.Material).Varies(EqualMaterials.Instance))
                return "All members in the connection group must have the same material.";
            return null;
        }
        /// <summary>
        /// Only steel is accepted; any other material stops the export. The short name and yield
        /// strength Fy are written.
        /// </summary>
        private static XElement WriteMaterial(Member member)
        {
            Steel steel = member.Material as Steel;
            if (steel == null)
                throw new IXRARIXException("Connection material must be steel.");
            return new XElement("Material",
                new XElement("Name", steel.ShortName),
                new XElement("Fy", steel.Fy));
        }
        #endregion
    }
}
