using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Members.Concrete.Column
{
	/// <summary>
	/// Builds axial-moment interaction diagrams by strain compatibility: the extreme compression
	/// fiber is at the concrete strain limit, the steel is elastic-perfectly plastic, and the
	/// concrete takes an equivalent rectangular stress block. Axial loads are compression
	/// positive and steel strains tension positive.
	/// </summary>
	public static class ConcreteColumnInteraction
	{
		private const int Steps = 40;

		/// <summary>
		/// The resistance factors are functions of (is spiral, strain at the extreme tension bar,
		/// yield strain). The diagram runs from the compression limit to the tension limit; its
		/// compression point is where the curve meets the compression limit, its balance point
		/// where the extreme tension bar yields, and its transition point where that strain reaches
		/// yield plus the concrete strain limit.
		/// </summary>
		public static InteractionDiagramPair InteractionCapacity(ConcreteColumnShape shape, InteractionPoint maxCompression, InteractionPoint maxTension,
		                                                         double fy, double es, double strainLimit, double beta1, double alpha1,
		                                                         Func<bool, double, double, double> phiSteel, Func<bool, double, double, double> phiConcrete)
		{
			return new InteractionDiagramPair(Diagram(shape, false, maxCompression, maxTension, fy, es, strainLimit, beta1, alpha1, phiSteel, phiConcrete),
			                                  Diagram(shape, true, maxCompression, maxTension, fy, es, strainLimit, beta1, alpha1, phiSteel, phiConcrete));
		}

		/// <summary>
		/// The capacity at axial load pu, interpolated between the diagram's points. Outside the
		/// diagram's axial range the moment capacity is zero.
		/// </summary>
		public static InteractionPoint FindInteraction(double pu, IReadOnlyList<InteractionPoint> points)
		{
			for (int i = 0; i < points.Count - 1; i++)
			{
				var a = points[i];
				var b = points[i + 1];
				if (pu > a.PhiPn || pu < b.PhiPn)
					continue;
				double t = a.PhiPn == b.PhiPn ? 0 : (a.PhiPn - pu)/(a.PhiPn - b.PhiPn);
				return new InteractionPoint(pu, a.PhiMn + t*(b.PhiMn - a.PhiMn), a.MaxSteelStrain + t*(b.MaxSteelStrain - a.MaxSteelStrain),
				                            a.PhiSteel + t*(b.PhiSteel - a.PhiSteel), a.PhiConcrete + t*(b.PhiConcrete - a.PhiConcrete));
			}
			var end = pu > points[0].PhiPn ? points[0] : points[points.Count - 1];
			return new InteractionPoint(pu, 0, end.MaxSteelStrain, end.PhiSteel, end.PhiConcrete);
		}

		private static InteractionDiagram Diagram(ConcreteColumnShape shape, bool isWeak, InteractionPoint maxCompression, InteractionPoint maxTension,
		                                          double fy, double es, double strainLimit, double beta1, double alpha1,
		                                          Func<bool, double, double, double> phiSteel, Func<bool, double, double, double> phiConcrete)
		{
			double h = shape.BendingDepth(isWeak);
			var bars = shape.BarPositions(isWeak).ToList();
			double barArea = Rebar.RebarArea(shape.Reinforcement.BarSize);
			// depth of the extreme tension bar from the compression face
			double dt = 0.5*h - bars.Min();
			double epsY = fy/es;

			// strains at the extreme tension bar, from nearly uniform compression to well past the
			// tension-controlled limit, with the balance and transition strains among them
			var strains = Enumerable.Range(0, Steps + 1)
			                        .Select(i => -0.99*strainLimit + (epsY + 2*strainLimit + 0.99*strainLimit)*i/Steps)
			                        .Concat(new[] { epsY, epsY + strainLimit })
			                        .Distinct()
			                        .OrderBy(e => e)
			                        .ToList();

			var points = new List<InteractionPoint> { maxCompression };
			int compressionPoint = -1, balancePoint = 0, transitionPoint = 0;
			InteractionPoint previous = null;
			foreach (var epsT in strains)
			{
				var pt = StrainPoint(shape, isWeak, h, bars, barArea, dt, epsT, fy, es, strainLimit, beta1, alpha1, phiSteel, phiConcrete);
				if (pt.PhiPn >= maxCompression.PhiPn)
				{
					previous = pt;
					continue;
				}
				if (pt.PhiPn <= maxTension.PhiPn)
					break;
				if (compressionPoint < 0)
				{
					// the compression limit cuts the curve between the last point above it and this one
					var above = previous ?? maxCompression;
					double t = above.PhiPn == pt.PhiPn ? 0 : (above.PhiPn - maxCompression.PhiPn)/(above.PhiPn - pt.PhiPn);
					points.Add(new InteractionPoint(maxCompression.PhiPn, above.PhiMn + t*(pt.PhiMn - above.PhiMn),
					                                above.MaxSteelStrain + t*(pt.MaxSteelStrain - above.MaxSteelStrain), pt.PhiSteel, pt.PhiConcrete));
					compressionPoint = points.Count - 1;
				}
				points.Add(pt);
				if (epsT == epsY)
					balancePoint = points.Count - 1;
				if (epsT == epsY + strainLimit)
					transitionPoint = points.Count - 1;
			}
			points.Add(maxTension);
			if (compressionPoint < 0)
				compressionPoint = 0;
			return new InteractionDiagram(points, compressionPoint, balancePoint, transitionPoint);
		}

		private static InteractionPoint StrainPoint(ConcreteColumnShape shape, bool isWeak, double h, List<double> bars, double barArea, double dt,
		                                            double epsT, double fy, double es, double strainLimit, double beta1, double alpha1,
		                                            Func<bool, double, double, double> phiSteel, Func<bool, double, double, double> phiConcrete)
		{
			bool isSpiral = shape.Reinforcement.IsConfinementSpiral;
			double phiS = phiSteel(isSpiral, epsT, fy/es);
			double phiC = phiConcrete(isSpiral, epsT, fy/es);
			// neutral axis depth from the compression face
			double c = strainLimit*dt/(strainLimit + epsT);
			double a = Math.Min(beta1*c, h);
			var (blockArea, blockCentroid) = CompressionBlock(shape, isWeak, h, a);

			double concreteForce = alpha1*shape.Fc*blockArea;
			double p = phiC*concreteForce;
			double m = phiC*concreteForce*blockCentroid;
			foreach (var u in bars)
			{
				double depth = 0.5*h - u;
				double strain = strainLimit*(depth - c)/c;
				double stress = Math.Max(-fy, Math.Min(fy, es*strain));
				// compression positive; a bar inside the stress block displaces its share of the block
				double force = -phiS*stress*barArea - (depth < a ? phiC*alpha1*shape.Fc*barArea : 0);
				p += force;
				m += force*u;
			}
			return new InteractionPoint(p, m, epsT, phiS, phiC);
		}

		/// <summary>
		/// Area of the stress block of depth a and the distance of its centroid from the section
		/// centroid toward the compression face.
		/// </summary>
		private static (double area, double centroid) CompressionBlock(ConcreteColumnShape shape, bool isWeak, double h, double a)
		{
			if (shape.IsRectangleShape)
			{
				double b = isWeak ? shape.Depth : shape.Width;
				return (b*a, 0.5*h - 0.5*a);
			}
			double r = 0.5*h;
			if (a >= h)
				return (Math.PI*r*r, 0);
			double theta = Math.Acos((r - a)/r);
			double sin = Math.Sin(theta);
			double area = r*r*(theta - sin*Math.Cos(theta));
			return (area, 2*r*sin*sin*sin/(3*(theta - sin*Math.Cos(theta))));
		}
	}
}
