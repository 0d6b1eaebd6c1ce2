using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Core.Interfaces;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Members;
using IXRARIX.ConcreteBending.Data.Structure;
using System.IO;
using IXRARIX.Design.Members.Results;



namespace IXRARIX.ConcreteBending.Data.Design.Beams
{
    /// <summary>
    /// Contains design-related functionality for <see cref="Member"/> data. Parallels members added to a <see cref="MemberGroup"/>.
    /// </summary>
    public class DesignMember : BaseData, ILine3D, IVector3D
    {
        #region Methods and Functions

        /// <summary>
        /// Creates a good-default DesignMember.
        /// </summary>
        public DesignMember() : base("DesignMember")
        {
            mMember = null;
            mCheck = null;
            mConcreteBeamParams = GoodDefaultParams();
            mDisableChecks = false;
        }
        
        /// <summary>
        /// Creates a bare-bones good default design member, and assigns it to the Member. The Design Member uses the properties of its underlying member, and any information it holds in addition to them.
        /// </summary>
        /// <param name="member">Member to which this DesignMember should attach.</param>
        public DesignMember(Member member) : base("DesignMember")
        {
            Debugging.AssertObject( member, "member sent to DesignMember");
            mMember = member;
            // The parameterless constructor attaches no member and subscribes to nothing, so
            // Length, Name and the geometry accessors need a member from this constructor, from
            // Read or from project assignment before they are used.
            mMember.ChangeEvent += OnReferenceNotification;
            mCheck = null;
            mConcreteBeamParams = GoodDefaultParams();
            mDisableChecks = false;
        }
        public DesignMember( DesignMember toCopy) : base(toCopy)
        {
            // The copy shares the same member, results and parameter objects as the original and
            // does not subscribe to the member's change event.
            mMember = toCopy.Member;
            mCheck = toCopy.Check;
            mConcreteBeamParams = toCopy.ConcreteBeamParams;
            mDisableChecks = toCopy.DisableChecks;
        }

        private static ConcreteBeamParameters GoodDefaultParams()
        {
            // The defaults give two top continuous bars and two bottom continuous bars of the same
            // size, no shear reinforcement, and checking at each limit state.
            return new ConcreteBeamParameters( 1.0, false,
                default(double?), null, null, SizeConstraint.None, ConcreteCodes.Default, false, false, ConcreteBeamCover.Default,
                12,0,0,false,false,
                BeamReinforcement.Empty.With(BeamBarLocation.TopContinuous,2,RebarSize.REBAR_3).With(BeamBarLocation.BottomContinuous,2,RebarSize.REBAR_3),
                ShearReinforcement.Empty,
                CheckLevel.EachLimitState);
        }

        #endregion //Methods and Functions

        #region Properties and Fields

        private const int reg_DesignMember = 20170720;

        private Member mMember;
        private MemberCheck mCheck;
        private ConcreteBeamParameters mConcreteBeamParams;
        private bool mDisableChecks;

        /// <summary>
        /// Gets the underlying member to which this design member is attached.
        /// </summary>
        public Member Member { get { return mMember; } }

        /// <summary>
        /// Gets or sets the results of checking this member.
        /// </summary>
        public MemberCheck Check
        {
            get { return mCheck; }
            set
            {
                // CheckID runs before each setter stores its value, the same way for results,
                // parameters and the disable switch.
                CheckID();
                mCheck = value;
            }
        }

        

