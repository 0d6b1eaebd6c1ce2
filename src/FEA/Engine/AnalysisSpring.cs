/*
 * Represents a single-node spring or support whose stiffness acts along one direction, on either
 * the translational or the rotational DOFs of that node. The factory methods pick the stiffness,
 * using the engine's infinite or semi-infinite values for rigid supports. Assembly adds k times
 * direction-cosine products into the global matrix, and RecoverStresses projects the node's
 * displacements onto the same direction.
 */
using System;
using System.Linq;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Load;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;

namespace IXRARIX.FEA.Engine
{
	public class AnalysisSpring : EngineObject
	{
		
		private readonly ImmutableVector mDirection;
		private readonly DOFType mType;
		private readonly bool isInfinite;
		
		public bool IsInfinite
		{
			get
			{
				return this.isInfinite;
			}
		}
		
		public double Stiffness
		{
			get
			{
				return this.K[0];
			}
		}
		
		public static AnalysisSpring MakeInfiniteSupport(AnalysisEngine engine, GlobalDOF dof)
		{
			IVector3D direction = Vector3D.GlobalVector(DegreesOfFreedom.GlobalToCartesian(dof));
			DOFType dofType = DegreesOfFreedom.GetDOFType(dof);
			return new AnalysisSpring(engine, direction, dofType, engine.InfiniteK, true);
		}
		
		public static AnalysisSpring MakeSemiInfiniteSupport(AnalysisEngine engine, GlobalDOF dof)
		{
			IVector3D direction = Vector3D.GlobalVector(DegreesOfFreedom.GlobalToCartesian(dof));
			DOFType dofType = DegreesOfFreedom.GetDOFType(dof);
			return new AnalysisSpring(engine, direction, dofType, engine.SemiInfiniteK, false);
		}
		
		/// <summary>
		/// A rigid spring on a skewed direction gets the semi-infinite stiffness and is not marked
		/// infinite. Only a rigid spring on a non-skewed direction is flagged infinite.
		/// </summary>
		public static AnalysisSpring MakeSpringSupport(AnalysisEngine engine, Spring spring)
		{
			double stiffness = spring.Stiffness;
			bool inf = false;
			if (spring.InfinitelyStiff)
			{
				if (spring.Direction.IsSkewedDirection())
				{
					stiffness = engine.SemiInfiniteK;
				}
				else
				{
					stiffness = engine.InfiniteK;
					inf = true;
				}
			}
			return new AnalysisSpring(engine, spring.Direction, spring.Type, stiffness, inf);
		}
		
		private AnalysisSpring(AnalysisEngine engine, IVector3D dir, DOFType type, double k, bool isInfinite) : base(engine)
		{
			this.mDirection = dir.ToImmutable();
			this.mType = type;
			this.isInfinite = isInfinite;
			this.mNodeCount = 1;
			this.K = new double[2];
			this.lm = new int[6];
			this.K[0] = k;
		}
		
		/// <summary>
		/// Adds k·ci·cj to the upper triangle only, so a direction of (1,0,0) puts k on the first
		/// DOF alone. Pairs whose smaller equation number is zero or below are skipped.
		/// </summary>
		public override void AssembleYourStiffness(int[] nodes, int[,] id, double[] structureStiffness, matrixData mData, bool useGeometricStiffness)
		{
			if (nodes[0] < 0)
			{
				return;
			}
			int firstDof = this.Start();
			int endDof = firstDof + 3;
			for (int i = firstDof; i < endDof; i++)
			{
				for (int j = i; j < endDof; j++)
				{
					int eqI = id[nodes[0], i];
					int eqJ = id[nodes[0], j];
					int icol = Math.Max(eqI, eqJ);
					int irow = Math.Min(eqI, eqJ);
					if (irow > 0)
					{
						structureStiffness[GlobalMembersEngObj.SLOC(icol, irow, mData)] += this.Cos(i) * this.K[0] * this.Cos(j);
					}
				}
			}
		}
		
		public double RecoverStresses(double[] disp)
		{
			// Returns k times the displacement component along the spring direction, summed over
			// the three DOFs chosen by Start.
			return Enumerable.Range(this.Start(), 3).Sum((int i) => this.K[0] * disp[i] * this.Cos(i));
		}
		
		private int Start()
		{
			if (this.mType != DOFType.Translation)
			{
				return 3;
			}
			return 0;
		}
		
		/// <summary>
		/// Maps DOF indices 3 to 5 onto direction components 0 to 2, so rotational springs reuse
		/// the same direction vector.
		/// </summary>
		private double Cos(int i)
		{
			if (i > 2)
			{
				i -= 3;
			}
			return this.mDirection.Component((Cartesian)i);
		}
	}
}
