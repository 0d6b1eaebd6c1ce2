/*
 * A node created by meshing keeps the base node's data and serialization but draws nothing and
 * does not accept project assignment. Any change in an object it references becomes a deletion
 * notice for this node. Its binary form wraps the base node data between two identical version
 * markers, and its XML form is the base node's alone.
 */
using System;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Engineering;

namespace IXRARIX.VisualAnalysis.Data.Meshing
{
    public class MeshedNode : Structure.Node
    {
        #region Creator

        public MeshedNode()
        {
        }

        public MeshedNode(IPoint3D location, string name)
            : base(location, name)
        {
        }

        public MeshedNode(MeshedNode otherMeshedNode)
            : base(otherMeshedNode)
        {
        }
        #endregion

        #region Overrides

        public override void PrivateProjectAssignment(IBaseData idata)
        {
            // This checks a constant false condition, so reaching this method is itself the case
            // Debugging reports.
            Debugging.CheckCondition(false);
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
            // Any change to a referenced object, whatever its kind, is passed on as a deletion of
            // this node.
            NotifyDelete(args);
        }

        protected override bool SideSupportApplies(AreaSide side)
        {
            // A side counts only when its support restrains at least one degree of freedom.
            return side.Support.DOFs != SupportDOFs.None;
        }
        #endregion
  
        #region Data Serialization
  
        public override void Write(System.IO.BinaryWriter stream)
        {
            stream.Write(20140923); // Version Number

            base.Write(stream);
            
            stream.Write(20140923); // Version Number
        }

        public override void Read(System.IO.BinaryReader stream, IReadReference project)
        {
            // Read order mirrors Write, and DoubleCheckVersion compares the trailing marker with
            // the version returned here.
            int version = Core.Interfaces.ReadFile.CheckVersion(stream, "MeshedNode", 20140923);

            base.Read(stream, project);

            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
        }

        public override void Read(XElement xNode, IReadReference project)
        {
            base.Read(xNode, project);
        }
        #endregion serialization
    }
}
