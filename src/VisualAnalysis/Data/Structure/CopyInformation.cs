/*
 * Holds the settings of one copy operation: copy the selected model objects by a pattern, with or
 * without loads, or copy the given loads alone to other load cases or other objects. The
 * constructor does all the setup. It builds the target lists and the candidate lists from the
 * selection, decides which copy modes to offer, and seeds the pattern spacings from the bounding
 * box of the model objects. After that, the UIObject overrides answer questions per property name:
 * visibility, read-only state, enum labels and list dialogs. They read the shared fields mWhat,
 * mMethod and the lists, so renaming a property breaks those string checks. IsValid returns null
 * when the chosen mode is complete, or a message otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class CopyInformation : IXRARIX.Data.UIObject
    {
        /// <summary>
        /// The first three modes copy model objects and the next two copy loads only. The
        /// constructor never puts Nothing into the What option map.
        /// </summary>
        public enum WhatToCopy
        {
            ModelOnly,
            ModelAndSelectedLoads,
            ModelAndAllRelatedLoads,
            LoadsToOtherObjects,
            LoadsToOtherCases,
            Nothing
        }

        /// <summary>
        /// Starts at the enum default, ModelOnly, unless the constructor picks a loads-only mode.
        /// Visible and IsValid branch on it.
        /// </summary>
        private WhatToCopy mWhat;
        /// <summary>
        /// Maps option text to WhatToCopy. It is static but is rebuilt by every constructor, so all
        /// instances read the map of the most recently built one. Its entries are the only modes
        /// offered, and its count decides whether What is shown.
        /// </summary>
        private static Dictionary<string, Enum> mCopyWhatMap;
        /// <summary>
        /// Only UserSelect uses this control, to run the list-picking dialogs.
        /// </summary>
        private IGenerateCopiesControl mControl;
        /// <summary>
        /// All four pattern objects exist at once, so switching Method keeps each pattern's
        /// settings. Method decides which one is shown and validated.
        /// </summary>
        private RectangularPattern mRectangularPattern;
        private CircularPattern mCircularPattern;
        private MirrorPattern mMirrorPattern;
        private LinearPattern mLinearPattern;

        public enum CopyMethod
        {
            RectangularPattern = 0,
            CircularPattern = 1,
            MirrorCopy = 2,
            LinearPattern = 3
        }

        private CopyMethod mMethod;
        /// <summary>
        /// Option text shown for Method. It is static and fixed, unlike mCopyWhatMap.
        /// </summary>
        private static Dictionary<string, Enum> mCopyMethodMap = new Dictionary<string, Enum>()
        {
            {"Use a rectangular pattern", CopyMethod.RectangularPattern },
            {"Use a circular pattern", CopyMethod.CircularPattern },
            {"Make a mirror copy", CopyMethod.MirrorCopy },
            {"Use a linear pattern", CopyMethod.LinearPattern }
        };

        /// <summary>
        /// Starts at 1.0. The What setter puts it back to 1.0 whenever a mode that copies model
        /// objects is chosen.
        /// </summary>
        private double mLoadMultiply;
        /// <summary>
        /// Target cases for LoadsToOtherCases. The list starts empty and is filled only through the
        /// LoadCases dialog.
        /// </summary>
        private List<LoadCase> mLoadCases;
        /// <summary>
        /// Target objects for LoadsToOtherObjects. The constructor fills each list with the
        /// selected objects of that kind that no given load already acts on.
        /// </summary>
        private List<Node> mNodes;
        private List<Member> mMembers;
        private List<Plate> mPlates;
        private List<Area> mAreas;
        private List<AreaSide> mAreaSides;
        /// <summary>
        /// Candidate lists offered in the dialogs: everything passed in, minus the cases that hold
        /// the given loads and the objects those loads act on.
        /// </summary>
        private List<LoadCase> mAllLoadCases;
        private List<Node> mAllNodes;
        private List<Member> mAllMembers;
        private List<Plate> mAllPlates;
        private List<Area> mAllAreas;
        private List<AreaSide> mAllAreaSides;
        /// <summary>
        /// The given loads, kept for Visible to check which load kinds are present and for IsValid
        /// to check that any exist.
        /// </summary>
        private List<Load> mLoads;
        /// <summary>
        /// Both flags are fixed in the constructor; IsPropertyReadOnly locks What when there are no
        /// model objects.
        /// </summary>
        private bool mHaveSelectedLoads = false;
        private bool mHaveModelObjects = false;

        /// <summary>
        /// Chooses which digit of a copied item's name number is stepped; see the Increment
        /// property.
        /// </summary>
        public enum NameIncrement
        {
            Ones, Tens, Hundreds, Thousands
        }

        /// <summary>
        /// <see cref="Increment"/>
        /// </summary>
        private NameIncrement mSuffixIncrement;

        /// <summary>
        /// Built on first use of Value and then shared, mapping each NameIncrement member's nice
        /// name to the member.
        /// </summary>
        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mSuffixIncrement_map =
            MakeLazyMap<NameIncrement>(EnumHelpers.EnumerateEnum<NameIncrement>(), e => EnumHelpers.GetNiceName(e));

        /// <summary>
        /// model is the set of objects a pattern would copy, and loads are the loads chosen for
        /// copying. loadsToOtherObjects only matters when there are no model objects; it then picks
        /// which of the two loads-only modes is offered.
        /// </summary>
        public CopyInformation(IGenerateCopiesControl control, IEnumerable<StructureObject> model, 
            IEnumerable<Load> loads, IReadOnlyList<Node> nodes, IReadOnlyList<Member> members, 
            IReadOnlyList<Plate> plates, IReadOnlyList<Area> areas, 
            IReadOnlyList<AreaSide> areaSides, IReadOnlyList<Vertex> vertices, IReadOnlyList<LoadCase> cases, bool loadsToOtherObjects) : base()
        {
            mLoadMultiply = 1.0;
            mControl = control;
            mHaveSelectedLoads = loads != null && loads.Count() > 0;
            mHaveModelObjects = model != null && model.Count() > 0;
            mRectangularPattern = new RectangularPattern();

            // Nodes and vertices go together, as one list of INamedPoint, to the circular and
            // mirror patterns; the rectangular and linear patterns take no points.
            var pointsAndVertices = nodes.Concat<INamedPoint>(vertices).ToList();
            mCircularPattern = new CircularPattern(pointsAndVertices);
            mMirrorPattern = new MirrorPattern(pointsAndVertices);
            mLinearPattern = new LinearPattern();
            
            mCopyWhatMap = null;
            mLoadCases = new List<LoadCase>();
            mNodes = new List<Node>();
            // Default node targets are the selected nodes that carry none of the given node loads.
            // For example, with N1 and N2 selected and a given load on N1, mNodes starts as [N2].
            // The four loops that follow apply the same rule to members, plates, areas and area
            // sides.
            foreach (Node n in nodes)
            {
                if (n.IsSelected)
                {
                    if (!loads.Where((l) => l is NodeLoad).Any(l => (l as NodeLoad).Node == n))
                    {
                        mNodes.Add(n);
                    }
                }
            }
            mMembers = new List<Member>();
            foreach (Member m in members)
            {
                if (m.IsSelected)
                {
                    if (!loads.Where((l) => l is MemberLoad).Any(l => (l as MemberLoad).Member == m))
                    {
                        mMembers.Add(m);
                    }
                }
            }
            mPlates = new List<Plate>();
            foreach (Plate p in plates)
            {
                if (p.IsSelected)
                {
                    if (!loads.Where((l) => l is PlateLoad).Any(l => (l as PlateLoad).Plate == p))
                    {
                        mPlates.Add(p);
                    }
                }
            }
            mAreas = new List<Area>();
            foreach (Area a in areas)
            {
                if (a.IsSelected)
                {
                    if (!loads.Where((l) => l is AreaLoad).Any(l => (l as AreaLoad).Area == a))
                    {
                        mAreas.Add(a);
                    }
                }
            }
            mAreaSides = new List<AreaSide>();
            foreach (AreaSide s in areaSides)
            {
                if (s.IsSelected)
                {
                    if (!loads.Where((l) => l is AreaSideLoad).Any(l => (l as AreaSideLoad).Side == s))
                    {
                        mAreaSides.Add(s);
                    }
                }
            }
            // The candidate lists start as full copies of the inputs, so removing items below
            // leaves the caller's lists unchanged.
            mAllNodes = nodes.ToList();
            mLoads = loads.ToList();
            mAllMembers = members.ToList();
            mAllPlates = plates.ToList();
            mAllAreas = areas.ToList();
            mAllAreaSides = areaSides.ToList();
            mAllLoadCases = cases.ToList();
            // Strips out the parent case of every given load and the object each load acts on.
            // What remains is what the loads could be copied to. Remove drops only the first
            // match, which is enough when each case or object appears once.
            foreach (Load load in loads)
            {
                if (mAllLoadCases.Contains(load.Parent))
                {
                    mAllLoadCases.Remove(load.Parent);
                }
                if (load is NodeLoad)
                {
                    NodeLoad nl = load as NodeLoad;
                    if (mAllNodes.Contains(nl.Node))
                    {
                        mAllNodes.Remove(nl.Node);
                    }
                }
                else if (load is MemberLoad)
                {
                    MemberLoad ml = load as MemberLoad;
                    if (mAllMembers.Contains(ml.Member))
                    {
                        mAllMembers.Remove(ml.Member);
                    }
                }
                else if (load is PlateLoad)
                {
                    PlateLoad pl = load as PlateLoad;
                    if (mAllPlates.Contains(pl.Plate))
                    {
                        mAllPlates.Remove(pl.Plate);
                    }
                }
                else if (load is AreaLoad)
                {
                    AreaLoad al = load as AreaLoad;
                    if (mAllAreas.Contains(al.Area))
                    {
                        mAllAreas.Remove(al.Area);
                    }
                }
                else if (load is AreaSideLoad)
                {
                    AreaSideLoad asl = load as AreaSideLoad;
                    if (mAllAreaSides.Contains(asl.Side))
                    {
                        mAllAreaSides.Remove(asl.Side);
                    }
                }
            }
            // Other cases count only when a case remains after removing the loads' own cases and
            // there is at least one load to copy.
            bool haveOtherCases = mAllLoadCases.Count > 0 && loads.Count() > 0;
            bool haveAllRelatedLoads = false;
            // True when any remaining case already has loads of its own.
            foreach (LoadCase lc in mAllLoadCases)
            {
                if (lc.LoadCount > 0)
                {
                    haveAllRelatedLoads = true;
                    break;
                }
            }
            bool haveOtherObjects = false;
            // True when some given load has a kind for which an object of that kind remains. For
            // example, a lone member load with every other member removed leaves this false, even
            // if nodes remain.
            foreach (Load load in loads)
            {
                if (load is NodeLoad && mAllNodes.Count > 0)
                {
                    haveOtherObjects = true;
                    break;
                }
                else if (load is MemberLoad && mAllMembers.Count > 0)
                {
                    haveOtherObjects = true;
                    break;
                }
                else if (load is PlateLoad && mAllPlates.Count > 0)
                {
                    haveOtherObjects = true;
                    break;
                }
                else if (load is AreaLoad && mAllAreas.Count > 0)
                {
                    haveOtherObjects = true;
                    break;
                }
                else if (load is AreaSideLoad && mAllAreaSides.Count > 0)
                {
                    haveOtherObjects = true;
                    break;
                }
            }
            // The options offered depend on the inputs. Model objects always get ModelOnly, and
            // the other entries are added only when their flags allow, so the map holds between
            // one and five entries.
            mCopyWhatMap = new Dictionary<string, Enum>();
            if (mHaveModelObjects)
            {
                mCopyWhatMap.Add("Copy model objects only.", WhatToCopy.ModelOnly);
                if (mHaveSelectedLoads)
                {
                    mCopyWhatMap.Add("Copy model objects and selected loads.", WhatToCopy.ModelAndSelectedLoads);
                }
                if (haveAllRelatedLoads)
                {
                    mCopyWhatMap.Add("Copy model objects and all related loads", WhatToCopy.ModelAndAllRelatedLoads);
                }
                if (haveOtherObjects)
                {
                    // Both loads-only modes are offered together here, gated only by
                    // haveOtherObjects, and the starting mode stays ModelOnly.
                    mCopyWhatMap.Add("Copy loads only: to other objects", WhatToCopy.LoadsToOtherObjects);
                    mCopyWhatMap.Add("Copy loads only: to other cases", WhatToCopy.LoadsToOtherCases);
                }
                mWhat = WhatToCopy.ModelOnly;
            }
            else
            {
                // With no model objects, at most one loads-only mode is offered, and the flag
                // chooses it. If neither condition holds, the map is left empty.
                if (mHaveSelectedLoads && !loadsToOtherObjects && haveOtherCases)
                {
                    mCopyWhatMap.Add("Copy loads only: to other cases", WhatToCopy.LoadsToOtherCases);
                    mWhat = WhatToCopy.LoadsToOtherCases;
                }
                else if (haveOtherObjects && loadsToOtherObjects)
                {
                    mCopyWhatMap.Add("Copy loads only: to other objects", WhatToCopy.LoadsToOtherObjects);
                    mWhat = WhatToCopy.LoadsToOtherObjects;
                }
            }
            // Seeds for a running bounding box: each max starts at the lowest double and each min
            // at the highest, so the first point sets both.
            double xMax = Double.MinValue;
            double yMax = Double.MinValue;
            double zMax = Double.MinValue;
            double xMin = Double.MaxValue;
            double yMin = Double.MaxValue;
            double zMin = Double.MaxValue;
            // Branches are tested in order, so an object that is an IPoint3D is measured as a
            // point even if it is also one of the later types. Objects matching no branch add
            // nothing to the box.
            foreach (StructureObject o in model)
            {
                if (o is IPoint3D)
                {
                    IPoint3D p = o as IPoint3D;
                    xMax = Math.Max(xMax, p.X);
                    yMax = Math.Max(yMax, p.Y);
                    zMax = Math.Max(zMax, p.Z);
                    xMin = Math.Min(xMin, p.X);
                    yMin = Math.Min(yMin, p.Y);
                    zMin = Math.Min(zMin, p.Z);
                }
                else if (o is Member)
                {
                    Member m = o as Member;
                    xMax = Math.Max(xMax, m.Node1.X);
                    yMax = Math.Max(yMax, m.Node1.Y);
                    zMax = Math.Max(zMax, m.Node1.Z);
                    xMin = Math.Min(xMin, m.Node1.X);
                    yMin = Math.Min(yMin, m.Node1.Y);
                    zMin = Math.Min(zMin, m.Node1.Z);
                    xMax = Math.Max(xMax, m.Node2.X);
                    yMax = Math.Max(yMax, m.Node2.Y);
                    zMax = Math.Max(zMax, m.Node2.Z);
                    xMin = Math.Min(xMin, m.Node2.X);
                    yMin = Math.Min(yMin, m.Node2.Y);
                    zMin = Math.Min(zMin, m.Node2.Z);
                }
                else if (o is Plate)
                {
                    Plate p = o as Plate;
                    foreach (Node n in p.ReferencedNodes)
                    {
                        xMax = Math.Max(xMax, n.X);
                        yMax = Math.Max(yMax, n.Y);
                        zMax = Math.Max(zMax, n.Z);
                        xMin = Math.Min(xMin, n.X);
                        yMin = Math.Min(yMin, n.Y);
                        zMin = Math.Min(zMin, n.Z);
                    }
                }
                else if (o is Area)
                {
                    Area a = o as Area;
                    foreach (IPoint3D p in a.OutsideBoundary.CornerPoints)
                    {
                        xMax = Math.Max(xMax, p.X);
                        yMax = Math.Max(yMax, p.Y);
                        zMax = Math.Max(zMax, p.Z);
                        xMin = Math.Min(xMin, p.X);
                        yMin = Math.Min(yMin, p.Y);
                        zMin = Math.Min(zMin, p.Z);
                    }
                }
                else if (o is Cable)
                {
                    Cable c = o as Cable;
                    xMax = Math.Max(xMax, c.Node1.X);
                    yMax = Math.Max(yMax, c.Node1.Y);
                    zMax = Math.Max(zMax, c.Node1.Z);
                    xMin = Math.Min(xMin, c.Node1.X);
                    yMin = Math.Min(yMin, c.Node1.Y);
                    zMin = Math.Min(zMin, c.Node1.Z);
                    xMax = Math.Max(xMax, c.Node2.X);
                    yMax = Math.Max(yMax, c.Node2.Y);
                    zMax = Math.Max(zMax, c.Node2.Z);
                    xMin = Math.Min(xMin, c.Node2.X);
                    yMin = Math.Min(yMin, c.Node2.Y);
                    zMin = Math.Min(zMin, c.Node2.Z);
                }
                else if (o is Spring)
                {
                    Node n = (o as Spring).Node;
                    xMax = Math.Max(xMax, n.X);
                    yMax = Math.Max(yMax, n.Y);
                    zMax = Math.Max(zMax, n.Z);
                    xMin = Math.Min(xMin, n.X);
                    yMin = Math.Min(yMin, n.Y);
                    zMin = Math.Min(zMin, n.Z);
                }
                else if (o is Foundation)
                {
                    foreach (IPoint3D p in (o as Foundation).OutsideBoundary.CornerPoints)
                    {
                        xMax = Math.Max(xMax, p.X);
                        yMax = Math.Max(yMax, p.Y);
                        zMax = Math.Max(zMax, p.Z);
                        xMin = Math.Min(xMin, p.X);
                        yMin = Math.Min(yMin, p.Y);
                        zMin = Math.Min(zMin, p.Z);
                    }
                }
            }
            // Default spacing on each axis is the box's extent. For example, points at x = 2 and x
            // = 8 give SpacingX 6, and a single node gives 0. With no measurable objects, each
            // difference is the lowest double minus the highest, which overflows to negative
            // infinity.
            RectangularPattern.SpacingX = xMax - xMin;
            RectangularPattern.SpacingY = yMax - yMin;
            RectangularPattern.SpacingZ = zMax - zMin;
            LinearPattern.SpacingX = xMax - xMin;
            LinearPattern.SpacingY = yMax - yMin;
            LinearPattern.SpacingZ = zMax - zMin;
            // The rectangular pattern starts with zero copies on each axis; only its spacings are
            // seeded.
            RectangularPattern.CopiesX = 0;
            RectangularPattern.CopiesY = 0;
            RectangularPattern.CopiesZ = 0;
            if (mWhat == WhatToCopy.Nothing)
            {
                if (loads.Count() == 1 && haveOtherObjects && loadsToOtherObjects)
                {
                    mWhat = WhatToCopy.LoadsToOtherObjects;
                }
                else if (loads.Count() > 0 && haveOtherCases && !loadsToOtherObjects)
                {
                    mWhat = WhatToCopy.LoadsToOtherCases;
                }
                else if (loads.Count() == 0 && mHaveModelObjects)
                {
                    mWhat = WhatToCopy.ModelOnly;
                }
            }
        }

        /// <summary>
        /// Changing the mode also changes which settings Visible shows and what IsValid checks.
        /// </summary>
        [Description("Choose what you would like to copy.")]
        [DisplayName("Copy What")]
        [Category("Copy")]
        public WhatToCopy What
        {
            get
            {
                return mWhat;
            }
            set
            {
                if (mWhat != value)
                {
                    mWhat = value;
                    // LoadMultiplier is visible only in the loads-only modes, so leaving them
                    // resets it. This keeps a hidden value from staying in effect.
                    if (mWhat != WhatToCopy.LoadsToOtherCases && mWhat != WhatToCopy.LoadsToOtherObjects)
                    {
                        mLoadMultiply = 1.0;
                    }
                }
            }
        }

        [DisplayName("Copy Method")]
        [Category("Model Objects")]
        [Description("Choose what pattern you would like to use to copy the selected model objects.")]
        public CopyMethod Method
        {
            get
            {
                return mMethod;
            }
            set
            {
                if (mMethod != value)
                {
                    mMethod = value;
                }
            }
        }

        /// <summary>
        /// The setter stores the value as given; the non-zero range is stated only through the
        /// Units attribute.
        /// </summary>
        [Description("Factor to multiply all loads by as they are copied")]
        [DisplayName("Load Multiplier")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.NOT_ZERO_VALUE)]
        [Category("Loads")]
        public double LoadMultiplier
        {
            get
            {
                return mLoadMultiply;
            }
            set
            {
                mLoadMultiply = value;
            }
        }

        /// <summary>
        /// A read-only summary for the grid; the selection itself is changed through ShowDialog.
        /// Fewer than 10 cases are joined by name, for example "A, B, C", while 12 cases show "12
        /// cases.".
        /// </summary>
        [DialogControl]
        [DisplayName("Copy to Cases")]
        [Description("Selected the load cases which selected loads will be copied to.")]
        [Category("Loads")]
        public string LoadCases
        {
            get
            {
                if (mLoadCases == null || mLoadCases.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mLoadCases.Count < 10)
                    {
                        string toR = mLoadCases[0].Name;
                        for (int i = 1; i < mLoadCases.Count; i++)
                        {
                            toR += ", " + mLoadCases[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mLoadCases.Count().ToString() + " cases.";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the list itself, not a copy, so later dialog edits show up in it and changes
        /// made through it change this object.
        /// </summary>
        public List<LoadCase> CopyToCases()
        {
            return mLoadCases;
        }

        /// <summary>
        /// A summary of mNodes using the same rule as LoadCases: names up to nine items, otherwise
        /// a count.
        /// </summary>
        [Description("Selected the nodes which selected loads will be copied to.")]
        [DialogControl]
        [DisplayName("Copy to Nodes")]
        [Category("Loads")]
        public string Nodes
        {
            get
            {
                if (mNodes == null || mNodes.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mNodes.Count < 10)
                    {
                        string toR = mNodes[0].Name;
                        for (int i = 1; i < mNodes.Count; i++)
                        {
                            toR += ", " + mNodes[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mNodes.Count().ToString() + " nodes.";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live target list, not a copy.
        /// </summary>
        public List<Node> CopyToNodes()
        {
            return mNodes;
        }

        /// <summary>
        /// A summary of mMembers: names for fewer than 10, otherwise a count.
        /// </summary>
        [Category("Loads")]
        [Description("Selected the members which selected loads will be copied to.")]
        [DialogControl]
        [DisplayName("Copy to Members")]
        public string Members
        {
            get
            {
                if (mMembers == null || mMembers.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mMembers.Count < 10)
                    {
                        string toR = mMembers[0].Name;
                        for (int i = 1; i < mMembers.Count; i++)
                        {
                            toR += ", " + mMembers[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mMembers.Count().ToString() + " members.";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live target list, not a copy.
        /// </summary>
        public List<Member> CopyToMembers()
        {
            return mMembers;
        }

        /// <summary>
        /// A summary of mPlates: names for fewer than 10, otherwise a count.
        /// </summary>
        [Description("Selected the plates which selected loads will be copied to.")]
        [DialogControl]
        [Category("Loads")]
        [DisplayName("Copy to Plates")]
        public string Plates 
        {
            get
            {
                if (mPlates == null || mPlates.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mPlates.Count < 10)
                    {
                        string toR = mPlates[0].Name;
                        for (int i = 1; i < mPlates.Count; i++)
                        {
                            toR += ", " + mPlates[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mPlates.Count().ToString() + " plates.";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live target list, not a copy.
        /// </summary>
        public List<Plate> CopyToPlates()
        {
            return mPlates;
        }

        /// <summary>
        /// A summary of mAreas: names for fewer than 10, otherwise a count.
        /// </summary>
        [Description("Selected the areas which selected loads will be copied to.")]
        [DialogControl]
        [Category("Loads")]
        [DisplayName("Copy to Areas")]
        public string Areas
        {
            get
            {
                if (mAreas == null || mAreas.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mAreas.Count < 10)
                    {
                        string toR = mAreas[0].Name;
                        for (int i = 1; i < mAreas.Count; i++)
                        {
                            toR += ", " + mAreas[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mAreas.Count().ToString() + " areas.";
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live target list, not a copy.
        /// </summary>
        public List<Area> CopyToAreas()
        {
            return mAreas;
        }

        /// <summary>
        /// A summary of mAreaSides: names for fewer than 10, otherwise a count.
        /// </summary>
        [Category("Loads")]
        [Description("Selected the area sides which selected loads will be copied to.")]
        [DialogControl]
        [DisplayName("Copy to Area Sides")]
        public string AreaSides
        {
            get
            {
                if (mAreaSides == null || mAreaSides.Count == 0)
                {
                    return "None.";
                }
                else
                {
                    if (mAreaSides.Count < 10)
                    {
                        string toR = mAreaSides[0].Name;
                        for (int i = 1; i < mAreaSides.Count; i++)
                        {
                            toR += ", " + mAreaSides[i].Name;
                        }
                        return toR;
                    }
                    else
                    {
                        return mAreaSides.Count().ToString() + " areas sides.";
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the live target list, not a copy.
        /// </summary>
        public List<AreaSide> CopyToAreaSides()
        {
            return mAreaSides;
        }
        /// <summary>
        /// Exposes the same instance the constructor seeded, so edits made through the grid change
        /// the stored pattern.
        /// </summary>
        public RectangularPattern RectangularPattern
        {
            get
            {
                return mRectangularPattern;
            }
        }
        public CircularPattern CircularPattern
        {
            get
            {
                return mCircularPattern;
            }
        }
        public MirrorPattern MirrorPattern
        {
            get
            {
                return mMirrorPattern;
            }
        }
        public LinearPattern LinearPattern
        {
            get
            {
                return mLinearPattern;
            }
        }
        /// <summary>
        /// Decides which digit of the number of a copied item is incremented
        /// e.g. BM1 -> BM2 or BM1 -> BM11 or BM1 -> BM101 etc.
        /// </summary>
        [Description("The digit to increment when creating names of copied items, e.g.\r\n" +
            "Ones: Bm001 -> Bm002\r\n" +
            "Tens: Bm001 -> Bm011\r\n" +
            "Hundreds: Bm001 -> Bm101")]
        [DisplayName("Name Increment")]
        [Category("Naming")]
        public NameIncrement Increment
        {
            get
            {
                return mSuffixIncrement;
            }
            set
            {
                mSuffixIncrement = value;
            }
        }

        /// <summary>
        /// Without model objects, the constructor offers at most one mode, so What is locked. Any
        /// other property falls back to the base rule.
        /// </summary>
        public override bool IsPropertyReadOnly(string propertyName)
        {
            if (propertyName == "What")
            {
                if (!mHaveModelObjects)
                {
                    return true;
                }
            }
            return base.IsPropertyReadOnly(propertyName);
        }

        /// <summary>
        /// Visibility follows the chosen mode. Pattern settings appear only for the model-copy
        /// modes and only for the current Method. Target lists appear only for LoadsToOtherObjects,
        /// and only for load kinds actually present that still have candidates.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == "What")
            {
                // What is hidden when there is only one option, or none, to pick from.
                return mCopyWhatMap.Count() > 1;
            }
            // Nothing falls in neither group, which hides every mode-dependent property.
            bool wantsNewModelObjects = What == WhatToCopy.ModelAndAllRelatedLoads
                || What == WhatToCopy.ModelAndSelectedLoads || What == WhatToCopy.ModelOnly;
            bool wantsLoadsOnly = What == WhatToCopy.LoadsToOtherCases || What == WhatToCopy.LoadsToOtherObjects;
            if (propertyName == "Method")
            {
                return wantsNewModelObjects;
            }
            else if (propertyName == "RectangularPattern")
            {
                return wantsNewModelObjects && mMethod == CopyMethod.RectangularPattern;
            }
            else if (propertyName == "CircularPattern")
            {
                return wantsNewModelObjects && mMethod == CopyMethod.CircularPattern;
            }
            else if (propertyName == "MirrorPattern")
            {
                return wantsNewModelObjects && mMethod == CopyMethod.MirrorCopy;
            }
            else if (propertyName == "LinearPattern")
            {
                return wantsNewModelObjects && mMethod == CopyMethod.LinearPattern;
            }
            else if (propertyName == "LoadMultiplier")
            {
                return wantsLoadsOnly;
            }
            else if (propertyName == "LoadCases")
            {
                // The cases list is shown only if some case remained after the loads' own cases
                // were removed.
                return wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherCases && mAllLoadCases.Count > 0;
            }
            else if (propertyName == "Nodes")
            {
                // Node targets are shown only when copying to other objects, when at least one
                // node load is being copied, and when some node is left to receive it.
                if (wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherObjects)
                {
                    if (mLoads.Any((l) => l is NodeLoad))
                    {
                        return mAllNodes.Count > 0;
                    }
                }
                return false;
            }
            else if (propertyName == "Members")
            {
                if (wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherObjects)
                {
                    if (mLoads.Any((l) => l is MemberLoad))
                    {
                        return mAllMembers.Count > 0;
                    }
                }
                return false;
            }
            else if (propertyName == "Plates")
            {
                if (wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherObjects)
                {
                    if (mLoads.Any((l) => l is PlateLoad))
                    {
                        return mAllPlates.Count > 0;
                    }
                }
                return false;
            }
            else if (propertyName == "Areas")
            {
                if (wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherObjects)
                {
                    if (mLoads.Any((l) => l is AreaLoad))
                    {
                        return mAllAreas.Count > 0;
                    }
                }
                return false;
            }
            else if (propertyName == "AreaSides")
            {
                if (wantsLoadsOnly && mWhat == WhatToCopy.LoadsToOtherObjects)
                {
                    if (mLoads.Any((l) => l is AreaSideLoad))
                    {
                        return mAllAreaSides.Count > 0;
                    }
                }
                return false;
            }
            else if (propertyName == "Increment")
            {
                return wantsNewModelObjects;
            }
            return base.Visible(propertyName, categoryName);
        }

        /// <summary>
        /// Supplies the display-text maps for the three enum properties, keyed by property name.
        /// </summary>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "Method")
            {
                return mCopyMethodMap;
            }
            else if (propertyName == "What")
            {
                return mCopyWhatMap;
            }
            else if (propertyName == "Increment")
            {
                return mSuffixIncrement_map.Value;
            }

            return base.EnumConverter(propertyName);
        }

        /// <summary>
        /// For each list property, passes the current target names to the picker along with the
        /// full candidate list. If the picker reports success, it rebuilds the target list from the
        /// returned names.
        /// </summary>
        public override void ShowDialog(string propertyName)
        {
            if (propertyName == "LoadCases")
            {
                List<string> strings = new List<string>();
                foreach (LoadCase l in mLoadCases)
                {
                    strings.Add(l.Name);
                }
                // The picker is handed the names list itself, and the code reads back whatever it
                // leaves in that list.
                if (UserSelect(mAllLoadCases, strings, "Load Cases"))
                {
                    mLoadCases.Clear();
                    foreach (var s in strings)
                    {
                        // Looks each returned name up in the candidates. With duplicate names the
                        // first candidate wins, and a name with no candidate makes First throw.
                        var l = mAllLoadCases.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mLoadCases.Add(l);
                        }
                    }
                }
            }
            else if (propertyName == "Nodes")
            {
                List<string> strings = new List<string>();
                foreach (Node l in mNodes)
                {
                    strings.Add(l.Name);
                }
                if (UserSelect(mAllNodes, strings, "Nodes"))
                {
                    mNodes.Clear();
                    foreach (var s in strings)
                    {
                        var l = mAllNodes.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mNodes.Add(l);
                        }
                    }
                }
            }
            else if (propertyName == "Members")
            {
                List<string> strings = new List<string>();
                foreach (Member l in mMembers)
                {
                    strings.Add(l.Name);
                }
                if (UserSelect(mAllMembers, strings, "Members"))
                {
                    mMembers.Clear();
                    foreach (var s in strings)
                    {
                        var l = mAllMembers.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mMembers.Add(l);
                        }
                    }
                }
            }
            else if (propertyName == "Plates")
            {
                List<string> strings = new List<string>();
                foreach (Plate l in mPlates)
                {
                    strings.Add(l.Name);
                }
                if (UserSelect(mAllPlates, strings, "Plates"))
                {
                    mPlates.Clear();
                    foreach (var s in strings)
                    {
                        var l = mAllPlates.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mPlates.Add(l);
                        }
                    }
                }
            }
            else if (propertyName == "Areas")
            {
                List<string> strings = new List<string>();
                foreach (Area l in mAreas)
                {
                    strings.Add(l.Name);
                }
                if (UserSelect(mAllAreas, strings, "Areas"))
                {
                    mAreas.Clear();
                    foreach (var s in strings)
                    {
                        var l = mAllAreas.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mAreas.Add(l);
                        }
                    }
                }
            }
            else if (propertyName == "AreaSides")
            {
                List<string> strings = new List<string>();
                foreach (AreaSide l in mAreaSides)
                {
                    strings.Add(l.Name);
                }
                if (UserSelect(mAllAreaSides, strings, "AreaSides"))
                {
                    mAreaSides.Clear();
                    foreach (var s in strings)
                    {
                        var l = mAllAreaSides.First((d) => d.Name == s);
                        if (l != null)
                        {
                            mAreaSides.Add(l);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// List&lt;T&gt; of reference types passes here as IReadOnlyList&lt;object&gt; through
        /// interface covariance, so each dialog can share this one call.
        /// </summary>
        private bool UserSelect(IReadOnlyList<object> fullList, List<string> selectionList, string listName)
        {
            return mControl.UserSelect(fullList, selectionList, listName);
        }

        /// <summary>
        /// Returns null when the current mode can run; otherwise it returns a message for the user.
        /// </summary>
        public string IsValid()
        {
            switch (mWhat)
            {
                case WhatToCopy.ModelOnly:
                case WhatToCopy.ModelAndSelectedLoads:
                case WhatToCopy.ModelAndAllRelatedLoads:
                    // Any Method value other than the first three is validated as a linear
                    // pattern.
                    if (mMethod == CopyMethod.RectangularPattern)
                    {
                        return mRectangularPattern.IsValid();
                    }
                    else if (mMethod == CopyMethod.CircularPattern)
                    {
                        return mCircularPattern.IsValid();
                    }
                    else if (mMethod == CopyMethod.MirrorCopy)
                    {
                        return mMirrorPattern.IsValid();
                    }
                    else
                    {
                        return mLinearPattern.IsValid();
                    }
                case WhatToCopy.LoadsToOtherCases:
                    // The case check runs first, so with no cases and no loads the message is
                    // about cases.
                    if (mLoadCases.Count < 1)
                    {
                        return "No load cases have been selected to copy loads to.";
                    }
                    else if (mLoads.Count < 1)
                    {
                        return "There are no loads to copy.";
                    }
                    return null;
                case WhatToCopy.LoadsToOtherObjects:
                    // Any one target across the five kinds is enough. For example, 0 nodes and 1
                    // plate passes.
                    if ((mNodes.Count + mMembers.Count + mPlates.Count + mAreas.Count + mAreaSides.Count) < 1)
                    {
                        return "No model objects have been selected to copy loads to.";
                    }
                    return null;
                // The remaining value, Nothing, needs no check and is reported as valid.
                default:
                    return null;
            }
        }
    }
}
