using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using static IXRARIX.Core.Utility.DXFSupport;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Asks what to make of the objects of a DXF file: which layers, which kinds of entity as which
    /// model objects, the file's units and scale, and where to insert them. New objects take the
    /// project's next templates.
    /// </summary>
    public partial class ImportDXF : Window, IDXFImportControl
    {
        private readonly Action<bool> mBroadcastBusy;
        private double mMultiplyBy;
        private int mSegments;
        private Point3D mInsertionPoint;

        public ImportDXF(Window owner, Action<bool> broadcastBusy)
        {
            mMultiplyBy = 1;
            mSegments = 24;
            mInsertionPoint = new Point3D(0, 0, 0);
            Owner = owner;
            mBroadcastBusy = broadcastBusy ?? (x => { });
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Lists the layers with what each holds, offers only the kinds of entity the file has and
        /// shows its extents.
        /// </summary>
        public void SetInitialCounts(IReadOnlyList<CadFileInformation> information, Point3D min, Point3D max)
        {
            foreach (var layer in information.Where(l => !l.IsEmpty))
            {
                mLayersList.Items.Add(new CheckBox
                {
                    Content = $"{layer.LayerName} ({layer.pointCount + layer.lineCount + layer.polyLineCount + layer.circleCount + layer.ellipseCount + layer.arcCount + layer.solidCount + layer.closedPolyLineCount} objects)",
                    Tag = layer.LayerName,
                    IsChecked = true,
                });
            }

            int points = information.Sum(l => l.pointCount);
            int lines = information.Sum(l => l.lineCount + l.polyLineCount);
            int arcs = information.Sum(l => l.arcCount);
            Offer(points, mLoadPointsCheckBox, mPointSupportsCheckBox, mVerticesCheckBox);
            Offer(lines, mLineSupportLinesCheckBox, mBeamLinesCheckBox);
            Offer(arcs, mLineSupportArcsCheckBox, mBeamArcsCheckBox);
            Offer(information.Sum(l => l.circleCount), mSlabCirclesCheckBox);
            Offer(information.Sum(l => l.ellipseCount), mSlabEllipsesCheckBox);
            Offer(information.Sum(l => l.closedPolyLineCount), mSlabPolylinesCheckBox);
            Offer(information.Sum(l => l.solidCount), mSlabSolidsCheckBox);
            // Points, lines and arcs can each become one kind of object only: the first is ticked.
            mLoadPointsCheckBox.IsChecked = points > 0;
            mBeamLinesCheckBox.IsChecked = lines > 0;
            mBeamArcsCheckBox.IsChecked = arcs > 0;

            mMultiplyTextBox.Text = "1";
            mSegmentsTextBox.Text = mSegments.ToString();
            mInsertXTextBox.Text = Unit.show(ETUnit.LENGTH_LARGE_UNIT, 0);
            mInsertYTextBox.Text = Unit.show(ETUnit.LENGTH_LARGE_UNIT, 0);
            foreach (var item in Unit.unitOptionNames(ETUnit.LENGTH_LARGE_UNIT))
            {
                mUnitsCombo.Items.Add(item);
            }
            int index = mUnitsCombo.Items.IndexOf(Unit.showUnit(ETUnit.LENGTH_LARGE_UNIT));
            mUnitsCombo.SelectedIndex = index >= 0 ? index : 0;
            mExtentsText.Text = $"File extents: ({min.X:G6}, {min.Y:G6}) to ({max.X:G6}, {max.Y:G6})";
        }

        private static void Offer(int count, params CheckBox[] boxes)
        {
            foreach (var box in boxes)
            {
                box.Content = $"{count} {box.Content}";
                box.IsEnabled = count > 0;
            }
        }

        public bool CollectInput()
        {
            // The window is busy while the file is read; the user answers here.
            mBroadcastBusy(false);
            bool result = ShowDialog() == true;
            mBroadcastBusy(true);
            return result;
        }

        public bool ImportLoadPoints => mLoadPointsCheckBox.IsChecked == true;
        public bool ImportPointSupportsPoints => mPointSupportsCheckBox.IsChecked == true;
        public bool ImportVertices => mVerticesCheckBox.IsChecked == true;
        public bool ImporLineSupportLines => mLineSupportLinesCheckBox.IsChecked == true;
        public bool ImportBeamLines => mBeamLinesCheckBox.IsChecked == true;
        public bool ImporLineSupportArcs => mLineSupportArcsCheckBox.IsChecked == true;
        public bool ImportBeamArcs => mBeamArcsCheckBox.IsChecked == true;
        public bool ImportSlabCircles => mSlabCirclesCheckBox.IsChecked == true;
        public bool ImportSlabEllipse => mSlabEllipsesCheckBox.IsChecked == true;
        public bool ImportSlabPolylines => mSlabPolylinesCheckBox.IsChecked == true;
        public bool ImportSlabSolids => mSlabSolidsCheckBox.IsChecked == true;

        public List<string> ImportLayers => mLayersList.Items.OfType<CheckBox>().Where(c => c.IsChecked == true).Select(c => (string)c.Tag).ToList();

        public bool UserLayerNames => mUserLayerNamesCheckBox.IsChecked == true;

        public int ArcCircleSegments => mSegments;

        /// <summary>
        /// What model coordinates are divided by to give file coordinates, the inverse of what
        /// file coordinates are multiplied by to give model coordinates.
        /// </summary>
        public double UnitFactor => Unit.unitFactor(ETUnit.LENGTH_LARGE_UNIT, mUnitsCombo.SelectedItem.ToString()) / mMultiplyBy;

        public bool SwapYandZ => mSwapYandZCheckbox.IsChecked == true;

        public IPoint3D InsertionPoint => mInsertionPoint;

        public Area Slab => CB.Controller.Project.NextAreaTemplate;
        public LoadPoint PointLoadPoint => new LoadPoint("LP", new Point3D(0, 0, 0));
        public PointSupport PointSupport => new PointSupport("P", new Point3D(0, 0, 0));
        public Member LineSupport => CB.Controller.Project.NextLineSupportTemplate;
        public Member Beam => CB.Controller.Project.NextBeamTemplate;

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (double.TryParse(mMultiplyTextBox.Text, out mMultiplyBy) == false || mMultiplyBy <= 0)
            {
                MessageBox.Show("Please enter a positive value in the Multiply DXF File Coordinates By box.");
                return;
            }
            if (int.TryParse(mSegmentsTextBox.Text, out mSegments) == false || mSegments < 3)
            {
                MessageBox.Show("Please enter at least 3 segments per circle.");
                return;
            }
            ETUnitError errorX = ETUnitError.NO_UNIT_ERROR;
            ETUnitError errorY = ETUnitError.NO_UNIT_ERROR;
            double x = Unit.parse(ETUnit.LENGTH_LARGE_UNIT, mInsertXTextBox.Text, ref errorX);
            double y = Unit.parse(ETUnit.LENGTH_LARGE_UNIT, mInsertYTextBox.Text, ref errorY);
            if (errorX != ETUnitError.NO_UNIT_ERROR || errorY != ETUnitError.NO_UNIT_ERROR)
            {
                MessageBox.Show("Please enter a valid insertion point.");
                return;
            }
            mInsertionPoint = new Point3D(x, y, 0);
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
