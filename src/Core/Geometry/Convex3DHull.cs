using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// The convex hull of a point set, built one point at a time (the incremental algorithm):
	/// vertices, edges and faces are kept in circular lists, each face a triangle whose vertices
	/// run counterclockwise seen from outside. Use: CreateVertices, DoubleTriangle (false when the
	/// points are all collinear or coplanar, so that no hull exists), ConstructHull, and
	/// EdgeOrderOnFaces to have each face's edge i run from its vertex i to vertex i + 1.
	/// </summary>
	public class Convex3DHull
	{
		public class tVertex
		{
			public double[] v = new double[3];
			/// <summary>The index of the point in the list given to CreateVertices.</summary>
			public int vnum;
			public tEdge duplicate;
			public bool onhull;
			/// <summary>True once the vertex has been processed.</summary>
			public bool mark;
			public tVertex next, prev;
		}

		public class tEdge
		{
			public tFace[] adjface = new tFace[2];
			public tVertex[] endpts = new tVertex[2];
			public tFace newface;
			public bool delete;
			public tEdge next, prev;
		}

		public class tFace
		{
			public tEdge[] edge = new tEdge[3];
			public tVertex[] vertex = new tVertex[3];
			public bool visible;
			public tFace next, prev;
		}

		public tVertex vertices;
		public tEdge edges;
		public tFace faces;

		private double mAreaTolerance = DoubleUtility.Tolerance;
		private double mVolumeTolerance = DoubleUtility.Tolerance;

		/// <summary>
		/// Adds the points as the hull's candidate vertices, numbered by their index.
		/// </summary>
		public void CreateVertices(IEnumerable<IPoint3D> points)
		{
			var list = points.ToList();
			for (int i = 0; i < list.Count; i++)
			{
				var vertex = new tVertex { vnum = i };
				vertex.v[0] = list[i].X;
				vertex.v[1] = list[i].Y;
				vertex.v[2] = list[i].Z;
				Add(ref vertices, vertex, x => x.next, (x, n) => x.next = n, x => x.prev, (x, p) => x.prev = p);
			}
			if (list.Any())
			{
				// the zero tests scale with the size of the point set
				double size = Math.Max(list.Max(p => p.X) - list.Min(p => p.X), Math.Max(list.Max(p => p.Y) - list.Min(p => p.Y), list.Max(p => p.Z) - list.Min(p => p.Z)));
				size = Math.Max(size, 1.0);
				mAreaTolerance = DoubleUtility.Tolerance * size * size;
				mVolumeTolerance = DoubleUtility.Tolerance * size * size * size;
			}
		}

		/// <summary>
		/// Starts the hull with two triangles back to back on three points that are not in a
		/// line, and moves the list's head to a fourth point off their plane. False when there are
		/// fewer than four points or all are collinear or coplanar.
		/// </summary>
		public bool DoubleTriangle()
		{
			if (Count(vertices, x => x.next) < 4)
				return false;

			tVertex v0 = vertices;
			while (Collinear(v0, v0.next, v0.next.next))
			{
				if ((v0 = v0.next) == vertices)
					return false;
			}
			tVertex v1 = v0.next;
			tVertex v2 = v1.next;
			v0.mark = v1.mark = v2.mark = true;

			tFace f0 = MakeFace(v0, v1, v2, null);
			tFace f1 = MakeFace(v2, v1, v0, f0);
			f0.edge[0].adjface[1] = f1;
			f0.edge[1].adjface[1] = f1;
			f0.edge[2].adjface[1] = f1;
			f1.edge[0].adjface[1] = f0;
			f1.edge[1].adjface[1] = f0;
			f1.edge[2].adjface[1] = f0;

			tVertex v3 = v2.next;
			while (VolumeSign(f0, v3) == 0)
			{
				if ((v3 = v3.next) == v0)
					return false;
			}
			vertices = v3;
			return true;
		}

		/// <summary>
		/// Adds each point not yet processed to the hull, dropping what the point makes inner.
		/// </summary>
		public void ConstructHull()
		{
			tVertex v = vertices;
			do
			{
				tVertex vnext = v.next;
				if (!v.mark)
				{
					v.mark = true;
					AddOne(v);
					CleanUp(ref vnext);
				}
				v = vnext;
			} while (v != vertices);
		}

		/// <summary>
		/// Orders each face's edges so that edge i joins vertex i to vertex i + 1.
		/// </summary>
		public void EdgeOrderOnFaces()
		{
			if (faces == null)
				return;
			tFace f = faces;
			do
			{
				for (int i = 0; i < 3; i++)
				{
					if (Joins(f.edge[i], f.vertex[i], f.vertex[(i + 1) % 3]))
						continue;
					for (int j = 0; j < 3; j++)
					{
						if (Joins(f.edge[j], f.vertex[i], f.vertex[(i + 1) % 3]))
						{
							tEdge temp = f.edge[i];
							f.edge[i] = f.edge[j];
							f.edge[j] = temp;
							break;
						}
					}
				}
				f = f.next;
			} while (f != faces);
		}

		/// <summary>
		/// Writes the hull's counts to the debug output.
		/// </summary>
		public void Print()
		{
			System.Diagnostics.Debug.WriteLine("Convex3DHull: " + Count(vertices, x => x.next) + " vertices, " + Count(edges, x => x.next) + " edges, " + faceCount() + " faces");
		}

		public int faceCount()
		{
			return Count(faces, x => x.next);
		}

		/// <summary>
		/// Drops the deleted edges, the faces seen from the last added point and the vertices that
		/// are not on the hull.
		/// </summary>
		public void CleanUp()
		{
			tVertex none = null;
			CleanUp(ref none);
		}

		#region The incremental steps

		private bool AddOne(tVertex p)
		{
			// the faces that see the point
			bool visible = false;
			tFace f = faces;
			do
			{
				if (VolumeSign(f, p) < 0)
				{
					f.visible = true;
					visible = true;
				}
				f = f.next;
			} while (f != faces);

			if (!visible)
			{
				p.onhull = false;
				return false;
			}

			// the edges between two seen faces go; those on the border get a face to the point
			tEdge e = edges;
			do
			{
				tEdge temp = e.next;
				if (e.adjface[0].visible && e.adjface[1].visible)
					e.delete = true;
				else if (e.adjface[0].visible || e.adjface[1].visible)
					e.newface = MakeConeFace(e, p);
				e = temp;
			} while (e != edges);
			return true;
		}

		private tFace MakeConeFace(tEdge e, tVertex p)
		{
			var newEdge = new tEdge[2];
			for (int i = 0; i < 2; i++)
			{
				newEdge[i] = e.endpts[i].duplicate;
				if (newEdge[i] == null)
				{
					newEdge[i] = MakeNullEdge();
					newEdge[i].endpts[0] = e.endpts[i];
					newEdge[i].endpts[1] = p;
					e.endpts[i].duplicate = newEdge[i];
				}
			}

			tFace newFace = MakeNullFace();
			newFace.edge[0] = e;
			newFace.edge[1] = newEdge[0];
			newFace.edge[2] = newEdge[1];
			MakeCcw(newFace, e, p);

			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					if (newEdge[i].adjface[j] == null)
					{
						newEdge[i].adjface[j] = newFace;
						break;
					}
				}
			}
			return newFace;
		}

		/// <summary>
		/// Turns the new face the same way as the seen face on the edge it replaces.
		/// </summary>
		private static void MakeCcw(tFace f, tEdge e, tVertex p)
		{
			tFace fv = e.adjface[0].visible ? e.adjface[0] : e.adjface[1];
			int i = 0;
			while (fv.vertex[i] != e.endpts[0])
				i++;

			if (fv.vertex[(i + 1) % 3] != e.endpts[1])
			{
				f.vertex[0] = e.endpts[1];
				f.vertex[1] = e.endpts[0];
			}
			else
			{
				f.vertex[0] = e.endpts[0];
				f.vertex[1] = e.endpts[1];
				tEdge temp = f.edge[1];
				f.edge[1] = f.edge[2];
				f.edge[2] = temp;
			}
			f.vertex[2] = p;
		}

		private tFace MakeFace(tVertex v0, tVertex v1, tVertex v2, tFace fold)
		{
			tEdge e0, e1, e2;
			if (fold == null)
			{
				e0 = MakeNullEdge();
				e1 = MakeNullEdge();
				e2 = MakeNullEdge();
			}
			else
			{
				// the twin face shares the edges of the first, in reverse
				e0 = fold.edge[2];
				e1 = fold.edge[1];
				e2 = fold.edge[0];
			}
			e0.endpts[0] = v0; e0.endpts[1] = v1;
			e1.endpts[0] = v1; e1.endpts[1] = v2;
			e2.endpts[0] = v2; e2.endpts[1] = v0;

			tFace f = MakeNullFace();
			f.edge[0] = e0; f.edge[1] = e1; f.edge[2] = e2;
			f.vertex[0] = v0; f.vertex[1] = v1; f.vertex[2] = v2;
			e0.adjface[0] = e1.adjface[0] = e2.adjface[0] = f;
			return f;
		}

		private void CleanUp(ref tVertex pvnext)
		{
			CleanEdges();
			CleanFaces();
			CleanVertices(ref pvnext);
		}

		private void CleanEdges()
		{
			if (edges == null)
				return;
			tEdge e = edges;
			do
			{
				if (e.newface != null)
				{
					if (e.adjface[0].visible)
						e.adjface[0] = e.newface;
					else
						e.adjface[1] = e.newface;
					e.newface = null;
				}
				e = e.next;
			} while (e != edges);

			while (edges != null && edges.delete)
				Delete(ref edges, edges, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
			if (edges == null)
				return;
			e = edges.next;
			do
			{
				tEdge t = e;
				e = e.next;
				if (t.delete)
					Delete(ref edges, t, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
			} while (e != edges);
		}

		private void CleanFaces()
		{
			if (faces == null)
				return;
			while (faces != null && faces.visible)
				Delete(ref faces, faces, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
			if (faces == null)
				return;
			tFace f = faces.next;
			do
			{
				tFace t = f;
				f = f.next;
				if (t.visible)
					Delete(ref faces, t, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
			} while (f != faces);
		}

		private void CleanVertices(ref tVertex pvnext)
		{
			if (edges != null)
			{
				tEdge e = edges;
				do
				{
					e.endpts[0].onhull = e.endpts[1].onhull = true;
					e = e.next;
				} while (e != edges);
			}

			while (vertices != null && vertices.mark && !vertices.onhull)
			{
				tVertex v = vertices;
				if (v == pvnext)
					pvnext = v.next;
				Delete(ref vertices, v, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
			}
			if (vertices != null)
			{
				tVertex v = vertices.next;
				do
				{
					tVertex t = v;
					v = v.next;
					if (t.mark && !t.onhull)
					{
						if (t == pvnext)
							pvnext = t.next;
						Delete(ref vertices, t, x => x.next, x => x.prev, (x, n) => x.next = n, (x, p) => x.prev = p);
					}
				} while (v != vertices);

				v = vertices;
				do
				{
					v.duplicate = null;
					v.onhull = false;
					v = v.next;
				} while (v != vertices);
			}
		}

		#endregion

		#region Tests and lists

		/// <summary>
		/// The sign of the volume of the tetrahedron of the face and the point: negative when the
		/// point sees the face from outside, zero (within the tolerance) when it is in its plane.
		/// </summary>
		private int VolumeSign(tFace f, tVertex p)
		{
			double ax = f.vertex[0].v[0] - p.v[0], ay = f.vertex[0].v[1] - p.v[1], az = f.vertex[0].v[2] - p.v[2];
			double bx = f.vertex[1].v[0] - p.v[0], by = f.vertex[1].v[1] - p.v[1], bz = f.vertex[1].v[2] - p.v[2];
			double cx = f.vertex[2].v[0] - p.v[0], cy = f.vertex[2].v[1] - p.v[1], cz = f.vertex[2].v[2] - p.v[2];
			double vol = ax * (by * cz - bz * cy) + ay * (bz * cx - bx * cz) + az * (bx * cy - by * cx);
			return vol > mVolumeTolerance ? 1 : vol < -mVolumeTolerance ? -1 : 0;
		}

		private bool Collinear(tVertex a, tVertex b, tVertex c)
		{
			double ux = b.v[0] - a.v[0], uy = b.v[1] - a.v[1], uz = b.v[2] - a.v[2];
			double wx = c.v[0] - a.v[0], wy = c.v[1] - a.v[1], wz = c.v[2] - a.v[2];
			return Math.Abs(uy * wz - uz * wy) <= mAreaTolerance
				&& Math.Abs(uz * wx - ux * wz) <= mAreaTolerance
				&& Math.Abs(ux * wy - uy * wx) <= mAreaTolerance;
		}

		private static bool Joins(tEdge e, tVertex a, tVertex b)
		{
			return (e.endpts[0] == a && e.endpts[1] == b) || (e.endpts[1] == a && e.endpts[0] == b);
		}

		private tEdge MakeNullEdge()
		{
			var e = new tEdge();
			Add(ref edges, e, x => x.next, (x, n) => x.next = n, x => x.prev, (x, p) => x.prev = p);
			return e;
		}

		private tFace MakeNullFace()
		{
			var f = new tFace();
			Add(ref faces, f, x => x.next, (x, n) => x.next = n, x => x.prev, (x, p) => x.prev = p);
			return f;
		}

		/// <summary>
		/// Puts the item at the end of the circular list (just before its head).
		/// </summary>
		private static void Add<T>(ref T head, T item, Func<T, T> next, Action<T, T> setNext, Func<T, T> prev, Action<T, T> setPrev) where T : class
		{
			if (head != null)
			{
				T last = prev(head);
				setNext(item, head);
				setPrev(item, last);
				setPrev(head, item);
				setNext(last, item);
			}
			else
			{
				head = item;
				setNext(item, item);
				setPrev(item, item);
			}
		}

		private static void Delete<T>(ref T head, T item, Func<T, T> next, Func<T, T> prev, Action<T, T> setNext, Action<T, T> setPrev) where T : class
		{
			if (head == null)
				return;
			if (head == next(head))
				head = null;
			else if (item == head)
				head = next(head);
			setPrev(next(item), prev(item));
			setNext(prev(item), next(item));
		}

		private static int Count<T>(T head, Func<T, T> next) where T : class
		{
			if (head == null)
				return 0;
			int count = 0;
			T item = head;
			do
			{
				count++;
				item = next(item);
			} while (item != head);
			return count;
		}

		#endregion
	}
}
