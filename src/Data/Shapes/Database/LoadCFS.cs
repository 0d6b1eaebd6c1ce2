using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using RSG.CFS14;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Database {
    public static class LoadCFS {
        /// <summary>
        /// Guards every use of the shared Calculation instance. LoadSection replaces the section
        /// that later calls read, so BuildShape and Check must not interleave their calls on it.
        /// </summary>
        private static object mLock = new object();
        /// <summary>
        /// Lazy creates the single Calculation on first access. Every caller then shares it, which
        /// is why all access goes through mLock.
        /// </summary>
        private static Lazy<Calculation> mCFS = new Lazy<Calculation>(() => new Calculation());
        private static Calculation CFSInstance => mCFS.Value;
        private static readonly IEnumerable<string> LibaryFilters = ImmutableList.Create("*.scl", "*.cfsl");
        /// <summary>
        /// Joins the patterns with ';' after an "RSG|" prefix, giving "RSG|*.scl;*.cfsl", which
        /// LibraryFilter exposes.
        /// </summary>
        private static readonly string mLibraryFilter = "RSG|" + String.Join(";", LoadCFS.LibaryFilters);
        /// <summary>
        /// Lists each extension in lower and upper case. This list is what Remove receives when
        /// section and file names are trimmed.
        /// </summary>
        private static readonly IEnumerable<string> FileExtensions = ImmutableList.Create(".sct", ".scl", ".cfss", ".cfsl", ".SCT", ".SCL", ".CFSS", ".CFSL");
        /// <summary>
        /// Builds the built-in folder (false) before the user folder (true), so built-in libraries
        /// come first. Each library file found becomes one SubShapeDatabase.
        /// </summary>
        public static IReadOnlyList<SubShapeDatabase> GetShapeTree() => new[] { false, true }.SelectMany(Build).ToList();
        private static IEnumerable<SubShapeDatabase> Build(bool user) => LoadCFS.GetCFSFiles(user).Select(file => Build(file, user));
        /// <summary>
        /// Aggregate threads one database through AddCategory, which adds one category per library
        /// group. Each section in a group becomes a shape built by BuildShape.
        /// </summary>
        private static SubShapeDatabase Build(FileInfo cfsLibrary, bool user) {
            //build category
            SubShapeDatabase AddCategory(SubShapeDatabase database, SectionLibraryGroup group) {
                //build shapes
                DB_Base BuildShape(string section) => LoadCFS.BuildShape(
                                     database.IsCustom,
                                     database.DatabaseName,
                                     group.Name,
                                     section.Remove(LoadCFS.FileExtensions),
                                     LoadCFS.CFSPath(database.FilePath, group.Name, section),
                                     database.FilePath);

                // The sections are materialised with ToList, so every section is loaded here. The
                // first section that fails throws a DataFileException that aborts the whole
                // GetShapeTree call.
                database.AddCategory(group.Name,
                                     group.Sections.Select(BuildShape).ToList(),
                                     imagePath: null,
                                     typeof(DB_CFS));

                return database;
            }

            return new SectionLibrary(cfsLibrary.FullName)
                .Groups
                .Aggregate(StartDatabase(cfsLibrary, user), AddCategory);
        }
        private static SubShapeDatabase StartDatabase(FileInfo cfsLibrary, bool user) => new SubShapeDatabase(
                                     DatabaseName(cfsLibrary.FullName),
                                     user,
                                     "ASTM A653 Grade 33",
                                     "pack://application:,,,/ConcreteBending;component/Shapes/Images/CFS.png",
                                     cfsLibrary);
        /// <summary>
        /// Loads one section into the shared Calculation and reads its gross properties and
        /// profile. It then builds the outline and converts the moments and moduli to principal
        /// axes before creating the DB_CFS.
        /// </summary>
        private static DB_Base BuildShape(bool user, string dbName, string category, string section, string cfsPath, string dbPath) {
            try {
                SectionProperties shape;
                ICFSShape profile;

                // LoadSection, GrossProperties and SectionProfile must run as one unit under the
                // lock. Otherwise another thread could load a different section between them.
                lock (LoadCFS.mLock) {
                    LoadCFS.CFSInstance.LoadSection(cfsPath);
                    shape = LoadCFS.CFSInstance.GrossProperties();
                    profile = LoadCFS.CFSInstance.SectionProfile();
                }

                // Xl and Yb are used to shift the outline so the origin sits Xl right of its
                // leftmost point and Yb above its lowest point.
                var outline = LoadCFS.GetSectionOutline(profile, shape.Xl, shape.Yb);

                var i = LoadCFS.CalcI(new MomentsOfInertia(shape.Ix, shape.Iy, shape.Ixy), shape.Alpha);
                
                // The principal moduli are taken about the shifted origin, so they depend on the
                // outline having been moved first.
                var s = LoadCFS.PrincipalSectionModuli(new SectionModuli(shape.Sxt, shape.Sxb, shape.Syr, shape.Syl), shape.Alpha, i.Ia, i.Ib, outline);

                return new DB_CFS(section,user, dbName, category, cfsPath,
                    shape.Area, i.Ia, i.Ib, shape.J,
                    s.SAPlus, s.SAMinus, s.SBPlus, s.SBMinus, shape.Alpha, outline
                );
            }
            catch (Exception e) {
                // Any failure, including one from outline ordering, is rethrown with its category
                // and section. This lets the diagnostics point to the exact entry.
                throw new DataFileException(new BaseDataError("Failed to Load CFS Database", "Please check the database for errors (see diagnostics).", dbPath,
                    $"Category: {category}\nSection: {section}\n{e.Message}"));
            }
        }
        /// <summary>
        /// Copies a library into the user Shapes folder under the same file name. It returns null
        /// on success, a message when the user declines to overwrite, and the exception text on any
        /// failure.
        /// </summary>
        public static string Import(string sclPath, Func<string, bool> askToOverwrite) {
            try {
                var scl_file = new FileInfo(sclPath);
                var cfsl_path = $"{DataFolders.GetUserFolder("Shapes")}\\{scl_file.Name}";

                // askToOverwrite is only consulted when the destination already exists. A false
                // answer leaves the existing file untouched.
                if (File.Exists(cfsl_path) && !askToOverwrite(cfsl_path)) {
                    return "No shapes have been imported.";
                }

                File.Copy(sclPath, cfsl_path, overwrite: true);
                return null;
            }
            catch (Exception e) {
                return e.Message;
            }
        }
        public static string LibraryFilter => LoadCFS.mLibraryFilter;
        /// <summary>
        /// Holds two moments of inertia and their product term. After CalcI, Ia is the larger
        /// principal value, Ib the smaller, and Iab is 0.
        /// </summary>
        private class MomentsOfInertia {
            public double Ia { get; }
            public double Ib { get; }
            public double Iab { get; }
            public MomentsOfInertia(double ia, double ib, double iab) {
                Ia = ia;
                Ib = ib;
                Iab = iab;
            }
        }
        /// <summary>
        /// Holds the section moduli for the positive and negative side about each of two axes.
        /// </summary>
        private class SectionModuli {
            public double SAPlus { get; }
            public double SAMinus { get; }
            public double SBPlus { get; }
            public double SBMinus { get; }

            public SectionModuli(double saPlus, double saMinus, double sbPlus, double sbMinus) {
                SAPlus = saPlus;
                SAMinus = saMinus;
                SBPlus = sbPlus;
                SBMinus = sbMinus;
            }
        }
        /// <summary>
        /// Encodes a section as "file|category\section", for example "std.cfsl|Studs\S1". This is
        /// the path LoadSection is given.
        /// </summary>
        private static string CFSPath(string fileName, string category, string sectionDatabaseName) => $"{fileName}|{category}\\{sectionDatabaseName}";
        /// <summary>
        /// Yields lazily: every *.scl file, then every *.cfsl file. A missing directory yields
        /// nothing rather than failing.
        /// </summary>
        private static IEnumerable<FileInfo> GetCFSFiles(bool user) {
            var directory = LoadCFS.GetDirectory(user);
            if (directory.Exists) {
                foreach (var library in LoadCFS.LibaryFilters) {
                    foreach (var file in directory.GetFiles(library)) {
                        yield return file;
                    }
                }
            }
        }
        private static DirectoryInfo GetDirectory(bool user, string name = "Shapes") => user ? DataFolders.GetUserFolder(name) : DataFolders.GetIXRARIXFolder(name);
        /// <summary>
        /// Keeps the text after the last backslash, passes it through Remove with the extension
        /// list, and prefixes "CFS ".
        /// </summary>
        private static string DatabaseName(string rsgFileName) => "CFS " + rsgFileName.Split('\\').Last().Remove(LoadCFS.FileExtensions);
        /// <summary>
        /// Returns principal moments with the larger one first. With Ix=10, Iy=4 and Ixy=4: the
        /// average is 7 and the half-difference is 3, so the root of 9+16 is 5, giving 12 and 2.
        /// </summary>
        private static MomentsOfInertia CalcI(MomentsOfInertia geo, double alpha) {
            // An unrotated section whose x moment is already the larger needs no change. An
            // unrotated section with a larger y moment falls through to the formula, which puts
            // the larger moment first.
            if (alpha.IsZero() && geo.Ib <= geo.Ia) {
                return geo;
            }

            // At a quarter turn the axes swap directly and the product term is dropped.
            if (DoubleUtility.Equals(Math.Abs(alpha), Math.PI / 2)) {
                return new MomentsOfInertia(geo.Ib, geo.Ia, 0);
            }

            var min = geo.Ia;
            var max = geo.Ib;
            var product = geo.Iab;
            var average = (min + max) / 2;
            var difference = (min - max) / 2;
            var i1 = average + Math.Sqrt(difference * difference + product * product);
            var i2 = average - Math.Sqrt(difference * difference + product * product);

            // Max and Min fix the order regardless of which root is larger, so callers can treat
            // Ia as the major axis.
            return new MomentsOfInertia(Math.Max(i1, i2), Math.Min(i1, i2), 0);
        }
        /// <summary>
        /// With no rotation the library moduli are kept. Otherwise the outline is rotated into
        /// principal axes and each moment is divided by the extreme distances. For example, with
        /// I1=12, a top y of 3 and a bottom y of -2, this gives 4 and 6.
        /// </summary>
        private static SectionModuli PrincipalSectionModuli(SectionModuli geo, double Alpha, double I1, double I2, IEnumerable<IEnumerable<IArc2D>> geometry) {
            if (Alpha.IsZero()) {
                return geo;
            }

            // Abs is applied below because the minimum coordinates are normally negative.
            var bounds = PrincipleBounds(Alpha, geometry);

            return new SectionModuli(
                Math.Abs(I1 / bounds.MaximumPoint.Y),
                Math.Abs(I1 / bounds.MinimumPoint.Y),
                Math.Abs(I2 / bounds.MaximumPoint.X),
                Math.Abs(I2 / bounds.MinimumPoint.X)
            );
        }
        /// <summary>
        /// Rotates the start, middle and end point of every arc by -alpha about the origin, then
        /// takes their bounds. The midpoints account for arc bulges, though only approximately.
        /// </summary>
        private static IBox3D PrincipleBounds(double alpha, IEnumerable<IEnumerable<IArc2D>> geometry) => geometry.SelectMany(a => a.SelectMany(b => LoadCFS.Points(b))).Select(c => c.WithRotateAbout(Point3D.Origin, -alpha, Vector3D.GlobalZ)).Bounds();

        /// <summary>
        /// Converts each profile outline's sides to arcs and drops zero-length ones. Each outline
        /// is split into connected chains, every point is collected, and the chains are shifted by
        /// one common offset.
        /// </summary>
        private static List<List<Arc2D>> GetSectionOutline(ICFSShape profile, double distanceLeft, double distanceBottom) {
            var shapes = profile
                .Outlines.Select(o => o.Sides
                                        .Select(LoadCFS.ToArc2D)
                                        .Where(a => a != null)
                                        .ToList()
                                        .Map(LoadCFS.ReOrder))
                .ToList();
            var points = shapes
                .SelectMany(o => o)
                .SelectMany(oo => oo)
                .SelectMany(arc => LoadCFS.Points(arc))
                .ToList();
            // For example, with Xl=1.5 and a smallest x of -0.2, dx is -1.3. The leftmost point
            // therefore moves to -1.5, putting the origin Xl to its right.
            var dx = -(distanceLeft + points.Min(p => p.X));
            var dy = -(distanceBottom + points.Min(p => p.Y));

            // Flattening keeps each chain as its own list but drops which outline it came from.
            return shapes.SelectMany(o => o.Select(oo => oo.Shift(dx: dx, dy: dy).ToList())).ToList();
        }
        /// <summary>
        /// Consumes the given list, removing arcs as they are placed, and groups them into chains
        /// joined end to start. An empty list makes First throw, which BuildShape reports as a load
        /// error.
        /// </summary>
        private static List<List<Arc2D>> ReOrder(List<Arc2D> random) {
            var ordered = new List<List<Arc2D>>();
            var current = new List<Arc2D>();

            var start = random.First();
            // Transfer removes every arc occupying the same location in either direction, so
            // duplicate sides appear only once.
            Transfer(start, random, current);

            while (random.Any()) {
                var next = Next(start, random);

                // When nothing continues from the current end, the chain is closed and a new one
                // starts from the first remaining arc.
                if (next == null) {
                    ordered.Add(current);
                    current = new List<Arc2D>();
                    start = random.First();
                }
                else {
                    Transfer(next, random, current);
                    start = next;
                }
            }

            ordered.Add(current);
            return ordered;
        }
        private static IEnumerable<Arc2D> Shift(this List<Arc2D> ordered, double dx, double dy) {
            return ordered.TeeSequence(a => a.MoveBy(dx, dy));
        }
        private static void Transfer(Arc2D item, List<Arc2D> fromList, List<Arc2D> toList) {
            fromList.RemoveAll(arc => arc.IsSameLocation(item));
            toList.Add(item);
        }
        /// <summary>
        /// Prefers an arc that starts where the current one ends. Failing that, it takes one that
        /// ends there and reverses it, so each chain always runs start to end.
        /// </summary>
        private static Arc2D Next(Arc2D current, List<Arc2D> random) {
            var next = Next(current, random, c => c.StartPoint);

            if (next == null) {
                var reversed = Next(current, random, c => c.EndPoint);

                if (reversed == null) {
                    return null;
                }

                next = reversed.ReversedClone();
            }

            return next;
        }
        /// <summary>
        /// SingleOrDefault throws when more than one arc meets the same end point. That exception
        /// reaches BuildShape's catch.
        /// </summary>
        private static Arc2D Next(Arc2D current, List<Arc2D> random, Func<Arc2D, IPoint3D> getPoint) => random.SingleOrDefault(a => LoadCFS.SameLocation(current.EndPoint, getPoint(a)));
        private static IEnumerable<IPoint3D> Points(IArc2D arc) => new[] { arc.StartPoint, arc.MidPoint, arc.EndPoint };
        /// <summary>
        /// A side whose ends coincide becomes null and is filtered out. A zero sweep becomes a
        /// line, and any other sweep becomes an arc whose sign sets the direction.
        /// </summary>
        private static Arc2D ToArc2D(ISimpleArc2D a) {
            if (!a.HasLength()) {
                return null;
            }

            if (!LoadCFS.IsLine(a.SweepAngle)) {
                return LoadCFS.BuildArc(a);
            }

            return LoadCFS.BuildLine(a);
        }
        private static Arc2D BuildLine(ISimpleArc2D a) => new Arc2D(a.StartPoint.ToPoint3D(), a.EndPoint.ToPoint3D());
        private static Arc2D BuildArc(ISimpleArc2D a) => new Arc2D(a.StartPoint.ToPoint3D(), a.EndPoint.ToPoint3D(), a.CenterPoint.ToPoint3D(), a.SweepAngle > 0 ? Sweep.CounterClockwise : Sweep.Clockwise);
        private static bool HasLength(this ISimpleArc2D a) => !LoadCFS.SameLocation(a.StartPoint.ToPoint3D(), a.EndPoint.ToPoint3D());
        /// <summary>
        /// A fixed absolute tolerance of 1e-05 governs every end-point match, duplicate test and
        /// zero-length test.
        /// </summary>
        private static bool SameLocation(IPoint3D p1, IPoint3D p2) => p1.IsClose(p2, 1e-05);
        private static bool IsSameLocation(this Arc2D a, Arc2D b) => (LoadCFS.SameLocation(a.StartPoint, b.StartPoint) && LoadCFS.SameLocation(a.EndPoint, b.EndPoint))
            || (LoadCFS.SameLocation(a.StartPoint, b.EndPoint) && LoadCFS.SameLocation(a.EndPoint, b.StartPoint));
        private static Point3D ToPoint3D(this ISimplePoint p) => new Point3D(p.X, p.Y);
        private static bool IsLine(double sweepAngle) => sweepAngle.IsZero();

        /// <summary>
        /// Loads one section and sets the material values on the shared Calculation. It then checks
        /// each force and parameter pair in order, all while holding the lock.
        /// </summary>
        public static List<Return<CFSMemberUnity>> Check(string path, double fy, double fu, bool coldWork, IReadOnlyList<(CFSForces forces, CFSParameters parameters)> input, CancellationToken cancel) {
            Return<CFSMemberUnity> Run((CFSForces forces, CFSParameters parameters) i) {
                return RunCheck(i.forces, i.parameters);
            }

            Return<CFSMemberUnity> RunCheck(CFSForces forces, CFSParameters parameters) {
                // Cancellation is checked before the try, so the exception leaves Check instead of
                // becoming an error result.
                cancel.ThrowIfCancellationRequested();
                try {
                    // Every double is narrowed to float, and the enums are cast by their numeric
                    // value.
                    var Params = new MemberParams {
                        Cbx = (float)parameters.Cbx,
                        Cby = (float)parameters.Cby,
                        Cmx = (float)parameters.Cmx,
                        Cmy = (float)parameters.Cmy,
                        ex = (float)parameters.ex,
                        ey = (float)parameters.ey,
                        Kf = (float)parameters.Kf,
                        Kx = (float)parameters.Kx,
                        Ky = (float)parameters.Ky,
                        Kt = (float)parameters.Kt,
                        Lx = (float)parameters.Lx,
                        Ly = (float)parameters.Ly,
                        Lt = (float)parameters.Lt,
                        Lm = (float)parameters.Lm,
                        MxMax = (float)parameters.MxMax,
                        MyMax = (float)parameters.MyMax,
                        R = (float)parameters.R,
                        BracedFlange = (Flange)parameters.BracedFlange,
                        Spec = (Specification)parameters.Spec,
                        BucklingTheory = parameters.ElasticBuckling,
                        Pdelta = parameters.Pdelta
                    };
                    var Loads = new SectionForces {
                        Mx = (float)forces.Mx,
                        My = (float)forces.My,
                        P = (float)forces.P,
                        Vx = (float)forces.Vx,
                        Vy = (float)forces.Vy
                    };

                    MemberUnityCheck check = LoadCFS.CFSInstance.MemberCheck(Params, Loads, check: false);

                    return new CFSMemberUnity(
                        p: check.P,
                        vx: check.Vx,
                        vy: check.Vy,
                        mx: check.Mx,
                        my: check.My,
                        dx: check.Dx,
                        dy: check.Dy,
                        mxVy: check.MxVy,
                        myVx: check.MyVx,
                        pMxMy1: check.PMxMy1,
                        pMxMy2: check.PMxMy2,
                        warnings: LoadCFS.FlagNotes(check.Flags),
                        trace: check.Trace);
                }
                catch (Exception e) {
                    // The message converts to a Return carrying an error, which the take condition
                    // below tests.
                    return e.Message;
                }
            }

            // The section and Fy, Fu and ColdWork must be set before any check runs. ToList forces
            // the lazy Select to finish inside the lock.
            lock (LoadCFS.mLock) {
                LoadCFS.CFSInstance.LoadSection(path);
                LoadCFS.CFSInstance.Fy = (float)fy;
                LoadCFS.CFSInstance.Fu = (float)fu;
                LoadCFS.CFSInstance.ColdWork = coldWork;
                return input.Select(Run).TakeUntilInclusive(r => r.Error != null).ToList();
            }
        }
        /// <summary>
        /// Adds one message for each set flag, in a fixed order. No flags gives an empty list.
        /// </summary>
        internal static IReadOnlyList<string> FlagNotes(NoteFlags Flags) {
            var issues = new List<string>();
            if (Flags.HasFlag(NoteFlags.cylindricalTubeExceedsMax)) {
                issues.Add("D/t exceeds maximum for cylindrical tube.");
            }
            if (Flags.HasFlag(NoteFlags.widthThicknessExceedsMax)) {
                issues.Add("w/t exceeds maximum for an element.");
            }
            if (Flags.HasFlag(NoteFlags.DepthExceedsForStiffners)) {
                issues.Add("D/w exceeds maximum for an edge stiffener.");
            }
            if (Flags.HasFlag(NoteFlags.stiffnerAngle)) {
                issues.Add("Edge stiffener angle outside limits.");
            }
            if (Flags.HasFlag(NoteFlags.KLRExceedsMax)) {
                issues.Add("KL/r exceeds maximum for a column member.");
            }
            if (Flags.HasFlag(NoteFlags.sheathedColumnFailReq)) {
                issues.Add("Sheathed column: Section does not meet all req’s for sheathed column provisions.");
            }
            if (Flags.HasFlag(NoteFlags.sheathedColumnFastenerAssumption)) {
                issues.Add("Sheathed column: Fastener assumed to be at middle of flange.");
            }
            if (Flags.HasFlag(NoteFlags.connectorSpacingNotInRange)) {
                issues.Add("Connector spacing: a/ri exceeds 0.5KL/r.");
            }
            if (Flags.HasFlag(NoteFlags.yieldStressMax)) {
                issues.Add("Yield stress exceeds Specification limit.");
            }
            return issues;
        }
    }
}
