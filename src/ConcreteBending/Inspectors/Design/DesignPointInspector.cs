/*
 * Exposes the selected design points of an open project for editing in the property inspector,
 * covering the punching shear offset and punching reinforcement settings. Each UIDesignPoint keeps
 * the unchanged original and builds a separate DesignPoint template only when an edit differs from
 * it. When objects are modified, the inspector collects original/template pairs for the controller
 * and then resets every template. Property getters read the original, so the values shown reflect
 * committed data rather than pending edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.UI.Dialogs;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Inspectors.Design
{
    [DisplayName("Design Point")]
    public class UIDesignPoint : UIObject
    {
        private readonly DesignPoint mOriginal;
        private DesignPoint mTemplate;
        private readonly PunchingReinforcement.Builder mPunchingReinforcement;

        public UIDesignPoint(DesignPoint point)
        {
            mOriginal = point;
            // The builder starts from the point's current reinforcement, so Template sees a
            // difference only after the user changes it.
            mPunchingReinforcement = new PunchingReinforcement.Builder(point.PunchingReinforcement);
            mTemplate = null;
        }

        [Browsable(false)]
        public DesignPoint Original
        {
            get { return mOriginal; }
        }
        [Browsable(false)]
        public DesignPoint Template
        {
            // Returns a pending template first. Otherwise it compares the reinforcement built so
            // far with the original's, and if they differ it caches a copy carrying the new
            // reinforcement. Null means there is nothing to submit.
            get
            {
                if (mTemplate != null)
                {
                    return mTemplate;
                }
                PunchingReinforcement p = PunchingReinforcement.ToImmutable();
                if (p != Original.PunchingReinforcement)
                {
                    mTemplate = Clone();
                    mTemplate.PunchingReinforcement = p;
                    return mTemplate;
                }
                return null;

            }
        }
        [Description("Do you want to override the punching perimeter offset? \r\nChoosing no results in using the slab reinforcement depth (d/2) for the offset.")]
        [DisplayName("Override Perimeter Offset?")]
        [Category("Punching Shear")]
        [BooleanText("Yes", "No")]
        public bool SpecifyPunching
        {
            // Reads the original, so the Yes/No value shown and the visibility of the offset row
            // change only after edits are committed.
            get { return Original.OverridePunchingOffset.HasValue; }
            set
            {
                if (value != SpecifyPunching)
                {
                    // Turning the override on seeds an offset of 6, and turning it off sets it to
                    // null. Either way, any earlier template is replaced.
                    mTemplate = new DesignPoint(Original) {OverridePunchingOffset = value ? 6d : new double? ()};
                }
            }
        }
        [Description(
            "The distance from the face of the pier (and/or outer peripheral line of reinforcement when presnet) to the critical section for two-way shear.")]
        [Category("Punching Shear")]
        [Units(Core.Units.ETUnit.LENGTH_SMALL_UNIT, Core.Units.ETUnitRange.NOT_NEGATIVE_VALUE)]
        [DisplayName("Punching Offset")]
        public double PunchingShearOffset
        {
            // Shows 0 when the original has no override.
            get { return Original.OverridePunchingOffset.GetValueOrDefault(); }
            set
            {
                // Cleared first, so setting the original value back drops a pending offset edit
                // and nothing is submitted.
                mTemplate = null;
                if (!DoubleUtility.Equals(value, Original.OverridePunchingOffset))
                {
                    mTemplate = new DesignPoint(Original)
                    {
                        OverridePunchingOffset = value
                    };
                }
            }
        }
        public PunchingReinforcement.Builder PunchingReinforcement
        {
            get { return mPunchingReinforcement; }
        }
        public void ClearTemplate()
        {
            mTemplate = null;
        }
        private DesignPoint Clone()
        {
            DesignPoint cpy = new DesignPoint(Original);
            // The copy is detached with Unsubscribe before it is used as the template.
            cpy.Unsubscribe();
            return cpy;
        }

        public override bool Visible(string propertyName, string categoryName)
        {
            // The offset row appears only when the original already has an override.
            if (propertyName == nameof(PunchingShearOffset))
            {
                return SpecifyPunching;
            }
            return base.Visible(propertyName, categoryName);
        }
    }

    public class DesignPointInspector : BaseInspector<UIDesignPoint>
    {
        public static DesignPointInspector TryConstruct()
        {
            return GetUI().Map(points =>
            {
                if (!points.Any())
                {
                    return null;
                }
                return new DesignPointInspector(points);
            });
        }

        private static IEnumerable<UIDesignPoint> GetUI()
        {
            if (CB.Controller.IsProjectOpen)
            {
                var ui = CB.Controller.Project.Design.DesignPoints.Where(d => d.IsSelected)
                    .Select(d => new UIDesignPoint(d)).ToList();
                return ui;
            }
            return Enumerable.Empty<UIDesignPoint>();
        }

        public override void OnObjectsModified()
        {
            InspectorUtilites.ModifyObjects(mObjects, GetPair, CB.Controller.ModifyDesignPoints);
            // Cleared after the pairs are built from the templates, never before.
            mObjects.ForEach(o=>o.ClearTemplate());
            base.OnObjectsModified();
        }
        private static ModificationPair<DesignPoint> GetPair(UIDesignPoint param)
        {
            if (param?.Template == null)
            {
                return null;
            }
            return ModificationPair.Create(param.Original, param.Template);
        }
        public DesignPointInspector(IEnumerable<UIDesignPoint> points)
            : base(points)
        {
        }

        protected override IEnumerable<UIDesignPoint> GetUIObjects()
        {
            return GetUI();
        }
    }
}
