/*
 * Creates, edits and reshapes the model's members and member sections. Points are turned into
 * nodes, members are built from a template and a shared section, validated, and stored in
 * mMembers. Every addition, removal and modification is also recorded on the Change. Sections are
 * pooled in mMemberSections, so members with an equal shape share one MemberSection. Split,
 * extend, combine and trim all remove existing members and route their new pieces through
 * AddMember. Most operations stop as soon as change.ErrorMsg is set, and callers read that field
 * to learn of failure.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Data.Management;

namespace IXRARIX.VisualAnalysis.Data.Structure {
	public partial class VAModel : IReadonlyModel {
		/// <summary>
		/// Resolves the preferred default section name in order: first a database shape, then a
		/// parametric shape parsed from the same text, and finally a default MemberSection when
		/// neither matches.
		/// </summary>
		MemberSection PreferenceSection() {
			DB_Base defaultMemberDBShape = ShapeDatabase.DB.FindShape(DefaultMemberDBShapeName.Text, true, false);
			if (defaultMemberDBShape != null)
				return new MemberSection(defaultMemberDBShape);
			BaseParametricShape parametricShape = ParametricFromName.Build(DefaultMemberDBShapeName.Text);
			if (parametricShape != null)
				return new MemberSection(parametricShape);
			return new MemberSection();
		}

		/// <summary>
		/// Includes sections that no member uses any more; UsedMemberSections filters those out.
		/// </summary>
		public IReadOnlyList<MemberSection> MemberSections => mMemberSections;
		/// <summary>
		/// Rebuilt on every access from the members' current sections, so each shared section
		/// appears once.
		/// </summary>
		public IReadOnlyList<MemberSection> UsedMemberSections => mMembers.Select(m => m.Section).Distinct().ToList();

		public void AddMember(Member m, Change change) {
			var points = new List<IPoint3D>(); points.Add(m.Node1); points.Add(m.Node2);
			// The member's two end points are resolved to model nodes. When anything other than
			// two nodes comes back, nothing is added and this method leaves ErrorMsg untouched.
			var nodes = FindOrCreateNodes(points, change);
			if (nodes.Count == 2) {
				m.Node1 = nodes[0]; m.Node2 = nodes[1];
				// The member's own check runs before the collection-level check, and the member is
				// stored only when both return no message.
				change.ErrorMsg = m.IsValid();
				if (change.ErrorMsg == null) {
					change.ErrorMsg = mMembers.Validate(m);
					if (change.ErrorMsg == null) {
						mMembers.Add(m); change.Add(m);
					}
				}
			}
		}

		public void AddMember(IPoint3D p1, IPoint3D p2, Member templateMember, Change change) {
			AddMembers(new IPoint3D[] { p1, p2 }, templateMember, change);
		}

		public void AddMember(IPoint3D p1, IPoint3D p2, bool connectCrossing, Change change) {
			var m = NextMemberTemplate;
			m.ConnectCrossings = connectCrossing;
			AddMember(p1, p2, m, change);
		}

		public void AddMember(IPoint3D p1, IPoint3D p2, string suggestedName, Member templateMember, Change change) {
			// The name is worked out before the add, so the new member cannot influence its own
			// suggested name.
			var name = mMembers.NextNameFromSuggestion(suggestedName);
			AddMember(p1, p2, templateMember, change);
			if (change.ErrorMsg == null) {
				// The member just added is taken to be the last one in mMembers; its name and
				// framing are then overwritten with the suggested name and the template's framing.
				var addedMember = mMembers.Last();
				addedMember.Name = name;
				addedMember.FramingType = templateMember.FramingType;
			}
		}

		/// <param name="members">Points locating member nodes</param>
		public void AddMembers(IEnumerable<IPoint3D> members, Member templateMember, Change change) {
			var nodes = FindOrCreateNodes(members, change);
			// Points are consumed in pairs, because i is bumped both in nodes[++i] and by the
			// loop. Four points give members 0–1 and 2–3, not a chain of three; an odd last point
			// is ignored.
			for (int i = 0; i < nodes.Count - 1; ++i) {
				var member = NextMember(nodes[i], nodes[++i], change, templateMember);
				change.ErrorMsg = member.IsValid();
				if (change.ErrorMsg == null) {
					change.ErrorMsg = mMembers.Validate(member);
					if (change.ErrorMsg == null) {
						mMembers.Add(member); change.Add(member);
					}
				}
				// The first failing pair stops the loop, but members already added stay in the
				// model and in the change.
				if (change.ErrorMsg != null) break;
			}
		}

		public void ModifyMember(Member original, Member template, Change change) {
			mMembers.Modify(original, template, change);
		}

		public void ModifyMembers(ModificationSet<Member> members, Change change) {
			mMembers.Modify(members, change);
		}

		public void ModifyMembers(IEnumerable<Member> members, ISection newSection, Change change) {
			// Every member receives the same pooled section, and all edits go to mMembers.Modify
			// as one set.
			var memberSection = CreateOrGetMemberShape(newSection, change);
			// Null means each member keeps its own material; otherwise every member is switched to
			// the new shape's default material.
			var priorMaterial = GetMaterial(members, memberSection);
			var modificationSet = new ModificationSet<Member>();
			foreach (var original in members) {
				var template = new Member(original);
				template.Section = memberSection;
				if (priorMaterial != null && !template.Material.IsSameMaterial(priorMaterial))
					template.Material = priorMaterial;
				// A section with a nonzero principal angle overrides each member's Beta; a zero
				// angle leaves Beta as it was.
				if (memberSection.PrincipalAngle.NotZero())
					template.Beta = memberSection.PrincipalAngle;
				modificationSet.Add(new ModificationPair<Member>(original, template));
			}
			mMembers.Modify(modificationSet, change);
		}

		Material GetMaterial(IEnumerable<Member> members, MemberSection memberSection) {
			// Only database shapes carry a default material, so parametric sections never change
			// material.
			if (memberSection.Source != ShapeSource.DatabaseShape)
				return null;
			var memberDBShape = memberSection.DatabaseClone();
			// The default material is looked up first as a path and then as a short name.
			var material = MaterialDatabase.DB.MaterialFromPath(memberDBShape.DefaultMaterial) ?? MaterialDatabase.DB.MaterialFromShortName(memberDBShape.DefaultMaterial);
			if (material == null)
				return null;
			var checkDBMembers = members.Select(m => m.Section).OfType<DB_Base>();
			var oldMaterialPaths = checkDBMembers.Select(s => s.CategoryPath).ToList();
			// When fewer old sections are database shapes than there are members, the result is
			// the new default material.
			if (oldMaterialPaths.Count != members.Count())
				// some of the members don't have shapes (they may refer to parametric shapes
				return material;
			bool sameCatalogLocationAsNew = oldMaterialPaths.FirstOrDefault() == memberDBShape.CategoryPath;
			// Returns null when all old shapes share one category path and that path equals the
			// new shape's path.
			if (!oldMaterialPaths.Varies() && sameCatalogLocationAsNew)
				// all have same prior category and the same as the new shape
				return null;
			if (members.Select(m => m.Material).Varies(EqualMaterials.Instance))
				// the members has different materials (can't be changed)
				return material;
			var firstMaterial = members.First().Material;
			// The new material is kept off (null is returned) only when both the first member's
			// material and the new one are wood and of the same runtime type. In every other case
			// the new default material is returned.
			bool differentWoodspecies = firstMaterial.IsWood() && material.IsWood();
			var differentMaterialClass = firstMaterial.GetType() == material.GetType();
			if (differentWoodspecies && differentMaterialClass)
				// the members have wood species that can change to the new species
				return null;
			return material;
		}

		public void ModifyMemberSection(MemberSection original, MemberSection template, Change change) {
			Debugging.AssertObject(original, "original sent to ModifyMemberSection");
			Debugging.AssertObject(template, "template sent to ModifyMemberSection");
			// The original must already be pooled. It is updated in place rather than replaced, so
			// it keeps its identity in mMemberSections.
			Debugging.AssertCondition(mMemberSections.Contains(original), "unknown original sent to ModifyMemberSection");
			change.ErrorMsg = template.IsValid();
			if (change.ErrorMsg != null) return;
			change.ErrorMsg = ValidateMemberSections(template, out var conflictingSection);
			if (change.ErrorMsg != null) return;
			original.PrivateProjectAssignment(template);
			change.Modify(original);
		}

		string ValidateMemberSections(MemberSection template, out MemberSection conflictingSection) {
			conflictingSection = null;
			return null;
		}

		Member NextMember(Node n1, Node n2, Change change, Member templateMember = null) {
			// With no template, NextMemberTemplate is used. The section always comes from the
			// pool, so an equal shape is reused.
			templateMember = templateMember ?? NextMemberTemplate;
			var newshape = CreateOrGetMemberShape(templateMember.Section, change);
			var member = Member.BuildFromTemplate(n1, n2, newshape, "member", templateMember);
			member.FramingType = GetFraming(n1, n2);
			// The generated name depends on the member and on the model's vertical direction.
			member.Name = mMembers.NextName(member, mCriteria.VerticalDirection);
			return member;
		}

		Framing GetFraming(Node n1, Node n2) => 
			GetFraming(n1, n2, mCriteria.VerticalDirection);

		public static Framing GetFraming(IPoint3D n1, IPoint3D n2, Cartesian vert) {
			var vertical = Vector3D.GlobalVector(vert);
			// The member direction is normalised, so the absolute dot product with the vertical
			// axis is the cosine of the angle to vertical. For example, (0,0,0)→(1,0,1) with a Z
			// vertical gives about 0.707, which is Bracing; a dot of 0.9 or more means Column, and
			// 0.1 or less means Beam.
			var matrix = new Vector3D(n2.X - n1.X, n2.Y - n1.Y, n2.Z - n1.Z);
			matrix.Normalize();
			double dot = System.Math.Abs(matrix.Dot(vertical));
			const double BMTolerance = 0.1;

			if (dot >= 0.9)
				return Framing.Column;
			if (dot <= BMTolerance)
				return Framing.Beam;
			return Framing.Bracing;
		}

		//check defined member sections for match
		MemberSection CreateOrGetMemberShape(ISection shape, Change change) {
			var memberSection = mMemberSections.FirstOrDefault(o => {
				var section2 = o;
				// Sections match on IsSameShape, so an equal shape reuses the existing section
				// instead of adding a duplicate.
				return section2 != null && shape.IsSameShape(section2.BaseShape);
			});

			// When no pooled section matches, a new one is created and recorded on both the change
			// and the pool.
			if (memberSection == null) {
				memberSection = new MemberSection(shape);
				change.Add(memberSection);
				mMemberSections.Add(memberSection);
			}
			return memberSection;
		}

		MemberSection CreateOrGetMemberShape(MemberSection shape, Change change) {
			// Works like the ISection overload, but matches on the incoming section's BaseShape.
			var memberSection = mMemberSections.FirstOrDefault(o => shape.BaseShape.IsSameShape(o.BaseShape));
			if (memberSection == null) {
				memberSection = new MemberSection(shape);
				change.Add(memberSection);
				mMemberSections.Add(memberSection);
			}
			return memberSection;
		}

		public void SplitMembers(MemberSplitter splitter, Change change) {
			var locations = splitter.SplitPoints(this);
			// SplitPoints must return one point array per original member, indexed in the same
			// order; on a count mismatch nothing is split.
			if (locations.Length == splitter.OriginalMembers.Count()) {
				int markTop = 0;
				foreach (var originalMember in splitter.OriginalMembers) { var markBottom = markTop;
					var templateMember = new Member(originalMember);
					// Points closer together than the nodal tolerance collapse to one point, so no
					// zero-length pieces are made.
					var points = locations[markBottom].DistinctByLocation(mCriteria.NodalTolerance).ToList();
					mMembers.Remove(originalMember);
					change.Remove(originalMember);
					// Consecutive points form the pieces. i2 = ++i and then points[--i] pair i
					// with i+1, and only the loop's ++i advances. For three points, pieces 0–1
					// (first, takes Node1's end conditions) and 1–2 (last, i == Count-2) are made.
					for (int i = 0; i < points.Count - 1; ++i) {
						templateMember.CopyEndConditions(originalMember, i == 0, i == points.Count - 2);
						var i2 = ++i;
						AddMember(points[--i], points[i2], templateMember, change);
						// On an error, the original member is already removed and earlier pieces
						// are already added.
						if (change.ErrorMsg != null) return;
					}
					++markTop;
				}
			}
		}

		public void ExtendMembers(MemberExtender extender, Change change) {
			change.ErrorMsg = extender.IsValid(this);
			if (change.ErrorMsg != null)
				return;
			int membersAdded = 0;
			// Each segment copies the original member's properties. Only segments added without an
			// error count toward the success check at the end.
			void AddMemberSegment(IPoint3D n1, IPoint3D n2, Member originalMember) {
				var template = new Member(originalMember);
				AddMember(n1, n2, template, change);
				if (!change.HasError)
					++membersAdded;
			}
			foreach (var originalMember in extender.OriginalMembers) {
				// A Distance_Specified extender with a zero or negative distance falls through to
				// the crossing-based branch.
				if (extender.Method == MemberExtender.MemberExtenderMethod.Distance_Specified && extender.ExtendDistance > 0.0) {
					double extend = extender.ExtendDistance;
					var v1 = originalMember.LocalX;
					if (extender.ExtendBackward) {
						var n1 = originalMember.Node1;
						// Steps back from Node1 against LocalX. The segment is built from the new
						// point toward Node1, so it keeps the original member's direction.
						var n2 = new Point3D(n1.X - extend * v1.X, n1.Y - extend * v1.Y, n1.Z - extend * v1.Z);
						AddMemberSegment(n2, n1, originalMember); // from original member
					}
					if (extender.ExtendForward) {
						var n1 = originalMember.Node2;
						var n2 = new Point3D(n1.X + extend * v1.X, n1.Y + extend * v1.Y, n1.Z + extend * v1.Z);
						AddMemberSegment(n1, n2, originalMember); // from original member
					}
				}
				else {
					GetMemberExtendCrossings(originalMember, out var nodesBack, out var nodesForward);
					// nodesBack is sorted nearest-first. The first segment therefore reaches the
					// nearest crossing, and All_Crossings then chains segments between successive
					// crossings outward.
					if (nodesBack.Count > 0 && extender.ExtendBackward) {
						IPoint3D n1 = originalMember.Node1;
						var n2 = nodesBack[0];
						AddMemberSegment(n2, n1, originalMember); // from original member
						if (extender.Method == MemberExtender.MemberExtenderMethod.All_Crossings) {
							for (int i = 1; i < nodesBack.Count; ++i) {
								n2 = nodesBack[i - 1];
								n1 = nodesBack[i];
								AddMemberSegment(n2, n1, originalMember);
							}
						}
					}
					if (nodesForward.Count > 0 && extender.ExtendForward) {
						IPoint3D n1 = originalMember.Node2;
						var n2 = nodesForward[0];
						AddMemberSegment(n1, n2, originalMember); // from original member
						if (extender.Method == MemberExtender.MemberExtenderMethod.All_Crossings) {
							for (int i = 1; i < nodesForward.Count; ++i) {
								n2 = nodesForward[i - 1];
								n1 = nodesForward[i];
								AddMemberSegment(n2, n1, originalMember);
							}
						}
					}
				}
			}
			if (membersAdded < 1) change.ErrorMsg = "Failed to extend any members.";
		}

		/// <summary>
		/// An end cannot be extended when a different, parallel member already shares that end
		/// node, because it would run along that member.
		/// </summary>
		public void CanExtendMember(Member member, out bool backward, out bool forward) {
			backward = true;
			forward = true;
			foreach (var mem in Members) {
				if (mem != member && mem.IsParallel(member)) {
					if (mem.Node1 == member.Node1 || mem.Node2 == member.Node1)
						backward = false;
					if (mem.Node1 == member.Node2 || mem.Node2 == member.Node2)
						forward = false;
				}
			}
		}

		public void GetMemberExtendCrossings(Member member, out List<IPoint3D> backwardPoints, out List<IPoint3D> forwardPoints) {
			backwardPoints = new List<IPoint3D>();
			forwardPoints = new List<IPoint3D>();
			// For example, a member 5000 long gets a tolerance of 5.
			var tolerance = member.Length / 1000; // include floating point style error
			foreach (var mem in Members) {
				if (mem != member && !mem.IsParallel(member)) {
					var pt = mem.InfiniteIntersection(member, tolerance);     //member intersection
					// Accepts a crossing only when it lies on the other member but off this
					// member's own segment, that is, beyond its ends.
					if (pt != null && mem.IsOnSegment(pt, true, tolerance) && !member.IsOnSegment(pt, true, tolerance)) {
						// sort intersections and maintain only unique
						double distanceFromNode1 = pt.DistanceSquaredTo(member.Node1);
						double distanceFromNode2 = pt.DistanceSquaredTo(member.Node2);
						// Points at either end node are skipped. Each remaining point goes to the
						// backward list when it is nearer Node1 and to the forward list otherwise,
						// and coincident duplicates are dropped.
						if (!distanceFromNode1.IsZero() && !distanceFromNode2.IsZero()) {
							if (distanceFromNode1 < distanceFromNode2) {
								if (backwardPoints.Count(p => pt.DistanceSquaredTo(p).IsZero()) == 0) {
									backwardPoints.Add(pt);
								}
							}
							else if (forwardPoints.Count(p => pt.DistanceSquaredTo(p).IsZero()) == 0) {
								forwardPoints.Add(pt);
							}
						}
					}
				}
			}
			//search for nodes that are on infinite line
			foreach (var pt in Nodes
				.Where(n => n != member.Node1 && n != member.Node2)
			) {
				// Existing nodes on the member's line but outside its segment are added as further
				// extension targets.
				if (pt != null && member.IsOnInfiniteLine(pt) && !member.IsOnSegment(pt, true, tolerance)) {
					// sort intersections and maintain only unique
					double distanceFromNode1 = pt.DistanceSquaredTo(member.Node1);
					double distanceFromNode2 = pt.DistanceSquaredTo(member.Node2);
					if (!distanceFromNode1.IsZero() && !distanceFromNode2.IsZero()) {
						if (distanceFromNode1 < distanceFromNode2) {
							if (backwardPoints.Count(p => pt.DistanceSquaredTo(p).IsZero()) == 0) {
								backwardPoints.Add(pt);
							}
						}
						else if (forwardPoints.Count(p => pt.DistanceSquaredTo(p).IsZero()) == 0) {
							forwardPoints.Add(pt);
						}
					}
				}
			}
			// Both lists are ordered nearest-first from their own end, which ExtendMembers relies
			// on when it chains segments.
			backwardPoints.Sort((l, r) => l.DistanceSquaredTo(member.Node1).CompareTo(r.DistanceSquaredTo(member.Node1)));
			forwardPoints.Sort((l, r) => l.DistanceSquaredTo(member.Node2).CompareTo(r.DistanceSquaredTo(member.Node2)));
		}

		public Member CombineMembers(MemberCombiner combiner, Change change) {
			change.ErrorMsg = combiner.IsValid();
			if (change.ErrorMsg != null)
				return null;
			int combinedMembers = 1;
			// The combined member is named from the first listed member's name, falling back to
			// the collection prefix.
			var name = combiner.MemberIDs.FirstOrDefault()?.Map(n => mMembers.NameOf(n));
			if (name == null) {
				name = mMembers.NamePrefix;
			}
			string nextName = mMembers.NextName(name); // this name is the final name after the combined has been removed
			// locate components from selected members
			foreach (var mem in combiner.MemberIDs) {
				// Members are found by name, and IDs with no match are skipped.
				var member = mMembers.FirstOrDefault(m => m.Name == mem);
				if (member != null) {
					mMembers.Remove(member);
					change.Remove(member);
					++combinedMembers;
				}
			}
			// build final member from location information
			var combined = new Member(combiner.StartMember);
			combined.Name = nextName;
			// The start member supplies everything except the far end: whichever end is not the
			// start node is moved to the end node.
			if (combined.Node1.Name == combiner.StartNodeID) { // In positive coordinate orientation, now connect membernodes to construct final member location
				combined.Node2 = mNodes.FirstOrDefault(m => m.Name == combiner.EndNodeID);
			}
			else {
				combined.Node1 = mNodes.FirstOrDefault(m => m.Name == combiner.EndNodeID);
			}
			combined.Releases = combiner.Releases;
			combined.SemiRigidEnds = combiner.GetSemiRigid();
			combined.EndZone1 = combiner.EndZone1;
			combined.EndZonePercent1 = combiner.EndZonePercent1;
			combined.EndZoneWidth1 = combiner.EndZoneWidth1;
			combined.EndZone2 = combiner.EndZone2;
			combined.EndZonePercent2 = combiner.EndZonePercent2;
			combined.EndZoneWidth2 = combiner.EndZoneWidth2;

			// The combined member goes through the same node and validity checks as any other
			// member.
			AddMember(combined, change);

			if (combinedMembers < 1) {
				change.ErrorMsg = "Failed to combine any members.";
				return null;
			}
			return combined;
		}

		public void TrimMembers(Change change) {
			if (!Members.Any(mem => mem.IsSelected)) {
				change.ErrorMsg = "Please select members to trim.";
				return;
			}
			// Any tapered member anywhere in the model blocks the trim, not only selected ones.
			if (Members.Any(mem => mem.IsTapered)) {
				change.ErrorMsg = "Tapered members cannot be trimmed."; 
				return;
			}
			bool pointsFound = false; // use for message later
			// The selection is copied first, because trimming removes and adds members while the
			// loop runs.
			foreach (var member1 in Members.Where(m => m.IsSelected).ToList()) {
				// trim with respect to all other members
				var list = FindMemberTrimmingPoints(member1, change);
				if (list.Any()) {
					pointsFound = true;
					// use the outermost points for the trim
					var first = list.First(); var last = list.Last();
					// The cut removes the shorter overhang. With crossings at 0.2 and 0.9, the
					// check 0.2 > 1−0.9 picks 0.9, and the 0.1 tail past Node2 is dropped. With a
					// single crossing at 0.3, the 0.3 stub at Node1 is dropped.
					double cutback = first == last || first > 1 - last ? last : first;
					CutbackMember(member1, cutback, change);
					if (change.HasError)
						return;
				}
			}
			if (!pointsFound) {
				change.ErrorMsg = "No trim locations were found. Members are trimmed at intersections with other model objects.";
			}
		}

		List<double> FindMemberTrimmingPoints(Member member, Change change) {
			// Fractions along the member, in order, where other members cross it between its ends.
			var tolerance = member.Length / 1000;
			return Members.Where(mem => mem != member && !mem.IsParallel(member))
				.Select(mem => new { mem, pt = mem.InfiniteIntersection(member, tolerance) })
				.Where(a => a.pt != null && a.mem.IsOnSegment(a.pt, true, tolerance) && member.IsOnSegment(a.pt, false, tolerance))
				.Select(a => a.pt.DistanceTo(member.Node1) / member.Length)
				.OrderBy(f => f).ToList();
		}

		void CutbackMember(Member member, double cutback, Change change) {
			// The end nearer the cutback point is cut off: the member is replaced by the piece from
			// that point to its other end.
			IPoint3D n1 = member.Node1, n2 = member.Node2;
			// Linear interpolation between the nodes. For (0,0,0)–(8,0,0) with cutback 0.25, the
			// point is (2,0,0), and the kept member then runs from (2,0,0) to Node2.
			var point = new Point3D(n1.X + cutback * (n2.X - n1.X), n1.Y + cutback * (n2.Y - n1.Y), n1.Z + cutback * (n2.Z - n1.Z));
			var template = new Member(member);
			mMembers.Remove(member);
			change.Remove(member);
			if (cutback <= 0.5)
				AddMember(point, n2, template, change);
			else
				AddMember(n1, point, template, change);
		}

		public void FormatPaintMembers(UIMemberPainter painter, Change change) {
			foreach (var mem in painter.Members) {
				// Each painted member is changed through its own ModifyMember call, and only the
				// property groups whose flags are set are copied from MemberToCopy.
				var template = new Member(mem);
				if (painter.CopyBeta)
					template.Beta = painter.MemberToCopy.Beta;
				if (painter.CopyMaterial)
					template.Material = painter.MemberToCopy.Material;
				if (painter.CopyOffsets) {
					template.OffsetY = painter.MemberToCopy.OffsetY;
					template.OffsetZ = painter.MemberToCopy.OffsetZ;
				}
				if (painter.CopyOneWay)
					template.Action = painter.MemberToCopy.Action;
				if (painter.CopyReleases)
					template.Releases = painter.MemberToCopy.Releases;
				if (painter.CopySection)
					template.Section = painter.MemberToCopy.Section;
				ModifyMember(mem, template, change);
			}
		}

		public void ReverseLocalAxes(IEnumerable<Member> members, Change change) {
			foreach (var mem in members) {
				// Between the two assignments both ends hold the same node. The suppression covers
				// exactly that span, and IsValid runs only after it is lifted.
				mem.PrivateProjectSuppressIDCheck(true);
				var temp = mem.Node1;
				mem.Node1 = mem.Node2;
				mem.Node2 = temp;
				mem.PrivateProjectSuppressIDCheck(false);
				change.ErrorMsg = mem.IsValid();
				// Stops at the first invalid member; members already processed remain reversed and
				// recorded on the change.
				if (change.ErrorMsg != null)
					return;
				change.Modify(mem);
			}
		}
	}
}
