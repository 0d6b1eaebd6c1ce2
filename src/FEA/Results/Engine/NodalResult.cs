/*
 * Holds one node's results in an immutable core, and each setter replaces that core with a
 * modified copy made through ToBuilder and ToImmutable. The results are flattened into arrays of
 * twelve values, with six displacements followed by six reactions, so Superimpose can add factored
 * results and SaveExtreme can keep envelope values entry by entry. The mHaveInitializedEnvelope
 * flag makes the first SaveExtreme call copy the other result whole.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
    public class NodalResult : INodeResult
    {
        private readonly Node mNode;
        private ImmutableNodeResult mCore;
        /// <summary>
        /// Set to true by the first SaveExtreme call and never reset in this class, so each later
        /// call compares against the stored values.
        /// </summary>
        private bool mHaveInitializedEnvelope = false;

        public NodalResult(Node node)
        {
            Debugging.AssertObject(node, "node sent to NodalResult");
            mNode = node;
            mCore = new ImmutableNodeResult(node.ProductID, node);
        }

        public Node Node { get { return mNode; } }
        public ImmutableNodeResult Core { get { return mCore; } }

        #region INodeResults
        public string NodeName { get { return mCore.NodeName; } }
        public IPoint3D UndisplacedLocation { get { return mCore.UndisplacedLocation; } }
        public double this[NodeResults result] { get { return mCore[result]; } }
        public IWhen When(NodeResults result) { return mCore.When(result); }
        #endregion

        public void SetRawResult(double value, GlobalDOF dof)
        {
            ImmutableNodeResult.Builder b = mCore.ToBuilder();

            // A free DOF stores the value as a displacement and a restrained DOF stores it as a
            // reaction, so one call never writes both.
            if (mNode.IsFree(dof))
                b.SetDisplacement(dof, value);
            else
                b.SetReaction(dof, value);

            mCore = b.ToImmutable();
        }

        /// <summary>
        /// Adds nr times factor to each of the twelve entries; for example, a displacement of 0.2
        /// plus 0.1 with factor 1.5 gives 0.35. SetRawResults then writes displacements and
        /// reactions for all six DOFs, whether or not each DOF is free.
        /// </summary>
        internal void Superimpose(NodalResult nr, double factor)
        {
            var thisRes = GetRawResults();
            var otherRes = nr.GetRawResults();

            for (int i = 0; i < thisRes.Length; i++)
            {
                thisRes[i] += otherRes[i] * factor;
            }

            SetRawResults(thisRes);
        }

        /// <summary>
        /// Get the forces/displacements in a raw array
        /// [0-5] = displacements, [6] = forces x, [7] = forces y, [8] = forces z, [9] = moments x, [10] = moments y, [11] = moments z
        /// </summary>
        private double[] GetRawResults()
        {
            // Casts 0–5 to GlobalDOF, so the six DOFs must map to those enum values in this order.
            double[] results = new double[12];
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                results[i] = this.Displacement(dim);
                results[i + 6] = this.Reaction(dim);
            }
            return results;
        }

        /// <summary>
        /// Returns the same values as entries 6–11 of GetRawResults.
        /// </summary>
        internal double[] GetRawForces()
        {
            double[] results = new double[6];
            // forces
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                results[i] = this.Reaction(dim);
            }
            return results;
        }

        internal double[] GetRawDisplacements()
        {
            double[] results = new double[6];
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                results[i] = this.Displacement(dim);
            }
            return results;
        }

        /// <summary>
        /// Sets the forces/displacements in a raw array
        /// [0-5] = displacements, [6] = forces x, [7] = forces y, [8] = forces z, [9] = moments x, [10] = moments y, [11] = moments z
        /// </summary>
        private void SetRawResults(double[] results)
        {
            ImmutableNodeResult.Builder b = mCore.ToBuilder();
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                b.SetDisplacement(dim, results[i]);
                b.SetReaction(dim, results[i + 6]);
            }

            mCore = b.ToImmutable();
        }

        /// <summary>
        /// Replaces only the reactions and keeps the existing displacements; forces needs at least
        /// six entries.
        /// </summary>
        internal void SetRawForces(double[] forces)
        {
            ImmutableNodeResult.Builder b = mCore.ToBuilder();
            // forces
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                b.SetReaction(dim, forces[i]);
            }

            mCore = b.ToImmutable();
        }

        internal void SetRawDisplacements(double[] displacements)
        {
            ImmutableNodeResult.Builder b = mCore.ToBuilder();
            for (int i = 0; i < 6; i++)
            {
                GlobalDOF dim = (GlobalDOF)i;
                b.SetDisplacement(dim, displacements[i]);
            }

            mCore = b.ToImmutable();
        }

        /// <summary>
        /// Later calls replace each of the twelve entries on its own, so one envelope can mix
        /// entries from different results. For example, with findMin false, a stored X reaction of
        /// 10 and an incoming 12 gives 12 and a return of true.
        /// </summary>
        internal bool SaveExtreme(NodalResult other, ResultCase otherParent, bool findMin)
        {
            bool anySaved = false;

            if (!mHaveInitializedEnvelope)
            {
                SetRawResults(other.GetRawResults());
                mHaveInitializedEnvelope = true;
                anySaved = true;
            }
            else
            {

                double[] extremes = GetRawResults();
                double[] newRes = other.GetRawResults();

                for (int i = 0; i < extremes.Length; i++)
                {
                    if (Compare(newRes[i], extremes[i], findMin))
                    {
                        extremes[i] = newRes[i];
                        anySaved = true;
                    }
                }

                // The core is rebuilt only when at least one entry changed.
                if (anySaved)
                    SetRawResults(extremes);
            }

            return anySaved;
        }

        /// <summary>
        /// The comparison is strict, so equal values return false and never count as a new extreme.
        /// </summary>
        private bool Compare(double d1, double d2, bool findMin)
        {
            if (findMin)
                return d1 < d2;
            else
                return d1 > d2;
        }
    }
}
