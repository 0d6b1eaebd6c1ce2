/*
 * A plate element created by meshing adds the ID of its source area to the base plate. It draws
 * nothing, does not accept project assignment, and reports deletion whenever a referenced object
 * changes. In the binary stream the area ID follows the base plate data, between two version
 * markers. The XML form carries only the base plate data, so a plate made by the default
 * constructor and read from XML keeps an area ID of -1.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Materials;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Meshing
{
    public class MeshedPlate : Structure.Plate
    {

        #region Fields

        private int mAreaID;

        #endregion

        #region Creator
        public MeshedPlate()
        {
            // -1 is the value kept until a constructor argument or a binary Read supplies the area
            // ID.
            mAreaID = -1;
        }

        public MeshedPlate(string name, IEnumerable<Structure.Node> nodes, double thickness, 
            bool membraneOnly, Material mat, double stiffnessFactor, int areaID)
            : base (name, nodes, thickness, membraneOnly, mat, stiffnessFactor)
        {
            mAreaID = areaID;
        }

        public MeshedPlate(MeshedPlate toCopy)
            : base(toCopy)
        {
            mAreaID = toCopy.mAreaID;
        }
        #endregion

        #region Overrides

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            Debugging.CheckCondition(false);
        }
        #endregion

        #region Properties

        public int AreaID
        {
            get { return mAreaID; }
        }
        #endregion
        #region implementation
        protected override void CreateVisual()
        {
        }
        #endregion

        #region Event Handlers
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            // Every notification from a referenced object is forwarded as a deletion of this
            // plate.
            NotifyDelete(args);
        }
        #endregion
        #region Data Serialization

        public override void Write(System.IO.BinaryWriter stream)
        {
            stream.Write(20140923);

            base.Write(stream);

            // The area ID goes after the base data, so Read takes it at the same point, right
            // after base.Read.
            stream.Write(mAreaID);

            stream.Write(20140923);
        }

        public override void Read(System.IO.BinaryReader stream, IReadReference project)
        {
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "MeshedPlate", 20140923);

            base.Read(stream, project);

            mAreaID = stream.ReadInt32();

            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }

        public override void Read(XElement xNode, IReadReference project)
        {
            base.Read(xNode, project);
        }
        #endregion serialization
    }
}
