using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Extensions;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending
{
    public class BasePlateLink
    {
        private readonly FileInfo mVAConnectPath;

        /// <summary>
        /// This is a single shared instance, so the file association is looked up only once, when
        /// the instance is first used.
        /// </summary>
        public static readonly BasePlateLink Instance = new BasePlateLink();

        [DllImport("User32")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);

        private BasePlateLink()
        {
            // The tool is found through the program associated with .vcbp files. If there is no
            // association, the path may not exist, and IsVAConnectInstalled then reports false.
            string path = FileAssociation.GetExecFileAssociatedToExtension(".vcbp", null);

            mVAConnectPath = (path != null) ? new FileInfo(path) : null;
        }

        public void DesignSelected(IReadOnlyProject project)
        {
            Messenger m = new Messenger(this, project);
            m.ShowDialog();            
        }

        public bool IsVAConnectInstalled
        {
            get { return mVAConnectPath != null && mVAConnectPath.Exists; }
        }

        private Task<string> RunVAConnect(string xmlPath)
        {
            // The task completes when the process exits, not when it starts. A missing tool
            // completes it at once with a message, so the caller still awaits a result.
            var tcs = new TaskCompletionSource<string>();
            if (!IsVAConnectInstalled)
            {
                tcs.SetResult("VAConnect is not installed on this machine.");
                return tcs.Task;
            }

            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(mVAConnectPath.FullName);
            process.StartInfo.Arguments = xmlPath;

            // Exited is only raised when EnableRaisingEvents is set before Start.
            process.EnableRaisingEvents = true;
            // This handler runs on a thread-pool thread. The awaiting code in Run resumes on the
            // UI thread it started from. The process is disposed only once the task is done and
            // its window handle has been read below.
            process.Exited += (x, y) =>
                {
                    string result = (process.ExitCode == 0) ? "Base plate design is finished" : "Base plate design may not have succeeded.";
                    tcs.SetResult(result);
                };

            process.Start();
            // The wait gives the new process time to create its main window. A handle read earlier
            // may be zero.
            Thread.Sleep(500);
            SetForegroundWindow(process.MainWindowHandle);
            tcs.Task.ContinueWith(t => process.Dispose());

            return tcs.Task;
        }

        private class WriteResult
        {
            public readonly string Error;
            public readonly string Path;

            public bool Worked { get { return Error == null; } }

            /// <summary>
            /// The single string holds either the file path (when it worked) or the error text.
            /// Worked is true exactly when Error is null.
            /// </summary>
            public WriteResult(bool worked, string result)
            {
                Error = worked ? null : result;
                Path = worked ? result : null;
            }
        }

        private async Task<WriteResult> WriteDataFile(IReadOnlyProject project)
        {
            // The file is built on a thread-pool thread so that the UI stays responsive.
            // Exceptions thrown there come back through the await in Run.
            return await Task.Run(() => TryWriteDataFile(project));
        }

        private WriteResult TryWriteDataFile(IReadOnlyProject project)
        {
            List<LoadPoint> pts = project.LoadPoints.Where(c => c.IsSelected).ToList();
            // No selection gives an error result instead of an exception. The Messenger shows the
            // message and waits for the OK button.
            if (!pts.Any()) { return new WriteResult(false, "Please select load points for base plate design."); }

            LoadPoint first = pts[0];
            // Every point is compared with the first one, so together they must all share one
            // section. The tolerance of 0.01 means that widths of 12.00 and 12.009 count as the
            // same.
            if (!pts.All(c => HasSameCrossSection(c, first))) { return new WriteResult(false, "All selected load points must have the same cross-section for base plate design."); }

            XElement root = new XElement("BasePlateProject");
            root.Add(new XElement("Parent", "Controller"));
            root.Add(new XElement("DateTime", DateTime.Now.ToString()));

            XElement connection = new XElement("Connection");
            root.Add(connection);
            connection.Add(new XElement("Name", string.Format("{0} {1} Load Point(s)", pts.Count, Controller<Project, Change>.ProductName)));

            XElement column = new XElement("Column");
            connection.Add(column);

            XElement shape = new XElement("ConnectionShape");
            // The shape is taken from the first point only. This relies on the cross-section check
            // above. Squares are sent as rectangles with their own width and height.
            switch (first.Shape)
            {
                case LoadPointShape.Rectangle:
                case LoadPointShape.Square:
                    shape.Add(new XElement("ShapeType", "RECTANGLE"));
                    shape.Add(new XElement("YDimension", first.Height));
                    shape.Add(new XElement("XDimension", first.Width));
                    break;

                case LoadPointShape.Circle:
                    shape.Add(new XElement("ShapeType", "CIRCLE"));
                    shape.Add(new XElement("Diameter", first.Radius * 2));
                    break;

                // Octagons and any unlisted shape end the write with an error before a file is
                // made.
                case LoadPointShape.Octagon:
                default:
                    shape = null;
                    break;
            }
            if (shape == null) { return new WriteResult(false, "Base plate design is not supported for the current load point shape."); }
            column.Add(shape);

            XElement pedestal = new XElement("Pedestal");
            double fc = project.Model.Concrete.Fc;
            pedestal.Add(new XElement("Fc", fc));

            // The thinnest slab under any selected point is used, so the pedestal is governed by
            // the worst case.
            double thickness = pts.Min(c => project.Model.Thickness(c.X, c.Y));
            pedestal.Add(new XElement("Thickness", thickness));
            connection.Add(pedestal);

            Criteria criteria = project.Criteria;

            XElement crit = new XElement("DesignCriteria");
            root.Add(crit);

            XElement omega = new XElement("Omega");
            omega.Add(new XElement("X", criteria.OmegaX));
            omega.Add(new XElement("Y", criteria.OmegaY));
            omega.Add(new XElement("Z", criteria.OmegaZ));
            crit.Add(omega);

            XElement rho = new XElement("Rho");
            rho.Add(new XElement("X", criteria.RhoX));
            rho.Add(new XElement("Y", criteria.RhoY));
            rho.Add(new XElement("Z", criteria.RhoZ));
            crit.Add(rho);

            crit.Add(new XElement("SDS", criteria.SDS));
            crit.Add(new XElement("SeismicType5", criteria.Type5Irregularity));
            crit.Add(new XElement("SDC", criteria.SeismicDesignCategory));

            crit.Add(new XElement("ProjectName", criteria.ProjectTitle));
            crit.Add(new XElement("Billing", criteria.BillingInformation));
            crit.Add(new XElement("OPS", (DateTime.Now.Day % 2 == 0) ? 941 : 1164));

            crit.Add(new XElement("IsTrial", LicenseeInformation.IsFreeTrial));
            crit.Add(new XElement("EngineerName", LicenseeInformation.Engineer));
            crit.Add(new XElement("EngineerCompany", LicenseeInformation.Company));
            crit.Add(new XElement("EngineerEmail", LicenseeInformation.Email));

            XElement loading = new XElement("Loading");
            root.Add(loading);

            var coll = new LoadSetCollection();
            foreach (var factored in project.LoadManager.FactoredCombinations)
            {
                // Only strength combinations are written. Service and other combination types are
                // skipped.
                if (factored.CombinationType != CombinationType.Strength) { continue; }
                
                foreach (var loadPoint in pts)
                {
                    // One reaction is made per point and per strength combination. It starts at
                    // zero and the factored cases are added into it.
                    LoadPointReaction reaction = coll.CreateReaction(loadPoint, factored.Name);

                    foreach (var pair in factored.CasesAndFactors)
                    {
                        double factor = pair.Value;
                        // Loads are matched to the load point by reference identity and not by
                        // name. Only the first PointLoad on that point in each case counts. A case
                        // with no load on this point gives null, which Superimpose ignores.
                        PointLoad load = pair.Key.Loads.Select(c => c as PointLoad).FirstOrDefault(l => l != null && l.DataElement == loadPoint);
                        reaction.Superimpose(load, factor);
                    }
                }
            }
            // Rotation happens once, after every case has been added. Rotating a sum gives the
            // same result as summing rotated loads, so each reaction is rotated only once.
            coll.TransformToLocal();
            // Write is lazy (yield). The sets are enumerated when the Loading element adds them,
            // which is still inside this method.
            IEnumerable<XElement> loads = coll.Write();
            loading.Add(loads);

            string file = DataFolders.GetTempFile(".xml");

            XDocument xml = new XDocument(root);
            xml.Save(file);

            return new WriteResult(true, file);
        }

        /// <summary>
        /// The checks are shape, then size, then rotation. Circles and octagons compare radius, and
        /// other shapes compare width and height. Theta must also match, because the loads are
        /// written in each point's local axes while only one section is sent.
        /// </summary>
        private static bool HasSameCrossSection(LoadPoint a, LoadPoint c)
        {
            if (a.Shape != c.Shape) { return false; }

            if (LoadPointShape.Circle == a.Shape ||
                LoadPointShape.Octagon == a.Shape)
            {
                if (!DoubleUtility.EqualsWithTolerance(a.Radius, c.Radius, 0.01)) { return false; }
            }
            else
            {
                if (!DoubleUtility.EqualsWithTolerance(a.Width, c.Width, 0.01)) { return false; }

                if (!DoubleUtility.EqualsWithTolerance(a.Height, c.Height, 0.01)) { return false; }
            }

            if (!DoubleUtility.EqualsWithTolerance(a.Theta, c.Theta, 0.01)) { return false; }

            return true;
        }

        private class LoadSetCollection : IEnumerable<LoadSet>
        {
            private Dictionary<LoadPoint, LoadSet> mLoadSets;

            public LoadSetCollection()
            {
                mLoadSets = new Dictionary<LoadPoint, LoadSet>();
            }

            /// <summary>
            /// There is one LoadSet per load point, keyed by reference and created the first time
            /// it is needed.
            /// </summary>
            public LoadSet GetOrAdd(LoadPoint loadPoint)
            {
                if (!mLoadSets.ContainsKey(loadPoint))
                {
                    string nameAttempt = loadPoint.Name;
                    string name = MakeSetName(nameAttempt);
                    mLoadSets[loadPoint] = new LoadSet(name);
                }

                return mLoadSets[loadPoint];
            }

            private string MakeSetName(string nameAttempt)
            {
                // The name generator is called with the names of the existing sets. Points that
                // share a name still get distinct set names in the XML.
                return NameGenerator.Generate(nameAttempt, n => !mLoadSets.Values.Any(s => s.Name == n), false);
            }

            public LoadPointReaction CreateReaction(LoadPoint loadPoint, string caseName)
            {
                return GetOrAdd(loadPoint).CreateAndAdd(caseName);
            }

            public void TransformToLocal()
            {
                foreach (var pair in mLoadSets)
                {
                    LoadPoint lp = pair.Key;
                    LoadSet set = pair.Value;
                    set.Transform(lp.Theta);
                }
            }

            public IEnumerable<XElement> Write()
            {
                foreach (LoadSet set in this)
                {
                    // A set whose reactions are all zero produces no XML. If every set is zero,
                    // Loading stays empty.
                    if (!set.HasNonZeroLoads) { continue; }

                    yield return set.Write();
                }
            }

            public IEnumerator<LoadSet> GetEnumerator()
            {
                return mLoadSets.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        private class LoadSet : IEnumerable<LoadPointReaction>
        {
            private string mName;
            private Dictionary<string, LoadPointReaction> mLoads;
            public string Name
            {
                get
                {
                    return mName;
                }
                private set
                {
                    mName = value;
                }
            }

            public LoadSet(string setName)
            {
                Name = setName;
                mLoads = new Dictionary<string, LoadPointReaction>();
            }

            public LoadPointReaction CreateAndAdd(string caseName)
            {
                string generatedName = MakeCaseName(caseName);
                mLoads[generatedName] = new LoadPointReaction();
                return mLoads[generatedName];
            }

            public void Transform(double theta)
            {
                foreach (var kvp in this)
                {
                    kvp.Transform(theta);
                }
            }

            public XElement Write()
            {
                XElement set = new XElement("LoadSet");
                set.Add(new XElement("Name", Name));

                XElement factored = new XElement("FactoredStrengthCaseResults");
                set.Add(factored);

                foreach (var kvp in mLoads)
                {
                    XElement column = new XElement("ColumnReactions");
                    column.Add(new XElement("FactoredCaseName", kvp.Key));
                    column.Add(kvp.Value.Write());
                    factored.Add(column);
                }
                return set;
            }

            public bool HasNonZeroLoads { get { return this.Any(l => !l.IsZero); } }

            private string MakeCaseName(string nameAttempt)
            {
                // If a combination name repeats for the same point, a new unique case name is
                // made, so the earlier reaction is not overwritten.
                return NameGenerator.Generate(nameAttempt, n => !mLoads.ContainsKey(n), false);
            }

            public IEnumerator<LoadPointReaction> GetEnumerator()
            {
                return mLoads.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        private class LoadPointReaction
        {
            private Vector3D mForces;
            private Vector3D mMoments;

            public LoadPointReaction()
            {
                mForces = new Vector3D();
                mMoments = new Vector3D();
            }

            public void Superimpose(PointLoad load, double factor)
            {
                if (load == null) { return; }
                // A factor close to zero adds nothing, so the sums are left untouched.
                if (!DoubleUtility.NotZero(factor)) { return; }

                mForces.X += load.Fx * factor;
                mForces.Y += load.Fy * factor;
                mForces.Z += load.Fz * factor;

                mMoments.X += load.Mx * factor;
                mMoments.Y += load.My * factor;
                mMoments.Z += load.Mz * factor;

                // The assertion checks the running total after each case is added, not only the
                // final sum.
                Debugging.AssertCondition(DoubleUtility.IsZero(mMoments.Z), "shouldn't have a load point moment about the Z axis");
            }

            public void Transform(double theta)
            {
                // A zero angle means the global and local axes match, so no rotation is needed.
                if (DoubleUtility.IsZero(theta)) { return; }

                Transform(mForces, theta);
                Transform(mMoments, theta);
            }

            private void Transform(Vector3D vector, double theta)
            {
                double cos = Math.Cos(theta);
                double sin = Math.Sin(theta);

                double x = (cos * vector.X) + (sin * vector.Y);
                double y = (-sin * vector.X) + (cos * vector.Y);
                
                vector.X = x;
                vector.Y = y;
            }

            public XElement Write()
            {
                XElement l = new XElement("Loads");
                l.Add(new XElement("Fx", mForces.X));
                l.Add(new XElement("Fy", mForces.Y));
                l.Add(new XElement("Fz", mForces.Z));
                // Mz is not written. Superimpose asserts that the moment about Z stays at zero.
                l.Add(new XElement("Mx", mMoments.X));
                l.Add(new XElement("My", mMoments.Y));
                return l;
            }

            public bool IsZero { get { return mForces.IsZeroLength() && mMoments.IsZeroLength(); } }
        }

        private class Messenger : Window
        {
            private static readonly SolidColorBrush errorBrush = new SolidColorBrush(Colors.DarkRed);

            private Paragraph para;
            private ProgressBar progress;

            private BasePlateLink parent;
            private IReadOnlyProject model;
            private Button okButton;

            public Messenger(BasePlateLink _parent, IReadOnlyProject _model)
            {
                parent = _parent;
                model = _model;

                this.WindowStyle = WindowStyle.None;
                this.Title = Controller<Project, Change>.ProductName;
                this.Width = 500;
                this.Height = 225;
                this.ResizeMode = ResizeMode.NoResize;

                this.Owner = Application.Current.MainWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                FlowDocument doc = new FlowDocument();

                para = new Paragraph();
                doc.Blocks.Add(para);
                para.TextAlignment = TextAlignment.Center;
                para.FontSize = 18;
                para.Inlines.Add(new Run("Base Plate Design"));

                // Later calls to Log add to this second paragraph, not to the title.
                para = new Paragraph();
                doc.Blocks.Add(para);

                FlowDocumentScrollViewer rich = new FlowDocumentScrollViewer();
                rich.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                rich.Document = doc;

                DockPanel sp = new DockPanel();
                sp.LastChildFill = true;

                progress = new ProgressBar();
                progress.Height = 10;
                progress.IsIndeterminate = true;
                progress.Margin = new Thickness(10);
                progress.Visibility = Visibility.Hidden;

                DockPanel.SetDock(progress, Dock.Bottom);

                sp.Children.Add(progress);
                sp.Children.Add(rich);

                Grid panel = new Grid();
                RowDefinition row1 = new RowDefinition();
                panel.RowDefinitions.Add(row1);

                RowDefinition row2 = new RowDefinition();
                row2.Height = GridLength.Auto;
                panel.RowDefinitions.Add(row2);

                Grid.SetRow(sp, 0);
                panel.Children.Add(sp);
                
                
                okButton = new Button();
                okButton.Content = "OK";
                okButton.Click += (x, y) =>
                {
                    StartClose(false);
                };
                okButton.Height = 25;
                okButton.Width = 75;
                okButton.Margin = new Thickness(10);
                okButton.HorizontalAlignment = HorizontalAlignment.Right;
                okButton.Visibility = Visibility.Collapsed;
                Grid.SetRow(okButton, 1);
                panel.Children.Add(okButton);

                Border border = new Border();
                border.BorderThickness = new Thickness(1);
                border.BorderBrush = new SolidColorBrush(Colors.Black);
                border.Child = panel;
                this.Content = border;

                // A window without a border needs AllowsTransparency, which must be set before the
                // window is shown, so that the opacity fades work.
                this.AllowsTransparency = true;
                this.Opacity = 0;

                this.Loaded += Messenger_Loaded;
            }

            private void Messenger_Loaded(object sender, RoutedEventArgs e)
            {
                // The handler is removed so that the fade in and the work start only once.
                this.Loaded -= Messenger_Loaded;
                DoubleAnimation animation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(1));
                // The work starts only after the fade in has finished.
                animation.Completed += (x,y) => Run();
                this.BeginAnimation(Window.OpacityProperty, animation);
            }

            private async void Run()
            {
                this.progress.Visibility = Visibility.Visible;
                this.Log("Preparing data for VAConnect...", false);

                // If the write fails, the error text is shown and the window waits for OK instead
                // of closing.
                WriteResult xmlResult = await parent.WriteDataFile(model);
                this.Log(" Done", true);
                this.Log("", true);

                string result = xmlResult.Error;

                if (xmlResult.Worked)
                {
                    this.Log("Launching VAConnect...", false);

                    // The task is started before the status lines are logged, so "Done" means the
                    // tool was launched, not that it finished.
                    var future = parent.RunVAConnect(xmlResult.Path);
                    this.Log(" Done", true);
                    this.Log(string.Format("Close VAConnect to return to {0}.", Controller<Project, Change>.ProductName), true);
                    this.Log("", true);

                    // The result text is not shown, and the window closes on its own for every
                    // outcome.
                    result = await future;
                    this.StartClose(false);
                }
                else
                {
                    this.LogError(result, true);
                    this.Log("", true);
                    this.StartClose(true);
                }
            }

            private void LogError(string msg, bool newLine)
            {
                 this.Log(msg, newLine, errorBrush);
            }

            private void Log(string msg, bool newLine, SolidColorBrush brushOverride = null)
            {
                msg += (newLine) ? "\n" : "";

                Run r = new Run(msg);
                // Without an override, the run keeps its default foreground.
                r.Foreground = brushOverride ?? r.Foreground;

                para.Inlines.Add(r);
            }

            /// <summary>
            /// With useButton the window stays open until OK is clicked. Otherwise three 300 ms
            /// ticks (about 0.9 s) pass before a 1 s fade out and Close.
            /// </summary>
            private void StartClose(bool useButton)
            {
                if (useButton)
                {
                    // The height is raised to make room for the OK row that becomes visible.
                    this.Height = 250;
                    progress.Visibility = Visibility.Collapsed;
                    okButton.Visibility = Visibility.Visible;
                    return;
                }

                Log("Returning to " + Controller<Project, Change>.ProductName, false);

                int ticks = 0;
                DispatcherTimer t = new DispatcherTimer();
                t.Tick += (o, e) =>
                {
                    ticks++;

                    if (ticks == 3)
                    {
                        t.Stop();
                        progress.Visibility = Visibility.Hidden;

                        DoubleAnimation da = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(1));
                        da.Completed += (s, a) => Close();
                        BeginAnimation(Window.OpacityProperty, da);
                    }
                };
                t.Interval = new TimeSpan(0, 0, 0, 0, 300);
                t.Start();
            }
        }
    }
}
