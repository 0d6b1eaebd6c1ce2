/*
 * Wraps a reference to a project data point so that punching design settings can be attached to
 * it: an optional punching reinforcement and an optional override of the punching offset. The
 * wrapped item is kept as an IDataPoint but used through its BaseData form. Its name, selection
 * state and selection actions pass straight through to it, and its ChangeEvent is subscribed to
 * until Unsubscribe or deletion. Each path that sets the item (the constructors, Copy and Read)
 * goes through SetItem, which drops the previous subscription first.
 */
using System;
using System.IO;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.Design.Plates.Concrete;

namespace IXRARIX.ConcreteBending.Data.Design
{
    /// <summary>
    ///     A design point referring to a data point, with optional punching reinforcement and punching offset override.
    /// </summary>
    public class DesignPoint : BaseData
    {
        /// <summary>
        /// Hook assigned from outside to build visuals; CreateVisual does nothing while it is null.
        /// </summary>
        public static Action<DesignPoint> GraphicsFactory;

        private IDataPoint mItem;
        private double? mOverridePunchOffset;
        private PunchingReinforcement mPunchingReinforcement;

        public DesignPoint()                 : base("DesignPoint")
        {
            SetItem(null);
            mOverridePunchOffset = null;
            mPunchingReinforcement = null;
        }

        public DesignPoint(IDataPoint point) : base("DesignPoint")
        {
            SetItem(point);
            mOverridePunchOffset = null;
            mPunchingReinforcement = null;
        }

        public DesignPoint(DesignPoint other) : base(other)
        {
            Copy(other);
        }

        public IDataPoint Item => mItem;

        public double? OverridePunchingOffset
        {
            get => mOverridePunchOffset;
            set
            {
                CheckID();
                mOverridePunchOffset = value;
            }
        }

        public PunchingReinforcement PunchingReinforcement
        {
            get => mPunchingReinforcement;
            set
            {
                CheckID();
                mPunchingReinforcement = value;
            }
        }

        /// <summary>
        /// The name comes from the referenced item and falls back to a fixed label when no item is
        /// set; assignments are ignored.
        /// </summary>
        public override string Name
        {
            get => Data?.Name ?? "DesignPoint";
            set { }
        }


        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var other = idata as DesignPoint;
            base.PrivateProjectAssignment(other);
            Copy(other);
        }


        public override string IsValid()
        {
            // Reinforcement validity wins: when reinforcement exists, its result is returned and
            // the offset is not checked. Without it, an offset of 0 or -1.5 gives the message,
            // while a null offset compares false and yields null, meaning valid.
            return mPunchingReinforcement?.IsValid() ?? (mOverridePunchOffset <= 0 ? "Offset must be positive" : null);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public override void PrivateProjectSelect(SelectAction action)
        {
            Data?.PrivateProjectSelect(action);
        }


        public override bool IsSelected => Data?.IsSelected ?? false;
        public override bool DefersSelection => true;


        public override void PrivateProjectDelete()
        {
            // this is the only way to remove the notifications
            Unsubscribe();
            base.PrivateProjectDelete();
        }


        public override void Write(BinaryWriter stream)
        {
            // The same marker is written at the start and the end, and Read checks both, so a
            // stream that drifted out of step is caught.
            stream.Write(20211005);
            base.Write(stream);
            // Only the referenced item's ID is stored; Read turns it back into the item through
            // the project.
            stream.Write(Data.ID);
            ReadFile.WriteNull(mPunchingReinforcement, () => mPunchingReinforcement?.Write(stream), stream);
            ReadFile.WriteNull(mOverridePunchOffset, stream);
            stream.Write(20211005);
        }

        /// <summary>
        /// Fields must be read in exactly the order Write wrote them: base data, reference ID,
        /// nullable reinforcement, nullable offset.
        /// </summary>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            var version = ReadFile.CheckVersion(stream, "DesignPoint", 20211005);
            base.Read(stream, project);
            SetItem(project.ReadProjectID<BaseData>(stream) as IDataPoint);
            mPunchingReinforcement =
                ReadFile.ReadNull(() => new PunchingReinforcement(stream), stream);
            mOverridePunchOffset = ReadFile.ReadNullDouble(stream);
            ReadFile.DoubleCheckVersion(stream, version);
        }


        private void SetItem(IDataPoint point)
        {
            // Unsubscribing first stops a previously referenced item from still notifying this
            // point after the reference changes.
            Unsubscribe();
            mItem = point;
            if (mItem == null)
            {
                return;
            }

            Data.ChangeEvent += OnReferenceNotification;
        }

        public void Unsubscribe()
        {
            if (mItem == null)
            {
                return;
            }

            Data.ChangeEvent -= OnReferenceNotification;
        }


        /// <summary>
        /// Null when no item is set, which the null-conditional uses in Name, IsSelected and
        /// PrivateProjectSelect rely on.
        /// </summary>
        private BaseData Data => mItem as BaseData;
        
        private void Copy(DesignPoint other)
        {
            // Goes through SetItem so that this instance makes its own ChangeEvent subscription on
            // the shared item.
            SetItem(other.mItem);
            mOverridePunchOffset = other.mOverridePunchOffset;
            mPunchingReinforcement = other.mPunchingReinforcement;
        }
    }
}
