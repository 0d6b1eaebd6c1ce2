/*
 * Holds the settings for one copy operation shown in a property grid: whether model objects, loads
 * or both are copied, which pattern places the copies, a load factor, and which cases or objects
 * receive copied loads. The constructor derives all of this from the current selection. It
 * pre-selects target objects, narrows the candidate pools to cases and objects that carry none of
 * the selected loads, picks which What options to offer, and sizes the pattern spacing from the
 * model's XY extent. The UIObject overrides then hide, lock and list properties by What and
 * Method, and IsValid reports null or an error message.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Loads;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// Provides <see cref="IXRARIX.Data.UIObject"/> support for copying a list of <see cref="StructureObject"/>s.
    /// </summary>
    /// <seealso cref="IXRARIX.Data.UIObject" />
    public class CopyInformation
        : IXRARIX.Data.UIObject
    {
        /// <summary>
        /// Enum holding values representing what to copy.
        /// </summary>
        public enum WhatToCopy
        {
            /// <summary>
            /// Copy only model objects.
            /// </summary>
            ModelOnly,
            /// <summary>
            /// Copy Model objects and the loads associated with them.
            /// </summary>
            ModelAndSelectedLoads,
            /// <summary>
            /// Copy model objects and all associated loads, including those that are not selected.
            /// </summary>
            ModelAndAllRelatedLoads,
            /// <summary>
            /// Copy only loads, and to different model objects.
            /// </summary>
            LoadsToOtherObjects,
            /// <summary>
            /// Copy only loads to a different load case.
            /// </summary>
            LoadsToOtherCases,
            /// <summary>
            /// Don't copy anything.
            /// </summary>
            Nothing
        }
        /// <summary>
        /// Enum for what method of copy to use.
        /// </summary>
        public enum CopyMethod
        {
            /// <summary>
            /// Copy using a rectangular pattern (X and Y offset)
            /// </summary>
            RectangularPattern,
            /// <summary>
            /// Copy using a circular pattern (Axis &amp; Angle offset)
            /// </summary>
            CircularPattern,
            /// <summary>
            /// Copy in a mirror pattern (coordinate axis &amp; offset)
            /// </summary>
            MirrorCopy,
            /// <summary>
            /// Copy in a linear pattern (directional axis &amp; offset)
            /// </summary>
            LinearPattern
        }

        /// <summary>
        /// Current choice of what to copy; the constructor sets it only when it adds a matching
        /// option, otherwise it keeps the enum default, ModelOnly.
        /// </summary>
        private WhatToCopy mWhat;
        /// <summary>
        /// Display text to WhatToCopy options that the grid offers for What; every constructor call
        /// rebuilds it from the selection.
        /// </summary>
        private static Dictionary<string, Enum> mCopyWhatMap;

        /// <summary>
        /// Host control that shows the list-selection dialogue for ShowDialog.
        /// </summary>
        private IGenerateCopiesControl mControl;
        private RectangularPattern mRectangularPattern;
        private CircularPattern mCircularPattern;
        private MirrorPattern mMirrorPattern;
        private LinearPattern mLinearPattern;

        /// <summary>
        /// Active placement pattern; it decides which pattern object Visible shows and which one
        /// IsValid checks.
        /// </summary>
        private CopyMethod mMethod;

        /// <summary>
        /// Factor applied to copied loads; it starts at 1.0 and is reset to 1.0 whenever What moves
        /// to a model option.
        /// </summary>
        private double mLoadMultiply;
        /// <summary>
        /// Target cases chosen for LoadsToOtherCases; starts empty and is filled only through
        /// ShowDialog.
        /// </summary>
        private List<ServiceCase> mLoadCases;

        /// <summary>
        /// Chosen target objects for LoadsToOtherObjects, pre-filled by the constructor and
        /// replaced through ShowDialog.
        /// </summary>
        private List<LoadPoint> mLoadPoints;
        private List<Member> mBeams;
        private List<Area> mAreas;

        /// <summary>
        /// Candidate pools offered in the selection dialogues: all cases and objects, minus those
        /// that hold any of the selected loads.
        /// </summary>
        private List<LoadCase> mAllLoadCases;
        private List<LoadPoint> mAllLoadPoints;
        private List<Member> mAllBeams;
        private List<Area> mAllAreas;
        /// <summary>
        /// Snapshot of the loads passed in, used by Visible and IsValid.
        /// </summary>
        private List<Load> mLoads;
        /// <summary>
        /// Set once in the constructor: whether any loads and any model objects were passed in.
        /// </summary>
        private bool mHaveSelectedLoads;
        private bool mHaveModelObjects;

        /// <summary>
        /// Fixed display text for each CopyMethod, returned by EnumConverter for the Method
        /// property.
        /// </summary>
        private static Dictionary<string, Enum> mCopyMethodMap = new Dictionary<string, Enum>() { { "Use a rectangular pattern", CopyMethod.RectangularPattern },
                                                                                                 { "Use a circular pattern", CopyMethod.CircularPattern },
                                                                                                 { "Make a mirror copy", CopyMethod.MirrorCopy },
                                                                                                 { "Use a linear pattern", CopyMethod.LinearPattern }};
        /// <summary>
        /// Constructor, based on a currently selected or available <see cref="StructureObject"/> list.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="model">All the model objects (from the "wrong" model stage).</param>
        /// <param name="loads">The selected loads, or all loads if none are selected.</param>
        /// <param name="loadPoints">All load points.</param>
        /// <param name="beams">All beams.</param>
        /// <param name="lineSupports">All line supports.</param>
        /// <param name="pointSupports">All point supports.</param>
        /// <param name="areas">All areas.</param>
        /// <param name="cases">All load cases.</param>
        /// <param name="namedPoints">All named points.</param>
        /// <param name="loadsToOtherObjects">If true, flag that it is defaulted to loads to other objects</param>
        public CopyInformation(IGenerateCopiesControl control, IEnumerable<StructureObject> model, IEnumerable<Load> loads, IReadOnlyList<LoadPoint> loadPoints, IReadOnlyList<Member> beams,
                               IReadOnlyList<Member> lineSupports, IReadOnlyList<PointSupport> pointSupports, IReadOnlyList<Area> areas, IReadOnlyList<LoadCase> cases, 
                               IReadOnlyList<NamedPoint> namedPoints, bool loadsToOtherObjects)
        {
            mLoadMultiply = 1.0;
            mControl = control;
            mHaveSelectedLoads = loads != null && loads.Count() > 0;
            // A missing model and an empty model both count as having no model objects, which
            // later decides the option list and locks What.
            mHaveModelObjects = model != null && model.Count() > 0;
            mRectangularPattern = new RectangularPattern();
            // Circular and mirror patterns get the named points, which they can use as axes or
            // reference points.
            mCircularPattern = new CircularPattern(namedPoints);
            mMirrorPattern = new MirrorPattern(namedPoints);
            mLinearPattern = new LinearPattern();
            // Cleared before the option list is built again further down.
            mCopyWhatMap = null;

            mLoadCases = new List<ServiceCase>();
            mLoadPoints = new List<LoadPoint>();
            foreach (LoadPoint c in loadPoints)
            {
                // Pre-selects each selected load point that carries none of the selected point
                // loads. For example, if points P1 and P2 are selected and a selected point load
                // sits on P1, only P2 starts as a target.
                if (c.IsSelected && !loads.OfType<PointLoad>().Any(l => l.Element == c))
                {
                    mLoadPoints.Add(c);
                }
            }

            mBeams = new List<Member>();
            foreach(Member m in beams)
            {
                if (m.IsSelected)
                {
                    // Same rule for beams: a selected member is a default target only if no
                    // selected member load is on it.
                    if (!loads.Where(l => l is MemberLoad).Any(l => ((MemberLoad)l).Element == m))
                    {
                        mBeams.Add(m);
                    }
                }
            }

            mAreas = new List<Area>();
            foreach (Area a in areas)
            {
                if (a.IsSelected)
                {
                    // Same rule for areas, compared against the selected area loads.
                    if (!loads.Where(l => l is AreaLoad).Any(l => ((AreaLoad)l).Area == a))
                    {
                        mAreas.Add(a);
                    }
                }
            }

            // ToList makes new lists, so the removals below change only this object's pools and
            // not the caller's lists.
            mAllLoadPoints = loadPoints.ToList();
            mLoads = loads.ToList();
            mAllBeams = beams.ToList();
            mAllAreas = areas.ToList();
            mAllLoadCases = cases.ToList();
            // Removes from the candidate pools every case and object that already holds one of the
            // selected loads, so a load is never offered a copy target it came from.
            foreach (Load load in loads)
            {
                if (mAllLoadCases.Contains(load.Parent))
                {
                    mAllLoadCases.Remove(load.Parent);
                }
                if(load is PointLoad)
                {
                    PointLoad loadPoint = load as PointLoad;
                    // Remove does nothing if the point is not in the pool, so there is no Contains
                    // check here.
                    mAllLoadPoints.Remove(loadPoint.Element);
                }
                else if (load is MemberLoad)
                {
                    MemberLoad beam = load as MemberLoad;
                    if (mAllBeams.Contains(beam.Element))
                    {
                        mAllBeams.Remove(beam.Element);
                    }
                }
                else if (load is AreaLoad)
                {
                    Area area = (Area)(load as AreaLoad).DataElement;
                    if (mAllAreas.Contains(area))
                    {
                        mAllAreas.Remove(area);
                    }
                }
            }

            // True when at least one case without selected loads remains and there are loads to
            // copy.
            bool haveLoadCasesWithLoads = mAllLoadCases.Count > 0 && loads.Count() > 0;
            bool haveLoadCasesWithLoadsButNotAllObjectsHaveLoad = false;
            // True as soon as any remaining case has at least one load of its own; this decides
            // whether ModelAndAllRelatedLoads is offered.
            foreach(LoadCase lc in mAllLoadCases)
            {
                if (lc.LoadCount > 0)
                {
                    haveLoadCasesWithLoadsButNotAllObjectsHaveLoad = true;
                    break;
                }
            }
            bool haveRemainingModelObjects = false;
            // True when some selected load has at least one remaining object of its own kind to go
            // to. For example, selected member loads together with a remaining beam set this flag,
            // even if no load points remain.
            foreach(Load load in loads)
            {
                if (load is PointLoad && mAllLoadPoints.Count > 0)
                {
                    haveRemainingModelObjects = true;
                    break;
                }
                if (load is MemberLoad && mAllBeams.Count > 0)
                {
                    haveRemainingModelObjects = true;
                    break;
                }
                if (load is AreaLoad && mAllAreas.Count > 0)
                {
                    haveRemainingModelObjects = true;
                    break;
                }
            }

            mCopyWhatMap = new Dictionary<string, Enum>();
            // With model objects, ModelOnly is always offered and chosen by default; the other
            // options are added only when the flags above allow them.
            if (mHaveModelObjects)
            {
                mCopyWhatMap.Add("Copy model objects only.", WhatToCopy.ModelOnly);
                if (mHaveSelectedLoads)
                {
                    mCopyWhatMap.Add("Copy model objects and selected loads.", WhatToCopy.ModelAndSelectedLoads);
                }

                if (haveLoadCasesWithLoadsButNotAllObjectsHaveLoad)
                {
                    mCopyWhatMap.Add("Copy model objects and all related loads", WhatToCopy.ModelAndAllRelatedLoads);
                }

                if (haveRemainingModelObjects)
                {
                    mCopyWhatMap.Add("Copy loads only: to other objects", WhatToCopy.LoadsToOtherObjects);
                    mCopyWhatMap.Add("Copy loads only: to other cases", WhatToCopy.LoadsToOtherCases);
                }
                mWhat = WhatToCopy.ModelOnly;
            }
            else
            {
                // Without model objects, at most one loads-only option is added, picked by
                // loadsToOtherObjects, so What is then locked (IsPropertyReadOnly) and hidden
                // (Visible needs more than one option). If neither condition holds, the list stays
                // empty and What keeps its default.
                if (haveRemainingModelObjects && loadsToOtherObjects)
                {
                    mCopyWhatMap.Add("Copy loads only: to other objects", WhatToCopy.LoadsToOtherObjects);
                    mWhat = WhatToCopy.LoadsToOtherObjects;
                }

                if (haveLoadCasesWithLoads && !loadsToOtherObjects)
                {
                    mCopyWhatMap.Add("Copy loads only: to other cases", WhatToCopy.LoadsToOtherCases);
                    mWhat = WhatToCopy.LoadsToOtherCases;
                }
            }

            // Start values for a bounding box over the model's XY coordinates; each object type
            // below widens it with its own points.
            double maxX = double.MinValue;
            double maxY = double.MinValue;
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            foreach (StructureObject so in model)
            {
                // A member adds both end nodes; an area adds every corner of its outer boundary;
                // point supports and load points add their own position. Other object types do not
                // affect the box.
                if (so is Member)
                {
                    Member member = so as Member;
                    maxX = Math.Max(maxX, member.Node1.X);
                    maxY = Math.Max(maxY, member.Node1.Y);
                    minX = Math.Min(minX, member.Node1.X);
                    minY = Math.Min(minY, member.Node1.Y);

                    maxX = Math.Max(maxX, member.Node2.X);
                    maxY = Math.Max(maxY, member.Node2.Y);
                    minX = Math.Min(minX, member.Node2.X);
                    minY = Math.Min(minY, member.Node2.Y);
                }
                else if (so is Area)
                {
                    foreach (IPoint3D pt in (so as Area).OutsideBoundary.CornerPoints)
                    {
                        maxX = Math.Max(maxX, pt.X);
                        maxY = Math.Max(maxY, pt.Y);
                        minX = Math.Min(minX, pt.X);
                        minY = Math.Min(minY, pt.Y);
                    }
                }
                else if (so is PointSupport)
                {
                    PointSupport point = so as PointSupport;
                    maxX = Math.Max(maxX, point.X);
                    maxY = Math.Max(maxY, point.Y);
                    minX = Math.Min(minX, point.X);
                    minY = Math.Min(minY, point.Y);
                }
                else if (so is LoadPoint)
                {
                    LoadPoint lp = so as LoadPoint;
                    maxX = Math.Max(maxX, lp.X);
                    maxY = Math.Max(maxY, lp.Y);
                    minX = Math.Min(minX, lp.X);
                    minY = Math.Min(minY, lp.Y);
                }
            }
            // The default spacing equals the model's extent, so the first copy starts right beside
            // the original. For example, a member from (0,0) to (10,0) plus a point support at
            // (4,6) gives SpacingX 10 and SpacingY 6. This writes through the pattern properties,
            // so it must run after the pattern objects are created above.
            RectangularPattern.SpacingX = maxX - minX;
            RectangularPattern.SpacingY = maxY - minY;
            LinearPattern.SpacingX = maxX - minX;
            LinearPattern.SpacingY = maxY - minY;
        }
        /// <summary>
        /// Property controlling what will be copied to the new location.
        /// </summary>
        [DisplayName("Copy What")]
        [Description("Choose what you would like to copy.")]
        [Category("Copy")]
        public WhatToCopy What
        {
            get { return mWhat; }
            set
            {
                // The multiplier is reset only on a real change, and only when the new choice is
                // not a loads-only option. A factor entered for a loads-only copy therefore does
                // not carry into a model copy.
                if (mWhat != value)
                {
                    mWhat = value;
                    if(mWhat != WhatToCopy.LoadsToOtherCases && mWhat != WhatToCopy.LoadsToOtherObjects)
                    {
                        mLoadMultiply = 1.0;
                    }
                }
            }
        }
        /// <summary>
        /// Property controlling which method will be ed to copy the model objects.
        /// </summary>
        [DisplayName("Copy Method")]
        [Description("Choose what pattern you would like to use to copy the selected model objects.")]
        [Category("Model Objects")]
        public CopyMethod Method
        {
            get { return mMethod; }
            set
            {
                if (mMethod != value)
                {
                    mMethod = value;
                }
            }
        }
        /// <summary>
        /// Load multiplier">Factor to multiply all loads by as they are copied.
        /// </summary>
        [Description("Factor to multiply all loads by as they are copied")]
        [Units(ETUnit.UNITLESS_UNIT, ETUnitRange.NOT_ZERO_VALUE)]
        [Category("Loads")]
        [DisplayName("Load Mulitplier")]
        public double LoadMultiplier
        {
            get { return mLoadMultiply; }
            set { mLoadMultiply = value;}
        }
        /// <summary>
        /// Property controlling which load cases to copy selected loads to.
        /// </summary>
        [Category("Loads")]
        [DialogControl]
        [DisplayName("Copy to Cases")]
        [Description("Selected the service cases which selected loads will be copied to.")]
        public string ServiceCases
        {
            get
            {
                // Lists the chosen names when there are fewer than ten and gives a count
                // otherwise. For example, cases D, L and W give "D, L, W", and twelve cases give
                // "12 cases.".
                if (mLoadCases == null || mLoadCases.Count == 0)
                {
                    return "None.";
                }
                if (mLoadCases.Count < 10)
                {
                    string s = mLoadCases[0].Name;
                    for (int i = 1; i < mLoadCases.Count; ++i)
                    {
                        s += ", " + mLoadCases[i].Name;
                    }
                    return s;
                }
                return mLoadCases.Count().ToString() + " cases.";
            }
        }
        /// <summary>
        /// Get the currently selected "copy to objects".
        /// </summary>
        /// <returns></returns>
        public List<ServiceCase> CopyToCases()
        {
            // Returns the live list, so changes made through ShowDialog later show up in what the
            // caller holds.
            return mLoadCases;
        }
        /// <summary>
        /// Property controling which load points to copy the selected loads to.
        /// </summary>
        [Category("Loads")]
        [Description("Selected the load points which selected loads will be copied to.")]
        [DialogControl]
        [DisplayName("Copy to Load Points")]
        public string LoadPoints
        {
            get
            {
                // Same summary rule as ServiceCases: "None." when empty, names when fewer than
                // ten, a count otherwise.
                if (mLoadPoints == null || mLoadPoints.Count == 0)
                {
                    return "None.";
                }
                if (mLoadPoints.Count < 10)
                {
                    string s = mLoadPoints[0].Name;
                    for (int i = 1; i < mLoadPoints.Count; ++i)
                    {
                        s += ", " + mLoadPoints[i].Name;
                    }
                    return s;
                }
                return mLoadPoints.Count().ToString() + " Load Points.";
            }
        }
        /// <summary>
        /// Get the currently selected "copy to objects".
        /// </summary>
        /// <returns></returns>
        public List<LoadPoint> CopyToLoadPoints()
        {
            // Returns the live target list, pre-filled by the constructor or replaced by
            // ShowDialog.
            return mLoadPoints;
        }
        /// <summary>
        /// Property controling which beams to copy the selected loads to.
        /// </summary>
        [DisplayName("Copy to Beams")]        
        [Category("Loads")]
        [Description("Selected the beams which selected loads will be copied to.")]
        [DialogControl]
        public string Beams
        {
            get
            {
                // Summary of the chosen target beams, built the same way as the other target
                // lists.
                if (mBeams == null || mBeams.Count == 0)
                {
                    return "None.";
                }
                if (mBeams.Count < 10)
                {
                    string s = mBeams[0].Name;
                    for (int i = 1; i < mBeams.Count; ++i)
                    {
                        s += ", " + mBeams[i].Name;
                    }
                    return s;
                }
                return mBeams.Count().ToString() + " beams.";
            }
        }
        /// <summary>
        /// Get the currently selected "copy to objects".
        /// </summary>
        /// <returns></returns>
        public List<Member> CopyToBeams()
        {
            return mBeams;
        }
        /// <summary>
        /// Property controling which areas to copy the selected loads to.
        /// </summary>
        [DialogControl]
        [Category("Loads")]
        [DisplayName("Copy to Areas")]
        [Description("Selected the areas which selected loads will be copied to.")]
        public string Areas
        {
            get
            {
                // Summary of the chosen target areas, built the same way as the other target
                // lists.
                if (mAreas == null || mAreas.Count == 0)
                {
                    return "None.";
                }
                if (mAreas.Count < 10)
                {
                    string s = mAreas[0].Name;
                    for (int i = 1; i < mAreas.Count; ++i)
                    {
                        s += ", " + mAreas[i].Name;
                    }
                    return s;
                }
                return mAreas.Count().ToString() + " areas.";
            }
        }
        /// <summary>
        /// Get the currently selected "copy to areas".
        /// </summary>
        /// <returns></returns>
        public List<Area> CopyToAreas()
        {
            return mAreas;
        }
        /// <summary>
        /// Get the rectangular pattern property Information.
        /// </summary>
        public RectangularPattern RectangularPattern
        {
            get { return mRectangularPattern; }
        }
        /// <summary>
        /// Get the circular pattern property information.
        /// </summary>
        public CircularPattern CircularPattern
        {
            get { return mCircularPattern; }
        }
        /// <summary>
        /// Get the mirror copy property information.
        /// </summary>
        public MirrorPattern MirrorPattern
        {
            get { return mMirrorPattern; }
        }
        /// <summary>
        /// Get the linear pattern property information.
        /// </summary>
        public LinearPattern LinearPattern
        {
            get { return mLinearPattern; }
        }
        /// <summary>
        /// See base.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public override bool IsPropertyReadOnly(string propertyName)
        {
            // Without model objects the constructor offers at most one loads-only option, so What
            // is locked.
            if (propertyName == "What" && !mHaveModelObjects)
                return true;
            return base.IsPropertyReadOnly(propertyName);
        }
        /// <summary>
        /// Override of <see cref="IXRARIX.Data.UIObject.Visible(string, string)"/>, to adjust for control states.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public override bool Visible(string propertyName, string categoryName)
        {
            if(propertyName == "What")
            {
                // What is shown only when there is a real choice; with one option or none it stays
                // hidden.
                return mCopyWhatMap.Count() > 1;
            }

            // Every What value except Nothing falls into exactly one of these two groups. With
            // Nothing, the pattern and load properties below are all hidden.
            bool modelOnly = (What == WhatToCopy.ModelAndAllRelatedLoads || What == WhatToCopy.ModelAndSelectedLoads || What == WhatToCopy.ModelOnly);
            bool loadOnly = (What == WhatToCopy.LoadsToOtherCases || What == WhatToCopy.LoadsToOtherObjects);
            // Method matters only when model objects are copied, so it is shown only for the model
            // options.
            if(propertyName == "Method")
            {
                return modelOnly;
            }
            if(propertyName == "RectangularPattern")
            {
                // Only the pattern object for the current Method is shown, and only for model
                // options.
                return modelOnly && mMethod == CopyMethod.RectangularPattern;
            }
            if(propertyName == "CircularPattern")
            {
                return modelOnly && mMethod == CopyMethod.CircularPattern;
            }
            if(propertyName ==  "MirrorPattern")
            {
                return modelOnly && mMethod == CopyMethod.MirrorCopy;
            }
            if(propertyName == "LinearPattern")
            {
                return modelOnly && mMethod == CopyMethod.LinearPattern;
            }
            if(propertyName == "LoadMultiplier")
            {
                // The multiplier is shown only for loads-only copies; for model options the What
                // setter keeps it at 1.0.
                return loadOnly;
            }
            if (propertyName == "ServiceCases")
            {
                // Target cases are shown only when copying to other cases and at least one
                // candidate case exists.
                return loadOnly && mWhat == WhatToCopy.LoadsToOtherCases && mAllLoadCases.Count > 0;
            }
            if(propertyName== "LoadPoints")
            {
                // Each target-object list is shown only if a selected load of its type exists and
                // the pool still has a candidate of that type.
                return loadOnly && mWhat == WhatToCopy.LoadsToOtherObjects && mLoads.Any(l => l is PointLoad) && mAllLoadPoints.Count > 0;
            }
            if(propertyName == "Beams")
            {
                // Beams also need a selected member load whose member's Source is Beam; member
                // loads on other members do not show this list.
                return loadOnly && mWhat == WhatToCopy.LoadsToOtherObjects && mLoads.Any(l => l is MemberLoad && ((MemberLoad)l).Element.Source == MemberSource.Beam) && mAllBeams.Count > 0;
            }
            if(propertyName == "Areas")
            {
                return loadOnly && mWhat == WhatToCopy.LoadsToOtherObjects && mLoads.Any(l => l is AreaLoad) && mAllAreas.Count > 0;
            }
            return base.Visible(propertyName, categoryName);
        }
        /// <summary>
        /// Provide a list of "constants" for an enumerated property.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == "Method")
            {
                // Method always offers all four patterns.
                return mCopyMethodMap;
            }
            if (propertyName == nameof(What))
            {
                // What offers only the options the constructor found possible for the selection.
                return mCopyWhatMap;
            }
            return base.EnumConverter(propertyName);
        }
        /// <summary>
        /// Show a dialogue for selecting a property;.
        /// </summary>
        /// <param name="propertyName"></param>
        public override void ShowDialog(string propertyName)
        {
            if (propertyName == "ServiceCases")
            {
                // Seeds the dialogue with the names of the current targets; the control edits this
                // name list in place.
                List<string> names = new List<string>();
                foreach (ServiceCase c in mLoadCases)
                {
                    names.Add(c.Name);
                }
                // On a true result, the target list is rebuilt by matching each returned name
                // against the candidate pool. If several candidates share a name, the first one in
                // the pool is used.
                if (UserSelect(mAllLoadCases, names, "Service Cases"))
                {
                    mLoadCases.Clear();
                    foreach (String s in names)
                    {
                        BaseData data = mAllLoadCases.First(d => d.Name == s);
                        if (data != null)
                        {
                            mLoadCases.Add((ServiceCase)data);
                        }
                    }
                }
            }
            else if(propertyName == "LoadPoints")
            {
                List<string> pointNames = new List<string>();
                foreach (LoadPoint lp in mLoadPoints)
                {
                    pointNames.Add(lp.Name);
                }
                // Same flow for load points: current names go in, and the returned names are
                // matched against the remaining load points.
                if (UserSelect(mAllLoadPoints, pointNames, "LoadPoints"))
                {
                    mLoadPoints.Clear();
                    foreach (String s in pointNames)
                    {
                        BaseData data = mAllLoadPoints.First(d => d.Name == s);
                        if (data != null)
                        {
                            mLoadPoints.Add((LoadPoint)data);
                        }
                    }
                }
            }
            else if(propertyName == "Beams")
            {
                List<string> beamNames = new List<string>();
                foreach (Member member in mBeams)
                {
                    beamNames.Add(member.Name);
                }
                // Same flow for beams, matched against the beam pool that excludes beams holding
                // selected member loads.
                if (UserSelect(mAllBeams, beamNames, "Beams"))
                {
                    mBeams.Clear();
                    foreach (String s in beamNames)
                    {
                        BaseData data = mAllBeams.First(d => d.Name == s);
                        if (data != null)
                        {
                            mBeams.Add((Member)data);
                        }
                    }
                }
            }
            else if(propertyName == "Areas")
            {
                List<string> areaNames = new List<string>();
                foreach (Area area in mAreas)
                {
                    areaNames.Add(area.Name);
                }
                // Same flow for areas, matched against the area pool that excludes areas holding
                // selected area loads.
                if (UserSelect(mAllAreas, areaNames, "Areas"))
                {
                    mAreas.Clear();
                    foreach (String s in areaNames)
                    {
                        BaseData data = mAllAreas.First(d => d.Name == s);
                        if (data != null)
                        {
                            mAreas.Add((Area)data);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Let the <see cref="IGenerateCopiesControl"/> show a selection dialogue.
        /// </summary>
        /// <param name="fullList"></param>
        /// <param name="selectionList"></param>
        /// <param name="listName"></param>
        /// <returns></returns>
        private bool UserSelect(IReadOnlyList<object> fullList, List<string> selectionList, string listName)
        {
            // Passes the candidate pool, the editable name list and a heading to the host control.
            // The returned flag tells whether to apply the names the control left in the list.
            return mControl.UserSelect(fullList, selectionList, listName);
        }
        /// <summary>
        /// Determine the validity of the current selection values.
        /// </summary>
        /// <returns></returns>
        public string IsValid()
        {
            // Returns null when the settings can be used and a message for the first problem
            // found. Nothing always passes.
            switch (mWhat)
            {
                case WhatToCopy.ModelOnly:
                case WhatToCopy.ModelAndAllRelatedLoads:
                case WhatToCopy.ModelAndSelectedLoads:
                    // Model options defer to the active pattern's own check; any Method other than
                    // the first three is treated as a linear pattern.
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
                    // Copying to other cases needs at least one chosen case and at least one load,
                    // checked in that order.
                    if (mLoadCases.Count < 1)
                    {
                        return "No load cases have been selected to copy loads to.";
                    }
                    if (mLoads.Count < 1)
                    {
                        return "There are no loads to copy.";
                    }
                    break;
                case WhatToCopy.LoadsToOtherObjects:
                    // Copying to other objects needs at least one target of any kind. For example,
                    // one chosen area and no beams or points passes.
                    if ((mBeams.Count + mAreas.Count + mLoadPoints.Count) < 1)
                    {
                        return "No model objects have been selected to copy loads to.";
                    }
                    break;
            }
            return null;
        }
    }
}