        /// <summary>
        /// Gets or sets the parameters describing the parameterization of the concrete beam for design/checking.
        /// </summary>
        public ConcreteBeamParameters ConcreteBeamParams
        {
            get { return mConcreteBeamParams; }
            set
            {
                CheckID();
                mConcreteBeamParams = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that, if true, causes the checking code to ignore this member.
        /// </summary>
        public bool DisableChecks
        {
            get { return mDisableChecks; }
            set
            {
                CheckID();
                mDisableChecks = value;
            }
        }

        /// <summary>
        /// Gets the length of the underlying member.
        /// </summary>
        public double Length { get { return mMember.Length; } }
        #endregion //Properties and Fields

        #region ILine3D and IVector3D

        IPoint3D ILine3D.StartPoint { get { return mMember.Node1; } }

        IPoint3D ILine3D.EndPoint { get { return mMember.Node2; } }

        double IVector3D.X { get { return mMember.X; } }

        double IVector3D.Y { get { return mMember.Y; } }

        double IVector3D.Z { get { return mMember.Z; } }

        #endregion //ILine3D and IVector3D

        #region IBaseData

        /// <summary>
        /// Visualization factory that should create appropriate visuals for this design member.
        /// </summary>
        public static System.Action<DesignMember> GraphicsFactory = null;
        protected override void CreateVisual()
        {
            // When no factory is registered, no visual is created.
            if (GraphicsFactory != null)
                GraphicsFactory(this);
        }

        /// <summary>
        /// Checks whether this BaseData is valid or not.
        /// </summary>
        /// <returns> A list of reasons why this copy of BaseData is invalid </returns>
        public override string IsValid()
        {
            // Validity depends only on the design parameters, not on the member or the results.
            return ConcreteBeamParams.IsValid();
        }

        #region Selectable Implementation Wrapper

        /// <summary>
        /// Returns true if this object should currently be highlighted as selected in the visual environment.
        /// </summary>
        public override bool IsSelected { get { return Member.IsSelected; } }

        /// <summary>
        /// Gets a value indicating whether behavior is passed through to Member.
        /// </summary>
        public override bool DefersSelection {  get { return true; } }

        /// <summary>
        /// Performs the visible action that "selects" this object.
        /// </summary>
        /// <param name="action">The action to take.</param>
        public override void PrivateProjectSelect( BaseData.SelectAction action)
        {
            Member.PrivateProjectSelect(action);
        }
        #endregion //Selectable Implementation Wrapper

        public override string Name
        {
            get { return Member.Name; }
            // The name always comes from the member, so setting it here throws instead of keeping
            // a second, separate name.
            set { throw new IXRARIXException("DesignMembers use their member's name."); }
        }

        /// <summary>
        /// Called when a watched member reports a change.
        /// </summary>
        /// <param name="sender">Object reporting the change.</param>
        /// <param name="args">Additional information about the change.</param>
        protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
        {
            // Only notifications from the attached member are passed on; changes from any other
            // sender are ignored.
            if (sender == mMember) base.OnReferenceNotification(sender, args);
        }

        #region Project Assignment
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            DesignMember toCopy = idata as DesignMember;
            base.PrivateProjectAssignment(toCopy);
            // Assignment takes over the other member reference but does not subscribe to its
            // change event here.
            mMember = toCopy.Member;
            mCheck = toCopy.Check;
            mConcreteBeamParams = toCopy.ConcreteBeamParams;
            mDisableChecks = toCopy.DisableChecks;
        }
        #endregion //Project Assignment

        #endregion //IBaseData

        #region Save/Load

        public override void Write(BinaryWriter stream)
        {
            // The same marker is written before and after the body; Read checks the leading one
            // with CheckVersion and the trailing one with DoubleCheckVersion, so fields added here
            // must be written between the two markers, in the same order Read reads them.
            stream.Write(reg_DesignMember);
            base.Write(stream);
            // Only the member's ID is stored, not the member itself; Read resolves it back through
            // the project, so the member must be saved in the same project.
            stream.Write(mMember.ID);
            
            
            mConcreteBeamParams.ToBuilder().Write(stream);
            stream.Write(mDisableChecks);
            // The check results are not written, so a loaded DesignMember always starts with no
            // results and must be checked again.
            stream.Write(reg_DesignMember);
        }


        public override void Read(BinaryReader stream,IReadReference project)
        {
            // ---- checksum
            int chk = ReadFile.CheckVersion(stream, "DesignMember", reg_DesignMember);
            base.Read(stream,project);
            mMember = project.ReadProjectID<Member>(stream);
            // Loading reattaches the change handler the same way the member constructor does;
            // without it, changes to the member's name, selection or geometry would not reach this
            // design member after a file is opened.
            mMember.ChangeEvent += OnReferenceNotification;
            mConcreteBeamParams = new ConcreteBeamParameterBuilder(stream).ToImmutable();
            
            mDisableChecks = stream.ReadBoolean();
            
            ReadFile.DoubleCheckVersion(stream, chk);


            mCheck = null;
        }


        #endregion //Save/Load
    }
}
