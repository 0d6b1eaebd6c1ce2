using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Meshing;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Management;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;
using IXRARIX.Data.TwoD;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using static IXRARIX.ConcreteBending.Data.Structure.ModelBoundary;
using static IXRARIX.Core.Utility.FunctionalExtensions;

namespace IXRARIX.ConcreteBending.Management
{
	/// <summary>
	/// Provides global script members to initialize the global script context and to execute code 
	/// against that context.
	/// </summary>
	public class CBScript : IScript
	{
		/// <summary>
		/// The options reference this assembly and import its namespace plus common System
		/// namespaces, so script text can use these types without using directives. The options are
		/// shared by the first run and every continuation.
		/// </summary>
		private static readonly ScriptOptions mOptions = ScriptOptions.Default.AddReferences(Assembly.GetExecutingAssembly(), typeof(Enumerable).Assembly)
		                                                             .WithImports("IXRARIX.ConcreteBending.Management", "System", "System.Linq", "System.IO", "System.Collections.Generic");

		/// <summary>
		/// The <see cref="IScriptUI" /> associated with this <see cref="IScript" />.
		/// </summary>
		private readonly IScriptUI mUI;

		/// <summary>
		/// The running <see cref="IScript" /> instance.
		/// </summary>
		private ScriptState<Object> mScript;

		/// <summary>
		/// Cancels the running evaluation; non-<c>null</c> while an evaluation is running.
		/// </summary>
		private CancellationTokenSource mCancel;

		/// <summary>
		/// Creates a new Script
		/// </summary>
		/// <param name="ui">The user interface the script works with.</param>
		public CBScript(IScriptUI ui)
		{
			mUI = ui;
			// The constructor builds the first script state, so Evaluate can always continue from
			// a non-null state.
			mScript = CleanScript();
		}

		/// <summary>
		/// Evaluates the readonly <paramref name="input" /> in the context of the <see cref="CBScript" />.
		/// </summary>
		/// <param name="input">
		/// The subset of C# source code to be evaluated in the context of the <see cref="CBScript" />.
		/// If the input points to a valid text file then the contents of that file will be evaluated instead.
		/// </param>
		/// <returns> The result of evaluating the <paramref name="input" />. </returns>
		public async Task<String> Evaluate(String input)
		{
			try
			{
				String line = CheckScriptFile(input);
				// A fresh token source is made for each evaluation, so a cancel only affects the
				// command running now. Quit and OnError reach the command through this field.
				mCancel = new CancellationTokenSource();
				// ContinueWithAsync returns a new state that carries every variable and definition
				// from earlier commands. Reassigning mScript is what lets later input see names
				// declared by earlier input. If the call throws, mScript is left as it was, so a
				// failed command does not lose the session.
				mScript = await mScript.ContinueWithAsync(line, mOptions, mCancel.Token);
				// ReturnValue is null for statements and for void or Task commands, and then the
				// console gets null.
				return mScript?.ReturnValue?.ToString();
			}
			catch (OperationCanceledException ex)
			{
				// A cancelled command surfaces as this exception, raised by CheckCancel or by the
				// scripting engine. Only its message is returned, without the help hint.
				return ex.Message;
			}
			catch (Exception ex)
			{
				// Any other failure, whether a compile error or an exception thrown by a command,
				// is shown with a hint to use Help.
				return List(new[] { ex.Message,
				                    "Type Help() for a command line overview.",
				                    "Type Help(\"name of command\") to get help with a particular command" });
			}
			finally
			{
				// Clearing the field makes CheckCancel a no-op between evaluations. It also makes
				// Quit do nothing when no command is running.
				mCancel = null;
			}
		}

		/// <summary>
		/// Resets the <see cref="CBScript" /> to its initial state and clears all variables and fields.
		/// </summary>
		public void Clear()
		{
			// Replacing the state drops all script variables. The project model is not touched.
			mScript = CleanScript();
		}

		/// <summary>
		/// Responds to the parsing or evaluation of a script command that throws an exception.
		/// </summary>
		public void OnError()
		{
			// Experimentally this appears to be more user friendly.
			Quit();
		}

		/// <summary>
		/// Performs cleanup required when the scripting UI is closed.
		/// </summary>
		public void Quit()
		{
			mCancel?.Cancel();
		}

		/// <summary>
		/// Responds to modifications of the project.
		/// </summary>
		/// <param name="change">The <see cref="IChange" /> describing the modification of the project that occurred.</param>
		public void OnChange(IChange change)
		{
			// The script commands are insufficient for the UI to cause model changes invalidating these fields.
		}

		/// <summary>
		/// Initializes a <see cref="ScriptState{T}" /> for running commands in the context of a <see cref="CBScript" />.
		/// </summary>
		/// <returns> A <see cref="ScriptState{T}" />. </returns>
		private ScriptState<Object> CleanScript()
		{
			// Running empty code with this instance as the globals object makes every public
			// member of CBScript callable by its bare name from scripts. The call blocks on
			// .Result, so construction and Clear wait for the engine to finish.
			return CSharpScript.RunAsync("", mOptions, this).Result;
		}

		/// <summary>
		/// Checks the content of a script file.
		/// </summary>
		/// <param name="line">The specified command (or command list) to evaluate.</param>
		/// <returns>The specified command (or list of commands) to evaluate.</returns>
		private static String CheckScriptFile(String line)
		{
			// Input that names an existing file is taken as a path, and the file's whole text is
			// run instead. Any other input, including text that only looks like a path, is run as
			// code.
			if (!File.Exists(line))
			{
				return line;
			}

			// The whole file runs as one submission, so a failure anywhere stops the rest of that
			// file.
			return File.ReadAllText(line);
		}

		/// <summary>
		/// Displays a dialog so that the user can select a <see cref="Concrete" /> by name.
		/// </summary>
		/// <returns>The name of the specified <see cref="Concrete" />, or <c>null</c> if the user cancels.</returns>
		public String PickConcrete()
		{
			return mUI.PickConcrete();
		}

		/// <summary>
		/// Opens the CB Guide in HTML to the Scripting Overview page.
		/// </summary>
		public String Help()
		{
			LaunchHelp("#ScriptOverview.html");
			return "Launching script help file.";
		}

		/// <summary>
		/// Opens the CB Guide in HTML to the page for a particular method.
		/// </summary>
		/// <param name="commandName">The name of the command to get help with.</param>
		public String Help(String commandName)
		{
			// Only public instance methods declared on CBScript count as commands, and the name
			// match is case-sensitive. Help("zoom") therefore falls through to the general
			// commands page.
			if (typeof(CBScript).GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public).Any(x => x.Name == commandName))
			{
				LaunchHelp("#Commands.html#" + commandName);
				return "Launching help file for '" + commandName + "'.";
			}

			LaunchHelp("#Commands.html#");
			return "Command '" + commandName + "' not found.  Launching command help file.";
		}

		/// <summary>
		/// Launches a browser to an anchor on the help pages.
		/// </summary>
		/// <param name="arg">Anchor such as #Commands.html#(somecommand).</param>
		private static void LaunchHelp(String arg)
		{
			// The help URL is built from the product's major version, and the anchor is appended
			// as given.
			Process webProcess =
				new Process { StartInfo = { FileName = "Explorer.exe", Arguments = $"https://docs.example/cb/{Product.Information.Major}/index.html" + arg } };
			webProcess.Start();
		}

		#region Generic Commands

		/// <summary>
		/// Sets the current unit system the program uses for reporting and user input.
		/// </summary>
		/// <param name="style">The name of the unit system (Metric or English).</param>
		public String SetUnits(String style)
		{
			CheckCancel();
			// The unit style name is matched case-insensitively, and the canonical spelling from
			// UnitStyleNames is stored. Passing "metric" therefore stores the listed name.
			String unit = Unit.UnitStyleNames.FirstOrDefault(s => String.Equals(s, style, StringComparison.InvariantCultureIgnoreCase));
			if (unit == null)
			{
				return "Unknown unit style. Please use one of the following:" + Environment.NewLine + String.Join(Environment.NewLine, Unit.UnitStyleNames);
			}

			Unit.UnitStyle = unit;
			// Controller.UnitsChange is called after the unit style is set so that views reflect
			// the new unit system.
			CB.Controller.UnitsChange();
			return "Unit style set to " + unit;
		}

		/// <summary>
		/// Sets the number of decimals displayed on the screen.
		/// </summary>
		/// <param name="precision">The number of decimal places to which to set the precision.</param>
		public String SetDisplayPrecision(Int32 precision)
		{
			// The valid range is 0 to DisplayPrecision.MaxDecimals, both inclusive. Out-of-range
			// values are reported and never stored.
			if (precision < 0)
			{
				return "Precision cannot be negative.";
			}

			if (precision > DisplayPrecision.MaxDecimals)
			{
				return $"Precision cannot be greater than {DisplayPrecision.MaxDecimals}.";
			}

			Unit.DisplayDecimalPlaces = precision;
			CB.Controller.UnitsChange();
			return $"Precision set to {precision} decimal places.";
		}

		/// <summary>
		/// Selects all items with the given name.
		/// </summary>
		/// <param name="names">Name of the item(s) you wish to select.</param>
		public String Select(params String[] names)
		{
			CheckCancel();

			// Names are matched case-insensitively against every selectable object. Every object
			// carrying a requested name is selected, not just the first.
			BaseData[] selectable = (from o in Project.AllSelectableObjects where names.Contains(o.Name, StringComparer.InvariantCultureIgnoreCase) select o).ToArray();
			if (selectable.Any() == false)
			{
				return "Could not find the requested items.";
			}

			CB.Controller.ChangeSelection(selectable);
			return "Object(s) selected.";
		}

		/// <summary>
		/// Selects a list of items by name and deletes them
		/// </summary>
		/// <param name="names">Name of the item(s) that you are wishing to delete</param>
		public void Delete(params String[] names)
		{
			// This acts on whatever the selection is after Select runs.
			Select(names);
			Delete();
		}

		/// <summary>
		/// Deletes the selected objects in the user interface.
		/// </summary>
		public void Delete()
		{
			CheckCancel();
			CB.Controller.DeleteSelected();
		}

		/// <summary>
		/// Deletes all vertices, and with them the model items built on them.
		/// This method selects all items so that the user doesn't have to one by one.
		/// </summary>
		public void DeleteAll()
		{
			CheckCancel();
			CB.Controller.UnselectAll();
			// Only vertices are selected. Per the summary, items built on those vertices go with
			// them when the selection is deleted.
			CB.Controller.ChangeSelection(CB.Controller.Project.Vertices);
			Delete();
		}

		/// <summary>
		/// Zooms the plan view rendering to the <see cref="BaseData" /> with the given name.
		/// </summary>
		/// <param name="name">A <see cref="BaseData" /> <see cref="BaseData.Name" /></param>
		/// <returns>Success or failure message</returns>
		public String Zoom(String name)
		{
			CheckCancel();

			// Unlike Select and Find, this lookup compares names exactly, so case matters here.
			BaseData obj = Project.AllSelectableObjects.FirstOrDefault(o => o.Name == name);
			if (obj == null)
			{
				return "Could not find the requested item.";
			}

			mUI.ZoomToObject(obj);
			return "Zoomed";
		}

		/// <summary>
		/// Prints the given names in a comma separated list.
		/// </summary>
		/// <param name="names">Several names of supports or objects.</param>
		public String Print(IEnumerable<String> names)
		{
			return String.Join(", ", names);
		}

		/// <summary>
		/// Lists the names in the given enumerable in CRLF-separated rows.
		/// </summary>
		/// <param name="names">Several names of supports or objects.</param>
		public String List(IEnumerable<String> names)
		{
			return String.Join(Environment.NewLine, names);
		}

		/// <summary>
		/// Sets the visible Result Case or Service Case
		/// </summary>
		/// <param name="resultCase">Name of the result case or service case to turn visible</param>
		public async Task SetVisibleRC(String resultCase)
		{
			CheckCancel();
			ResultCase r = GetResultCase(resultCase) ?? throw new ArgumentException(CouldntFind(resultCase));
			await mUI.SetVisRC(r);
		}

		/// <summary>
		/// This method sets whether or not the model's self-weight is considered
		/// </summary>
		/// <param name="hasSelfWeight">If the project has self-weight to be included for mebers. Set to false for analyzing vertical models</param>
		public void SetModelSelfWeight(Boolean hasSelfWeight)
		{
			// Self-weight on maps to UseSelfWeight and off maps to NoSelfWeight. No other
			// project type can be set from here.
			ModCriteria(t => t.ProjectType = hasSelfWeight ? ETProjectType.UseSelfWeight : ETProjectType.NoSelfWeight);
		}

		/// <summary>
		/// Changes the current project's title to the specified string
		/// </summary>
		/// <param name="title">Project title</param>
		public void SetTitle(String title)
		{
			// A null title is stored as an empty string, so the criteria never hold null here. The
			// billing and notes setters below follow the same rule.
			ModCriteria(t => t.ProjectTitle = title ?? "");
		}

		/// <summary>
		/// Changes the current project's billing information
		/// </summary>
		/// <param name="billing">Billing information</param>
		public void SetBillingReference(String billing)
		{
			ModCriteria(t => t.BillingInformation = billing ?? "");
		}

		/// <summary>
		/// Changes the current project's notes field to the specified string
		/// </summary>
		/// <param name="notes">Project notes</param>
		public void SetProjectNotes(String notes)
		{
			ModCriteria(t => t.ProjectNotes = notes ?? "");
		}

		/// <summary>
		/// Changes the nodal tolerance of the project, used by the design engine.
		/// </summary>
		/// <param name="tolerance">nodal tolerance</param>
		public void SetNodalTolerance(Double tolerance)
		{
			// The tolerance is given in small length units and converted to internal units before
			// it is stored.
			ModCriteria(t => t.NodalTolerance = Conv(ETUnit.LENGTH_SMALL_UNIT, tolerance));
		}

		/// <summary>
		/// Sets the mesh density to coarse.
		/// </summary>
		public void SetMeshCoarse()
		{
			ModMesh(MeshDensityType.Coarse);
		}

		/// <summary>
		/// Sets the mesh density to medium.
		/// </summary>
		public void SetMeshMedium()
		{
			ModMesh(MeshDensityType.Normal);
		}

		/// <summary>
		/// Sets the mesh density to fine.
		/// </summary>
		public void SetMeshFine()
		{
			ModMesh(MeshDensityType.Fine);
		}

		/// <summary>
		/// Modmeshes the mesh dependent on the given type
		/// </summary>
		/// <param name="type">Mesh type</param>
		private void ModMesh(MeshDensityType type)
		{
			ModCriteria(t => t.MeshType = type);
		}

		/// <summary>
		/// Sets a user defined mesh density with the given element count.
		/// </summary>
		/// <param name="elementCount">The number of elements to use for minimum mesh density.</param>
		public void SetMeshCustom(Int32 elementCount)
		{
			ModCriteria(t =>
			{
				t.MeshType = MeshDensityType.UserDefined;
				// MeshType is switched to UserDefined together with the count, so setting a count
				// on its own always takes effect.
				t.ElementCount = elementCount;
			});
		}

		/// <summary>
		/// Sets E-Factor for concrete
		/// </summary>
		/// <param name="factor">The concrete E-Factor, based on the amount of cracking in your model.</param>
		public void SetEFactor(Double factor)
		{
			ModCriteria(c => c.ConcreteEFactor = factor);
		}

		/// <summary>
		/// Adds, Smallest, Largest options in the Overlap Thickness options under Desing Criteria
		/// </summary>
		/// <param name="setting">Add, Smallest, Largest</param>
		public String ThicknessOverlap(String setting)
		{
			// Each pair maps the name a user types to an OverlapThickness value. The names are
			// also listed back to the user when no match is found.
			var opts = MoreLinq.Enumerate(("Add", OverlapThickness.UseSum),
			                              ("Smallest", OverlapThickness.UseSmallest),
			                              ("Largest", OverlapThickness.UseLargest));
			// The setting name is compared case-insensitively.
			var opt = opts.FirstOrDefault(nameValue => SameName(nameValue.Item1, setting));
			// FirstOrDefault on a value tuple returns default, whose Item1 is null, so a null
			// Item1 means no name matched.
			if (opt.Item1 == null)
			{
				return CouldntFind(setting) + " Use one of the following:\n" + Print(opts.Select(o => o.Item1));
			}

			ModCriteria(c => c.OverlapThicknessType = opt.Item2);
			return "Changed thickness overlap setting to " + opt.Item1;
		}

		/// <summary>
		/// Displays a dialog so that the user can select a concrete material, which will be applied to all boundaries and members.
		/// </summary>
		/// <returns>the result of the operation</returns>
		public String SetMaterial()
		{
			// A cancelled dialog passes null, and SetMaterial(String) then returns null without
			// changing anything.
			return SetMaterial(PickConcrete());
		}

		/// <summary>
		/// Sets the material boundaries and beams to the given concrete
		/// </summary>
		/// <param name="concrete">The name of the concrete to use</param>
		/// <returns>success or failure result</returns>
		public String SetMaterial(String concrete)
		{
			CheckCancel();
			if (concrete == null)
			{
				// Null here means the pick dialog was cancelled, so nothing is changed and no
				// message is shown.
				return null;
			}

			Material material = MaterialDatabase.DB.FindMaterial(concrete);
			if (material == null)
			{
				return CouldntFind(concrete);
			}

			// Only a Concrete material is accepted. Any other material found in the database is
			// rejected with a message.
			if (! (material is Concrete c))
			{
				return "Material must be concrete.";
			}

			if (CB.Controller.ChangeMaterial(c) == false)
			{
				return "Failed to change material.";
			}

			return $"Boundary and beam material changed to {concrete}.";
		}

		/// <summary>
		/// Modify the project criteria at a certain point in time
		/// </summary>
		/// <param name="mod">may be a lambda, which will take the criteria and modify it</param>
		private void ModCriteria(Action<Criteria> mod)
		{
			// Each criteria change works on a copy, and the old and new objects are both passed to
			// the controller. The live criteria are never edited in place.
			CheckCancel();
			Criteria cOld = CB.Controller.Project.Criteria;
			var cNew = new Criteria(cOld);
			// The lambda may set several fields, and all of them go through in one ModifyCriteria
			// call.
			mod(cNew);
			CB.Controller.ModifyCriteria(cOld, cNew);
		}

		#endregion

		#region Model

		/// <summary>
		/// Lists all of the vertices in the current model
		/// </summary>
		/// <returns>The vertex names</returns>
		public List<String> Vertices()
		{
			return List(Project.Model.Vertices);
		}

		/// <summary>
		/// Moves the vertex to the given location
		/// </summary>
		/// <param name="vertex">The vertex name (coordinates)</param>
		/// <param name="x">The new horizontal location</param>
		/// <param name="y">The new vertical location</param>
		/// <returns>success or failure of the operation</returns>
		public String MoveTo(String vertex, Double x, Double y)
		{
			CheckCancel();
			Vertex v = FindVertex(vertex);
			if (v == null)
			{
				return CouldntFind(vertex);
			}

			// The vertex is copied and its new position set on the copy. The controller then
			// receives both the original and the edited copy.
			var tmp = new Vertex(v) {X = ConvLL(x), Y = ConvLL(y)};
			if (CB.Controller.ModifyVertex(v, tmp) == false)
			{
				return "Failed";
			}

			return "Modified";
		}

		/// <summary>
		/// Moves the given vertex by name to the given location
		/// </summary>
		/// <param name="vertex">Name of the vertex</param>
		/// <param name="location">The new location (Point with (X,Y)) of the vertex</param>
		/// <returns>Success or failure of the operation</returns>
		public String MoveTo(String vertex, Location location)
		{
			return MoveTo(vertex, location.X, location.Y);
		}

		/// <summary>
		/// Moves the vertex by the given magnitude vector
		/// </summary>
		/// <param name="vertex">The vertex name (coordinates)</param>
		/// <param name="dx">The horizontal magnitude of the movement</param>
		/// <param name="dy">The vertical magnitude of the movement</param>
		/// <returns>Success or failure message of the movement</returns>
		public String MoveBy(String vertex, Double dx, Double dy)
		{
			CheckCancel();
			Vertex old = FindVertex(vertex);
			if (old == null)
			{
				return CouldntFind(vertex);
			}

			var v = new Vertex(old);
			// The offsets are converted to internal length and added to the existing internal
			// coordinates. For example, with X at 10 and dx of 2, X becomes 12 in user units.
			v.X += ConvLL(dx);
			v.Y += ConvLL(dy);
			if (CB.Controller.ModifyVertex(old, v) == false)
			{
				return "Failed";
			}

			return "Modified";
		}

		/// <summary>
		/// Reports the current X Cartesian absolute coordinate of the vertex.
		/// </summary>
		/// <param name="vert">Vertex name in the context of the model's vertex collection</param>
		public Double X(String vert)
		{
			return Coord(vert, Cartesian.X);
		}

		/// <summary>
		/// Reports the current Y Cartesian absolute coordinate of the vertex.
		/// </summary>
		/// <param name="vert">Vertex name in the context of the model's vertex collection</param>
		public Double Y(String vert)
		{
			return Coord(vert, Cartesian.Y);
		}

		/// <summary>
		/// Finds any point by name in the context of its applicable collection.
		/// Very useful for the X and Y Cartesian absolute coordinate scripting methods.
		/// </summary>
		/// <param name="name">Name to find in any applicable model collection</param>
		private static IPoint3D FindPt(String name)
		{
			return FindVertex(name);
		}

		/// <summary>
		/// Finds a point by name in the context of its applicable collection.
		/// </summary>
		/// <param name="name">Name of the point to find then report the cartesian coordinate</param>
		/// <param name="c">Specified Cartesian absolute coordinate (X or Y)</param>
		private Double Coord(String name, Cartesian c)
		{
			CheckCancel();
			IPoint3D p = FindPt(name);
			if (p == null)
			{
				// An unknown name yields NaN rather than an exception, so script arithmetic
				// continues but shows the result as NaN.
				return Double.NaN;
			}

			// The coordinate is converted back to large length units in the current unit system,
			// to match the units used by MoveTo.
			return p.XYZ(c).Map(x => Unit.ConvertToCurrent(x, ETUnit.LENGTH_LARGE_UNIT));
		}

		/// <summary>
		/// Finds a vertex with a specific name.
		/// </summary>
		/// <param name="vert">Specified Vertex name</param>
		private static Vertex FindVertex(String vert)
		{
			return Find(vert, Project.Model.Vertices);
		}

		/// <summary>
		/// Lists the names of all of the model boundaries in the current model.
		/// </summary>
		public List<String> Boundaries()
		{
			return List(Project.Model.Areas);
		}

		/// <summary>
		/// Adds a new model boundary with a specific arrangement of vertices.
		/// </summary>
		/// <param name="x">The x location of each of the vertices in a list</param>
		/// <param name="y">The y location of each of the vertices in a list</param>
		/// <returns>Either the "Add Failed" message or the name of the added boundary.</returns>
		public String AddBoundary(List<Double> x, List<Double> y)
		{
			CheckCancel();
			// At least three points are required per list, and the two lists must be the same
			// length. Zip pairs x[i] with y[i] in order.
			if (x.Count < 3 || y.Count < 3)
			{
				return "Please specify at least three points.";
			}

			if (x.Count != y.Count)
			{
				return "Need the same number of x and y coordinates.";
			}

			// The points are taken in list order, so the boundary is traced in the order the
			// coordinates were given.
			return AddBoundaryMsg(CB.Controller.AddArea(x.Zip(y, (xx, yy) => new Point3D(ConvLL(xx), ConvLL(yy)))));
		}

		/// <summary>
		/// Adds a new model boundary with a specific arrangement of vertices.
		/// </summary>
		/// <param name="locations">The ordered list of locations (Points)</param>
		/// <returns>Either the "Add Failed" message or the name of the added boundary.</returns>
		public String AddBoundary(params Location[] locations)
		{
			CheckCancel();
			// A null or short params array is rejected before any point is converted.
			if (locations == null || locations.Length < 3)
			{
				return "Please specify at least three locations.";
			}

			// Each location is converted from large length units, like the coordinate overload
			// above.
			return AddBoundaryMsg(CB.Controller.AddArea(locations.Select(l => new Point3D(ConvLL(l.X), ConvLL(l.Y)))));
		}

		/// <summary>
		/// Adds a rectangular model boundary.
		/// </summary>
		/// <param name="x">x coordinate of the reference point</param>
		/// <param name="y">y coordinate of the reference point</param>
		/// <param name="width">Width of the rectangle</param>
		/// <param name="height">The height of the rectangle</param>
		/// <returns>Either the "Add Failed" message or the name of the added boundary.</returns>
		public String AddRectangleBoundary(Double x, Double y, Double width, Double height)
		{
			CheckCancel();
			return AddBoundaryMsg(CB.Controller.AddRectangleBoundary(new Point3D(ConvLL(x), ConvLL(y)), ConvLL(width), ConvLL(height)));
		}

		/// <summary>
		/// Adds a circular model boundary.
		/// </summary>
		/// <param name="x">X location of the center of the circle</param>
		/// <param name="y">Y location of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <returns>Either the "Add Failed" message or the name of the added boundary.</returns>
		public String AddCircleBoundary(Double x, Double y, Double radius)
		{
			CheckCancel();
			return AddBoundaryMsg(CB.Controller.AddCircleBoundary(new Point3D(ConvLL(x), ConvLL(y)), ConvLL(radius)));
		}

		/// <summary>
		/// Adds an equal sided polygon model boundary.
		/// </summary>
		/// <param name="x">The x coordinate of the center of the polygon.</param>
		/// <param name="y">The y coordinate of the center of the polygon.</param>
		/// <param name="radius">Distance from the center to the edge of the polygon</param>
		/// <param name="sides">Number of sides of the equal-sided polygon</param>
		/// <param name="angle">Rotation angle of the polygon</param>
		/// <returns>Either the "Add Failed" message or the name of the added boundary.</returns>
		public String AddPolygonBoundary(Double x, Double y, Double radius, Int32 sides, Double angle)
		{
			CheckCancel();
			// The angle is converted from the current angle unit, and the radius from large length
			// units. The side count is passed on unconverted.
			return AddBoundaryMsg(CB.Controller.AddEqualSidePolygon(new Point3D(ConvLL(x), ConvLL(y)), ConvLL(radius), sides, Conv(ETUnit.ANGLE_UNIT, angle)));
		}

		/// <summary>
		/// Adds a message.
		/// </summary>
		/// <param name="added">whether or not the list was successfully added</param>
		private static String AddBoundaryMsg(Boolean added)
		{
			// On success this reports the name of the last area, which is taken to be the one just
			// added.
			return AddMessage(added, Project.Model.Areas);
		}

		/// <summary>
		/// Toggles whether or not a certain boundary is a hole.
		/// </summary>
		/// <param name="boundary">Name of the boundary to toggle</param>
		/// <returns>"Modified" or "Failed"</returns>
		public String ToggleHole(String boundary)
		{
			// Calling this twice returns the boundary to its original hole state.
			return ModifyBoundary(boundary, t => t.IsHole = ! t.IsHole);
		}

		/// <summary>
		/// Changes the named boundary's thickness to the given value.
		/// </summary>
		/// <param name="boundary">Name of the boundary to change</param>
		/// <param name="thickness">Thickness in small length units (inches or mm)</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String Thickness(String boundary, Double thickness)
		{
			// Thickness is given in small length units, while positions and sizes use large length
			// units.
			return ModifyBoundary(boundary, t => t.Mesh.Thickness = Conv(ETUnit.LENGTH_SMALL_UNIT, thickness));
		}

		/// <summary>
		/// Toggles whether or not a boundary is included in self-weight
		/// </summary>
		/// <param name="boundary">Name of the boundary to be changed</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String ToggleSelfWeight(String boundary)
		{
			// This flips the current self-weight setting of the boundary's mesh.
			return ModifyBoundary(boundary, t => t.Mesh.IncludeSelfWeight = ! t.Mesh.IncludeSelfWeight);
		}

		/// <summary>
		/// Changes the height of a rectangular boundary, or the diameter of a circular boundary.
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="height">Length in large length units</param>
		/// <returns>"Modified" if tried and was able to change, or a message saying the operation is not valid for this kind of boundary</returns>
		public String Height(String boundary, Double height)
		{
			// A circle has no separate height, so the value is treated as a diameter and halved to
			// get the radius. For example, 10 gives a radius of 5. Rectangles take the height
			// directly. Polygons get no action, so they return the polygon message.
			return ModifyBoundaryDimension(boundary, null, t => t.Radius = ConvLL(height) / 2, t => t.Height = ConvLL(height));
		}

		/// <summary>
		/// Changes the width of a rectangular boundary, or the diameter of a circular boundary.
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="width">Length in large length units</param>
		/// <returns>"Modified" if tried and was able to change, or a message saying the operation is not valid for this kind of boundary</returns>
		public String Width(String boundary, Double width)
		{
			// Width follows the same rule as Height: for a circle the value is a diameter and is
			// halved, for a rectangle it is set directly.
			return ModifyBoundaryDimension(boundary, null, t => t.Radius = ConvLL(width) / 2, t => t.Width = ConvLL(width));
		}

		/// <summary>
		/// Changes the theta of the boundary to the specified theta (Must be a rectangle or polygon boundary, otherwise will return a string saying so)
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="theta">Angle in the default unit</param>
		/// <returns>"Modified" if tried and was able to change, "Operation not valid for a generic boundary." if the name given was a generic boundary, or "Operation not valid for a circular boundary." if a circle boundary</returns>
		public String Theta(String boundary, Double theta)
		{
			// Theta applies to polygons and rectangles. A circle has no orientation, so it gets no
			// action.
			return ModifyBoundaryDimension(boundary, s => s.Theta = Conv(ETUnit.ANGLE_UNIT, theta), null, s => s.Theta = Conv(ETUnit.ANGLE_UNIT, theta));
		}

		/// <summary>
		/// Changes the radius of the boundary to the specified radiud (Must be a circle or polygon boundary, otherwise will return a string saying so)
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="radius">Length in the default unit</param>
		/// <returns>"Modified" if tried and was able to change, "Operation not valid for a generic boundary." if the name given was a generic boundary, or "Operation not valid for a rectangular boundary." if a rectangle boundary</returns>
		public String Radius(String boundary, Double radius)
		{
			// Radius applies to polygons and circles only. Rectangles return the rectangle
			// message.
			return ModifyBoundaryDimension(boundary, s => s.Radius = Conv(ETUnit.LENGTH_LARGE_UNIT, radius), s => s.Radius = Conv(ETUnit.LENGTH_LARGE_UNIT, radius), null);
		}

		/// <summary>
		/// Changes the boundary side count dimension to the specified side count (must be a polygon boundary, otherwise returns a string indicating issue)
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="sideCount">How many sides the boundary should have</param>
		/// <returns>"Modified" if tried and was able to change, or a message saying the operation is not valid for this kind of boundary</returns>
		public String SideCount(String boundary, Int32 sideCount)
		{
			// The side count is used only by equal-sided polygons. It is passed through
			// unconverted.
			return ModifyBoundaryDimension(boundary, s => s.SideCount = sideCount, null, null);
		}

		/// <summary>
		/// Changes the polygon side length
		/// </summary>
		/// <param name="boundary">Name of the boundary to modify</param>
		/// <param name="length">Length to change to in large length units</param>
		/// <returns>"Modified" if tried and was able to change, or a message saying the operation is not valid for this kind of boundary</returns>
		public String SideLength(String boundary, Double length)
		{
			return ModifyBoundaryDimension(boundary, s => s.SideLength = ConvLL(length), null, null);
		}

		/// <summary>
		/// Moves the center of the named model boundary to the specified location.
		/// </summary>
		/// <param name="boundary">Target boundary.</param>
		/// <param name="x">Absolute X Cartesian coordinate</param>
		/// <param name="y">Absolute Y Cartesian coordinate</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveCenterTo(String boundary, Double x, Double y)
		{
			CheckCancel();
			Area b = FindBoundary(boundary);
			if (b == null)
			{
				return CouldntFind(boundary);
			}

			// A vertex-list boundary has no center vertex, so it is turned away before Center is
			// used.
			if (b.Type == Area.AreaType.CustomizedVertexList)
			{
				return "Operation not valid for a generic boundary.";
			}

			// The boundary is moved by moving its center vertex, and the same vertex rules and
			// messages apply.
			return MoveTo(b.Center.Name, x, y);
		}

		/// <summary>
		/// Moves the center of the named model boundary to the specified location.
		/// </summary>
		/// <param name="boundary">Target boundary.</param>
		/// <param name="location">The center location to move to</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveCenterTo(String boundary, Location location)
		{
			return MoveCenterTo(boundary, location.X, location.Y);
		}

		/// <summary>
		/// Moves the named model boundary by the specified vector.
		/// </summary>
		/// <param name="boundary">Target boundary.</param>
		/// <param name="dx">Horizontal magnitude of the movement</param>
		/// <param name="dy">Vertical magnitude of the movement</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveCenterBy(String boundary, Double dx, Double dy)
		{
			CheckCancel();
			Area b = FindBoundary(boundary);
			if (b == null)
			{
				return CouldntFind(boundary);
			}

			if (b.Type == Area.AreaType.CustomizedVertexList)
			{
				return "Operation not valid for a generic boundary.";
			}

			return MoveBy(b.Center.Name, dx, dy);
		}

		/// <summary>
		/// Modifies a dimension of a boundary.
		/// </summary>
		/// <param name="boundary">Name of the boundary to change the dimension of</param>
		/// <param name="poly">If the boundary is of this type, the action will be performed (a polygon)</param>
		/// <param name="circle">If the boundary is of this type, the action will be performed (a circle)</param>
		/// <param name="rectangle">If the boundary is of this type, the action will be performed (a rectangle)</param>
		/// <returns>"Modified" if tried and was able to change, "Operation not valid for a generic boundary." if the name given was a generic boundary, or "Operation not valid for a (type) boundary." if not a type boundary</returns>
		private String ModifyBoundaryDimension(String boundary, Action<Area> poly, Action<Area> circle, Action<Area> rectangle)
		{
			// A null action for a shape means the change does not apply to that shape, and a
			// message is returned in its place. Returning null lets ModifyBoundary go on and
			// commit the copy.
			return ModifyBoundary(boundary, s =>
			{
				switch (s.Type)
				{
					// Vertex-list boundaries are always rejected, whatever actions are passed.
					case Area.AreaType.CustomizedVertexList:
						return "Operation not valid for a generic boundary.";
					case Area.AreaType.Rectangle:
						if (rectangle == null)
						{
							return "Operation not valid for a rectangular boundary.";
						}

						rectangle(s);
						break;
					case Area.AreaType.Circle:
						if (circle == null)
						{
							return "Operation not valid for a circular boundary.";
						}

						circle(s);
						break;
					case Area.AreaType.EqualSidedPolygon:
						if (poly == null)
						{
							return "Operation not valid for a polygon boundary.";
						}

						poly(s);
						break;
				}

				// A boundary type not listed in the switch falls through to null. The unchanged
				// copy is then still sent to ModifyAreas.
				return null;
			});
		}

		/// <summary>
		/// Modifies a setting of a boundary.
		/// </summary>
		/// <param name="boundary">The name of the boundary to change</param>
		/// <param name="mod">The modification to perform</param>
		/// <returns>"Modified" or "Failed"</returns>
		private String ModifyBoundary(String boundary, Action<Area> mod)
		{
			// Wraps a plain action so it always reports success, which lets the Func overload
			// below decide whether to commit.
			return ModifyBoundary(boundary, s =>
			{
				mod(s);
				return null;
			});
		}

		/// <summary>
		/// Modifies a setting of a boundary.
		/// </summary>
		/// <param name="boundary">The name of the boundary to change</param>
		/// <param name="mod">
		///	The modification to perform on a copy of the boundary; returns an error message, or null if the change can be applied
		/// </param>
		/// <returns>"Modified" or "Failed"</returns>
		private String ModifyBoundary(String boundary, Func<Area, String> mod)
		{
			CheckCancel();
			Area old = FindBoundary(boundary);
			if (old == null)
			{
				return CouldntFind(boundary);
			}

			// The edits go to a copy. A non-null message from mod stops here, before the
			// controller is called, so the model stays unchanged.
			var tmp = new Area(old);
			String msg = mod(tmp);
			if (msg != null)
			{
				return msg;
			}

			// The old and new areas are passed together as a ModificationSet, and the controller
			// applies the replacement.
			if (CB.Controller.ModifyAreas(ModificationSet.Create(old, tmp)) == false)
			{
				return "Failed";
			}

			return "Modified";
		}

		/// <summary>
		/// Sets a single material boundary to use 'Optimize Rebar' for rebar specification.
		/// Use this method if the user wants the reinforcement to designed using optimization methods.
		/// This method turns on 'One Layer of Reinforcement' criteria, removing the ability to
		/// use a double layer of reinforcement.
		/// </summary>
		/// <param name="boundary">The boundary to set rebar options for.</param>
		/// <param name="xBarsTop">If this is true, the X bars are closer to the top of the model.</param>
		/// <param name="bottomCover">The distance between the bottom of the slab and the bottom rebar.</param>
		/// <param name="barPatterns">One or more rebar & spacing patterns to consider when optimizing the reinforcement. Item1 is the bar size, Item2 is the bar spacing.</param>
		public String SingleMat_Optimize(String boundary, Boolean xBarsTop, Double bottomCover, params (String size, Double spacing)[] barPatterns)
		{
			return ModifyReinforcing(boundary, reinf =>
			{
				// If any bar pattern fails to parse, the whole change is refused and the boundary
				// is left as it was.
				var sets = OptimizeOptions(barPatterns);
				if (sets.Error != null)
				{
					return sets.Error;
				}

				// Single-mat optimize turns on one layer and replaces all bar patterns with the
				// optimization sets.
				return reinf.WithUseOneLayer(true)
				            .WithSingleMatXBarsTop(xBarsTop)
				            .WithBottomCover(Conv(ETUnit.LENGTH_SMALL_UNIT, bottomCover))
				            .WithDesignApproach(DesignApproach.Optimize)
				            .WithBarPatterns(new OptimizationSets(sets.Item));
			});
		}

		/// <summary>
		/// Converts the given pattern array into bar types.
		/// </summary>
		/// <param name="barPatterns">The option array</param>
		/// <returns>a return of either list or error</returns>
		private Return<List<SlabRebarSet>> OptimizeOptions((String size, Double spacing)[] barPatterns)
		{
			// An empty or null pattern list is refused, because optimization needs at least one
			// size and spacing pair to choose from.
			if (barPatterns == null || barPatterns.Length == 0)
			{
				return "At least one bar pattern is required.";
			}

			var sets = barPatterns.Select(x => GetSet(x.size, x.spacing))
			                      .ToList();
			// Only the first parse error is reported, even if several patterns are bad.
			var error = sets.Select(s => s.Error)
			                .FirstOrDefault(e => e != null);
			if (error != null)
			{
				return error;
			}

			// The order of the patterns follows the order of the arguments.
			return sets.Select(p => p.Item)
			           .ToList();
		}

		/// <summary>
		/// Sets a double material boundary to use 'Optimize Rebar' for rebar specification.
		/// Use this method if the user wants the reinforcement to designed using optimization methods.
		/// This method turns off 'One Layer of Reinforcement' criteria, effectively
		/// allowing the use of a double layer of reinforcement.
		/// </summary>
		/// <param name="boundary">The boundary to set rebar options for.</param>
		/// <param name="topXTop">If this is true, the top X bars are closer to the top of the model.</param>
		/// <param name="topCover">The distance between the top of the slab and the top rebar.</param>
		/// <param name="bottomXTop">If this is true, the bottom X bars are closer to the top of the model.</param>
		/// <param name="bottomCover">The distance between the bottom of the slab and the bottom rebar.</param>
		/// <param name="barPatterns">One or more rebar & spacing patterns to consider when optimizing the reinforcement. Item1 is the bar size, Item2 is the bar spacing.</param>
		public String DoubleMat_Optimize(String boundary, Boolean topXTop, Double topCover, Boolean bottomXTop, Double bottomCover, params (String size, Double spacing)[] barPatterns)
		{
			return ModifyReinforcing(boundary, reinf =>
			{
				var sets = OptimizeOptions(barPatterns);
				if (sets.Error != null)
				{
					return sets.Error;
				}

				// Double-mat optimize turns one layer off and sets top and bottom cover and bar
				// orientation together.
				return reinf.WithUseOneLayer(false)
				            .WithTopMatXBarsTop(topXTop)
				            .WithTopCover(Conv(ETUnit.LENGTH_SMALL_UNIT, topCover))
				            .WithBottomMatXBarsTop(bottomXTop)
				            .WithBottomCover(Conv(ETUnit.LENGTH_SMALL_UNIT, bottomCover))
				            .WithDesignApproach(DesignApproach.Optimize)
				            .WithBarPatterns(new OptimizationSets(sets.Item));
			});
		}

		/// <summary>
		/// Sets a single material boundary to use the 'Specify Rebar' for rebar specification.
		/// Use this method if the user knows which rebar types and bar spacing are used in the
		/// boundary.
		/// This method turns on the 'One Layer of Rebar' criteria, effectively only allowing 1
		/// layer of reinforcement.
		/// </summary>
		/// <param name="boundary">The boundary to set rebar options for.</param>
		/// <param name="xBarsTop">If this is true the X bars are closer to the top of the model.</param>
		/// <param name="bottomCover">The distance between the bottom of the slab and the bottom rebar.</param>
		/// <param name="xSize">The size of the bars in the X direction.</param>
		/// <param name="xSpacing">The distance between bars in the X direction.</param>
		/// <param name="ySize">The size of the bars in the Y direction.</param>
		/// <param name="ySpacing">The distance between bars in the Y direction.</param>
		public String SingleMat_Specify(String boundary, Boolean xBarsTop, Double bottomCover, String xSize, Double xSpacing, String ySize, Double ySpacing)
		{
			return ModifyReinforcing(boundary, reinf =>
			{
				// The X and Y sets are validated in that order, and the first error is returned.
				var x = GetSet(xSize, xSpacing);
				if (x.Error != null)
				{
					return x.Error;
				}

				var y = GetSet(ySize, ySpacing);
				if (y.Error != null)
				{
					return y.Error;
				}

				// The single-mat X and Y sets are replaced, while the top and bottom sets are
				// carried over from the current reinforcement. Switching back to double mat later
				// therefore keeps those sets.
				return reinf.WithUseOneLayer(true)
				            .WithSingleMatXBarsTop(xBarsTop)
				            .WithBottomCover(Conv(ETUnit.LENGTH_SMALL_UNIT, bottomCover))
				            .WithDesignApproach(DesignApproach.Specify)
				            .WithBarPatterns(new OptimizationSets(x.Item.SequenceOne(),
				                                                  y.Item.SequenceOne(),
				                                                  reinf.BarPatterns.TopX,
				                                                  reinf.BarPatterns.TopY,
				                                                  reinf.BarPatterns.BottomX,
				                                                  reinf.BarPatterns.BottomY));
			});
		}

		/// <summary>
		/// Sets a double material boundary to use 'Specify Rebar' for rebar specification.
		/// Use this method if the user knows which rebar types and bar spacing are used in the
		/// boundary.
		/// This method turns off the 'One Layer of Rebar' criteria, effectively allowing a
		/// second layer of reinforcement.
		/// </summary>
		/// <param name="boundary">The boundary to set rebar options for.</param>
		/// <param name="topXTop">If this is true the top X bars are closer to the top of the model.</param>
		/// <param name="topCover">The distance between the top of the slab and the top layer of rebar.</param>
		/// <param name="bottomXTop">If this is true the bottom X bars are closer to the top of the model.</param>
		/// <param name="bottomCover">The distance between the bottom of the slab and the bottom layes of rebar.</param>
		/// <param name="topXSize">The size of the bars in the top X direction.</param>
		/// <param name="topXSpacing">The distance between bars in the top X direction.</param>
		/// <param name="topYSize">The size of the bars in the top Y direction.</param>
		/// <param name="topYSpacing">The distance between bars in the top Y direction.</param>
		/// <param name="bottomXSize">The size of the bars in the bottom X direction.</param>
		/// <param name="bottomXSpacing">The distance between bars in the bottom X direction.</param>
		/// <param name="bottomYSize">The size of the bars in the bottom Y direction.</param>
		/// <param name="bottomYSpacing">The distance between bars in the bottom Y direction.</param>
		public String DoubleMat_Specify(String boundary, Boolean topXTop, Double topCover, Boolean bottomXTop, Double bottomCover, String topXSize, Double topXSpacing,
		                                String topYSize, Double topYSpacing, String bottomXSize, Double bottomXSpacing, String bottomYSize, Double bottomYSpacing)
		{
			return ModifyReinforcing(boundary, reinf =>
			{
				// The four sets are checked in order, top X, top Y, bottom X, bottom Y, and the
				// first error stops the change.
				var ts = GetSet(topXSize, topXSpacing);
				if (ts.Error != null)
				{
					return ts.Error;
				}

				var up = GetSet(topYSize, topYSpacing);
				if (up.Error != null)
				{
					return up.Error;
				}

				var bs = GetSet(bottomXSize, bottomXSpacing);
				if (bs.Error != null)
				{
					return bs.Error;
				}

				var bp = GetSet(bottomYSize, bottomYSpacing);
				if (bp.Error != null)
				{
					return bp.Error;
				}

				// The single-mat sets are carried over unchanged while the four double-mat sets
				// are replaced.
				return reinf.WithUseOneLayer(false)
				            .WithTopMatXBarsTop(topXTop)
				            .WithTopCover(Conv(ETUnit.LENGTH_SMALL_UNIT, topCover))
				            .WithBottomMatXBarsTop(bottomXTop)
				            .WithBottomCover(Conv(ETUnit.LENGTH_SMALL_UNIT, bottomCover))
				            .WithDesignApproach(DesignApproach.Specify)
				            .WithBarPatterns(new OptimizationSets(reinf.BarPatterns.SingleX,
				                                                  reinf.BarPatterns.SingleY,
				                                                  ts.Item.SequenceOne(),
				                                                  up.Item.SequenceOne(),
				                                                  bs.Item.SequenceOne(),
				                                                  bp.Item.SequenceOne()));
			});
		}

		/// <summary>
		/// Modifies the reinforcing parameters of a boundary.
		/// </summary>
		/// <param name="boundary">The boundary to set the criteria of</param>
		/// <param name="mod">The method of what to change, based on rein and mod.  Returns error or the new reinforcement</param>
		private String ModifyReinforcing(String boundary, Func<SlabReinforcement, Return<SlabReinforcement>> mod)
		{
			CheckCancel();
			Area old = FindBoundary(boundary);
			if (old == null)
			{
				return CouldntFind(boundary);
			}

			// mod works on the boundary's current reinforcement and returns either a new
			// reinforcement or an error. An error leaves the boundary untouched.
			var r = mod(old.SlabReinforcement);
			if (r.Error != null)
			{
				return r.Error;
			}

			// Only SlabReinforcement differs between the copy and the original.
			var tmp = new Area(old) {SlabReinforcement = r.Item};
			if (CB.Controller.ModifyReinforcingParameters(ModificationSet.Create(old, tmp)) == false)
			{
				return "Failed";
			}

			return "Modified";
		}

		/// <summary>
		/// Gets the rebar size and spacing sets
		/// </summary>
		/// <param name="size">The bar size</param>
		/// <param name="spacing">The bar spacing</param>
		private Return<SlabRebarSet> GetSet(String size, Double spacing)
		{
			// The size string is parsed by Rebar.Parse, and an unknown size lists every valid size
			// name in the reply.
			RebarSize? rs = Rebar.Parse(size);
			if (rs == null)
			{
				return CouldntFindRebar(size);
			}

			// Spacing is given in small length units.
			return new SlabRebarSet(rs.Value, Conv(ETUnit.LENGTH_SMALL_UNIT, spacing));
		}

		/// <summary>
		/// Printst that we could not find the requested rebar size, along with the sizes that do exist
		/// </summary>
		/// <param name="size">the rebar size</param>
		private String CouldntFindRebar(String size)
		{
			return CouldntFind(size) + " Use one of the following:\n" + Print(Rebar.Sizes.Select(Rebar.RebarSizeName));
		}

		/// <summary>
		/// Searches through model areas to find the boundary with the desired name
		/// </summary>
		/// <param name="name">
		///	Name of the boundary... Can be a custom, circle, polygon (equal sides), or rectangle
		/// </param>
		/// <returns>The requested boundary, or null if not found</returns>
		private static Area FindBoundary(String name)
		{
			return Find(name, Project.Model.Areas);
		}

		#endregion

		#region Members

		/// <summary>
		/// Lists the names of all of the beams (called "members" in the program, and listed under MEMBERS folder in the user interface) in the current model.
		/// </summary>
		public List<String> Beams()
		{
			return List(Project.Model.Beams);
		}

		/// <summary>
		/// Adds a beam based on the given coordinates
		/// </summary>
		/// <param name="xStart">x-coordinate of the starting node</param>
		/// <param name="yStart">y-coordinate of the starting node</param>
		/// <param name="xEnd">x-coordinate of the ending node</param>
		/// <param name="yEnd">y-coordinate of the ending node</param>
		/// <returns>Either the "Add Failed" message or the name of the added beam.</returns>
		public String AddBeam(Double xStart, Double yStart, Double xEnd, Double yEnd)
		{
			CheckCancel();
			return AddBeamMsg(CB.Controller.AddBeam(new Point3D(ConvLL(xStart), ConvLL(yStart)), new Point3D(ConvLL(xEnd), ConvLL(yEnd))));
		}

		/// <summary>
		/// Adds a beam based on the given locations
		/// </summary>
		/// <param name="start">Pt for the starting node</param>
		/// <param name="end">Pt for the ending node</param>
		/// <returns>Either the "Add Failed" message or the name of the added beam.</returns>
		public String AddBeam(Location start, Location end)
		{
			return AddBeam(start.X, start.Y, end.X, end.Y);
		}

		/// <summary>
		/// Adds a new beam to the model.
		/// </summary>
		/// <param name="name">The name of the new beam</param>
		/// <param name="xS">The x-coordinate of the starting node of the beam</param>
		/// <param name="yS">The y-coordinate of the starting node of the beam</param>
		/// <param name="xE">The x-coordinate of the ending node of the beam</param>
		/// <param name="yE">The y-coordinate of the ending node of the beam</param>
		/// <param name="depth">The depth of the beam</param>
		/// <param name="width">The width of the beam</param>
		/// <param name="includeSelfWeight">Whether or not the beam should include its own self dead load</param>
		/// <returns>Either the "Add Failed" message or the name of the added beam.</returns>
		public String AddBeam(String name, Double xS, Double yS, Double xE, Double yE, Double depth, Double width, Boolean includeSelfWeight)
		{
			CheckCancel();
			if (CB.Controller.AddBeam(new Point3D(ConvLL(xS), ConvLL(yS)), new Point3D(ConvLL(xE), ConvLL(yE))))
			{
				// The new beam is taken to be the last one in the list. A second ModifyBeams call
				// then applies the name, size and self-weight, so adding and sizing are two
				// separate model changes.
				Member old = Project.Beams.Last();
				var tmp = new Member(old);
				// A null name keeps the name the controller assigned.
				if (name != null)
				{
					tmp.Name = name;
				}

				// Depth and width are given in small length units, while the end points use large
				// length units.
				tmp.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, depth);
				tmp.Width = Conv(ETUnit.LENGTH_SMALL_UNIT, width);
				tmp.NeedSelfWeight = includeSelfWeight;
				return AddBeamMsg(CB.Controller.ModifyBeams(ModificationSet.Create(old, tmp)));
			}

			// If the add itself fails, nothing is modified and "Add Failed" is returned.
			return AddBeamMsg(false);
		}

		/// <summary>
		/// Adds a new beam to the model.
		/// </summary>
		/// <param name="name">The name of the new beam</param>
		/// <param name="start">Reference point for the starting node of the beam</param>
		/// <param name="end">Reference point for the ending node of the beam</param>
		/// <param name="depth">The depth of the beam</param>
		/// <param name="width">The width of the beam</param>
		/// <param name="includeSelfWeight">Whether or not the beam should include its own self dead load</param>
		/// <returns>Either the "Add Failed" message or the name of the added beam.</returns>
		public String AddBeam(String name, Location start, Location end, Double depth, Double width, Boolean includeSelfWeight)
		{
			return AddBeam(name, start.X, start.Y, end.X, end.Y, depth, width, includeSelfWeight);
		}

		/// <summary>
		/// Sets the beam to be dropped below the concrete model
		/// </summary>
		/// <param name="beam">Name of the beam to modify</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String SetBeamTopFlush(String beam)
		{
			// SetBeamTopFlush maps to DropppedBelowConcreteModel and SetBeamBottomFlush maps to
			// RaisedAboveConcreteModel. The enum names are spelled as the code has them.
			return ModifyBeam(beam, t => t.BeamOffsetType = BeamOffset.DropppedBelowConcreteModel);
		}

		/// <summary>
		/// Sets the center of the beam to be placed on the concrete model plane
		/// </summary>
		/// <param name="beam">Name of the beam to modify</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String SetBeamCentered(String beam)
		{
			return ModifyBeam(beam, t => t.BeamOffsetType = BeamOffset.CenteredOnConcreteModel);
		}

		/// <summary>
		/// Sets the beam to be raised above the concrete model plane
		/// </summary>
		/// <param name="beam">Name of the beam to modify</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String SetBeamBottomFlush(String beam)
		{
			return ModifyBeam(beam, t => t.BeamOffsetType = BeamOffset.RaisedAboveConcreteModel);
		}

		/// <summary>
		/// Modifies one of the beam's settings
		/// </summary>
		/// <param name="beam">Name of the beam to modify</param>
		/// <param name="mod">Modification to make to the beam</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		private String ModifyBeam(String beam, Action<Member> mod)
		{
			CheckCancel();
			Member m = FindBeam(beam);
			if (m == null)
			{
				return CouldntFind(beam);
			}

			var t = new Member(m);
			mod(t);
			// The beam is replaced through ModifyBeams with a copy edited by mod.
			return CB.Controller.ModifyBeams(ModificationSet.Create(m, t)) ? "Modified" : "Failed";
		}

		/// <summary>
		/// Finds the specified beam by name
		/// </summary>
		/// <param name="name">Name of the beam to find</param>
		private static Member FindBeam(String name)
		{
			return Find(name, Project.Model.Beams);
		}

		/// <summary>
		/// Processes the outcome of an add, wether it should return a string indicating so or just the ID
		/// </summary>
		/// <param name="added">Whether or not the beam was added</param>
		private static String AddBeamMsg(Boolean added)
		{
			return AddMessage(added, Project.Model.Beams);
		}

		#endregion

		#region Supports

		#region Point Supports

		/// <summary>
		/// Lists the names of all of the point supports in the current model.
		/// </summary>
		public List<String> PointSupports()
		{
			return List(Project.Model.PointSupports);
		}

		/// <summary>
		/// Adds a point support at the given coordinates
		/// </summary>
		/// <param name="x">The x-coordinate of the point</param>
		/// <param name="y">The y-coordinate of the point</param>
		public String AddPointSupport(Double x, Double y)
		{
			CheckCancel();
			return AddPointSupportMsg(CB.Controller.AddPointSupport(new Point3D(ConvLL(x), ConvLL(y))));
		}

		/// <summary>
		/// Adds a point support at the given coordinates
		/// </summary>
		/// <param name="location">The location where the point support should go (a Point)</param>
		public String AddPointSupport(Location location)
		{
			return AddPointSupport(location.X, location.Y);
		}

		/// <summary>
		/// Changes the name of the point support to the specified name.
		/// </summary>
		/// <param name="currentName">Current name of the point support</param>
		/// <param name="newName">New name of the point support</param>
		/// <returns>success or failure of the change</returns>
		public String NamePointSupport(String currentName, String newName)
		{
			return ModifyPointSupport(currentName, p => { p.Name = newName; });
		}

		/// <summary>
		/// Changes the point support to a square of the specified size
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="size">Length (in small length units) to change the support size to</param>
		/// <returns>Success or failure of the change</returns>
		public String SquarePointSupportSize(String support, Double size)
		{
			return ModifyPointSupport(support, p =>
			{
				p.Shape = PointSupportShape.Square;
				// A square sets width and height to the same converted size.
				p.Width = p.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, size);
			});
		}

		/// <summary>
		/// Changes the point support to a rectangle of the specified size
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="sizeX">Length (in small length units) to change the support X dimension to</param>
		/// <param name="sizeY">Length (in small length units) to change the support Y dimension to</param>
		public String RectanglePointSupportSize(String support, Double sizeX, Double sizeY)
		{
			return ModifyPointSupport(support, p =>
			{
				p.Shape = PointSupportShape.Rectangle;
				p.Width = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeX);
				p.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeY);
			});
		}

		/// <summary>
		/// Changes the point support to a circle of the specified size
		/// </summary>
		/// <param name="support">Name of the point support</param>
		/// <param name="radius">Length (in small length units) to change the support radius to</param>
		public String CirclePointSupportSize(String support, Double radius)
		{
			return ModifyPointSupport(support, p =>
			{
				p.Shape = PointSupportShape.Circle;
				// The radius is given in small length units.
				p.Radius = Conv(ETUnit.LENGTH_SMALL_UNIT, radius);
			});
		}

		/// <summary>
		/// Changes the point support to an I-Shape of the specified size
		/// </summary>
		/// <param name="support">Name of the point support</param>
		/// <param name="sizeX">Length (in small length units) to change the support X dimension to</param>
		/// <param name="sizeY">Length (in small length units) to change the support Y dimension to</param>
		public String IShapePointSupportSize(String support, Double sizeX, Double sizeY)
		{
			return ModifyPointSupport(support, p =>
			{
				p.Shape = PointSupportShape.IShape;
				p.Width = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeX);
				p.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeY);
			});
		}

		/// <summary>
		/// Changes the settings of the point support to the given setting (fixed)
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="dof">Degree of freedom to change</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String FixPointSupport(String support, String dof)
		{
			return ModifyPointSupport(support, t => SetDirection(t, dof, PointSupportType.Fixed));
		}

		/// <summary>
		/// Changes the settings of the point support to the given setting (free)
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="dof">Degree of freedom to change</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String FreePointSupport(String support, String dof)
		{
			return ModifyPointSupport(support, t => SetDirection(t, dof, PointSupportType.Free));
		}

		/// <summary>
		/// Changes the settings of the point support to the given setting (Custom)
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="dof">Degree of freedom to change</param>
		/// <param name="stiffness">Stiffness of the spring (in default units)</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String CustomPointSupport(String support, String dof, Double stiffness)
		{
			return ModifyPointSupport(support, t => SetDirection(t, dof, PointSupportType.SpecifiedK, stiffness));
		}

		/// <summary>
		/// Changes the support type of the point support in the given direction
		/// </summary>
		/// <param name="template">Point support to change settings of</param>
		/// <param name="dof">Degree of freedom to change</param>
		/// <param name="type">Type of support</param>
		/// <param name="stiffness">Spring stiffness</param>
		private static String SetDirection(PointSupport template, String dof, PointSupportType type, Double? stiffness = default)
		{
			// Only DZ, RX and RY are accepted. Any other value returns a message and changes
			// nothing.
			GlobalDOF? g = ParseDOF(dof);
			if (g == null)
			{
				return CouldntFind(dof) + " Use DZ, RX, or RY";
			}

			PointSupport.Support s = template.GetSupport(g.Value)
			                                 .With(type);
			if (stiffness != null)
			{
				// Rotational DOFs use the rotational stiffness unit and DZ uses the linear force
				// unit. The check comes after conversion, so zero or a negative value in any unit
				// is rejected.
				Double k = Conv(g.Value.IsRotation() ? ETUnit.LINEAR_ROTATIONAL_STIFFNESS_UNIT : ETUnit.LINEAR_FORCE_UNIT, stiffness.Value);
				if (k <= 0)
				{
					return "Stiffness must be positive.";
				}

				s = s.With(k);
			}

			// Only the chosen DOF is replaced, and the other two keep their current support.
			SetDirection(template, g.Value, s);
			// Null tells ModifyPointSupport to commit the copy.
			return null;
		}

		/// <summary>
		/// Sets the support of the point support in the given direction
		/// </summary>
		/// <param name="template">Point support to change settings of</param>
		/// <param name="dof">Degree of freedom to change</param>
		/// <param name="s">Type of support</param>
		private static void SetDirection(PointSupport template, GlobalDOF dof, PointSupport.Support s)
		{
			switch (dof)
			{
				case GlobalDOF.DZ:
					template.DZ = s;
					break;
				case GlobalDOF.RX:
					template.RX = s;
					break;
				case GlobalDOF.RY:
					template.RY = s;
					break;
			}
		}

		/// <summary>
		/// Finds the degree of freedom based on codified strings
		/// </summary>
		/// <param name="dof">The codified string (DZ, RX, or RY)</param>
		private static GlobalDOF? ParseDOF(String dof)
		{
			GlobalDOF? g = DegreesOfFreedom.Parse(dof);
			// DegreesOfFreedom.Parse may return other DOFs. Only the three that a point support
			// has are kept, and all others become null.
			if (g is GlobalDOF.RX or GlobalDOF.DZ or GlobalDOF.RY)
			{
				return g.Value;
			}

			return null;
		}

		/// <summary>
		/// Changes the settings of the point support to the given settings (refinement)
		/// </summary>
		/// <param name="support">The name of the point support to modify</param>
		/// <param name="offset">Offset (in small length units)</param>
		/// <param name="startLength">Starting Length (in small length units)</param>
		/// <param name="endLength">Ending Length (in small length units)</param>
		public String RefinePointSupport(String support, Double offset, Double startLength, Double endLength)
		{
			// Offset, start length and end length are given in small length units.
			return ModifyPointSupport(support, t => t.Refinement = GetRefine(offset, startLength, endLength));
		}

		/// <summary>
		/// Changes the settings of the point support to the given settings (unrefine)
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String UnRefinePointSupport(String support)
		{
			// A null refinement means the support has no mesh refinement.
			return ModifyPointSupport(support, t => t.Refinement = null);
		}

		/// <summary>
		/// Moves the point support to the given location
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="x">x-position of the point support (absolute coordinate)</param>
		/// <param name="y">y-position of the point support (absolute coordinate)</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String MovePointSupportTo(String support, Double x, Double y)
		{
			return ModifyPointSupport(support, t =>
			{
				// The new position is absolute, in large length units.
				t.X = ConvLL(x);
				t.Y = ConvLL(y);
			});
		}

		/// <summary>
		/// Moves the point support to the given location
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="location">Point, location to move the point support to</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String MovePointSupportTo(String support, Location location)
		{
			return MovePointSupportTo(support, location.X, location.Y);
		}

		/// <summary>
		/// Moves a point support by a certain amount
		/// </summary>
		/// <param name="support">Name of the point support to change</param>
		/// <param name="dx">X-position of movement</param>
		/// <param name="dy">Y-position of movement</param>
		/// <returns>Either a "Failed" or "Modified"</returns>
		public String MovePointSupportBy(String support, Double dx, Double dy)
		{
			return ModifyPointSupport(support, t =>
			{
				t.X += ConvLL(dx);
				t.Y += ConvLL(dy);
			});
		}

		/// <summary>
		/// Modifies the point supports based on the sub-action
		/// </summary>
		/// <param name="support">The name of the point support to change</param>
		/// <param name="mod">Modification to be done to the point support</param>
		/// <returns>"Modified" or "Failed"</returns>
		private String ModifyPointSupport(String support, Action<PointSupport> mod)
		{
			return ModifyPointSupport(support, p =>
			{
				mod(p);
				return null;
			});
		}

		/// <summary>
		/// Modifies the point supports based on the sub-action
		/// </summary>
		/// <param name="support">The name of the point support to change</param>
		/// <param name="mod">Modification to be done to a copy of the point support; returns an error message, or null if the change can be applied</param>
		/// <returns>"Modified" or "Failed"</returns>
		private String ModifyPointSupport(String support, Func<PointSupport, String> mod)
		{
			{
				CheckCancel();
				// An unknown support name returns a message before any copy is made.
				PointSupport old = FindPointSupport(support);
				if (old == null)
				{
					return CouldntFind(support);
				}

				var tmp = new PointSupport(old);
				// A message from mod, such as a bad DOF or a non-positive stiffness, is returned
				// and nothing is committed.
				String msg = mod(tmp);
				if (msg != null)
				{
					return msg;
				}

				if (CB.Controller.ModifyPointSupports(ModificationSet.Create(old, tmp)) == false)
				{
					return "Failed";
				}

				return "Modified";
			}
		}

		/// <summary>
		/// Gets the mesh refinement
		/// </summary>
		/// <param name="offset">Offset (in small length units)</param>
		/// <param name="startLength">Starting Length (in small length units)</param>
		/// <param name="endLength">Ending Length (in small length units)</param>
		private MeshRefinement GetRefine(Double offset, Double startLength, Double endLength)
		{
			// All three refinement values are converted from small length units.
			return new MeshRefinement(Conv(ETUnit.LENGTH_SMALL_UNIT, offset), Conv(ETUnit.LENGTH_SMALL_UNIT, startLength), Conv(ETUnit.LENGTH_SMALL_UNIT, endLength));
		}

		/// <summary>
		/// Finds the specified point support by name
		/// </summary>
		/// <param name="name">Name of the point support to find</param>
		private static PointSupport FindPointSupport(String name)
		{
			return Find(name, Project.Model.PointSupports);
		}

		/// <summary>
		/// Processes the outcome of an add, wether it should return a string indicating so or just the ID
		/// </summary>
		/// <param name="added">Whether or not the point support was added</param>
		private static String AddPointSupportMsg(Boolean added)
		{
			return AddMessage(added, Project.Model.PointSupports);
		}

		#endregion

		#region Line Supports

		/// <summary>
		/// Lists the names of all the line supports
		/// </summary>
		public List<String> LineSupports()
		{
			return List(Project.Model.LineSupports);
		}

		/// <summary>
		/// Adds a new line support given the points
		/// </summary>
		/// <param name="xStart">Starting X-Coordinate</param>
		/// <param name="yStart">Starting Y-Coordinate</param>
		/// <param name="xEnd">Ending X-Coordinate</param>
		/// <param name="yEnd">Ending Y-Coordinate</param>
		public String AddLineSupport(Double xStart, Double yStart, Double xEnd, Double yEnd)
		{
			CheckCancel();
			return AddLineSupportMsg(CB.Controller.AddLineSupport(new Point3D(ConvLL(xStart), ConvLL(yStart)), new Point3D(ConvLL(xEnd), ConvLL(yEnd))));
		}

		/// <summary>
		/// Adds a new line support given the points
		/// </summary>
		/// <param name="start">Point for the starting point</param>
		/// <param name="end">Point for the ending point</param>
		public String AddLineSupport(Location start, Location end)
		{
			return AddLineSupport(start.X, start.Y, end.X, end.Y);
		}

		/// <summary>
		/// Adds a new line support, given the points
		/// </summary>
		/// <param name="name">Name of the wall supports</param>
		/// <param name="xS">Starting X-Coordinate</param>
		/// <param name="yS">Starting Y-Coordinate</param>
		/// <param name="xE">Ending X-Coordinate</param>
		/// <param name="yE">Ending Y-Coordinate</param>
		/// <param name="thickness">Thickness of the wall support, in small length units</param>
		public String AddLineSupport(String name, Double xS, Double yS, Double xE, Double yE, Double thickness)
		{
			CheckCancel();
			if (CB.Controller.AddLineSupport(new Point3D(ConvLL(xS), ConvLL(yS)), new Point3D(ConvLL(xE), ConvLL(yE))))
			{
				// As with AddBeam, the new line support is taken to be the last one, and is then
				// renamed and sized in a second modification.
				Member old = Project.LineSupports.Last();
				var tmp = new Member(old);
				if (name != null)
				{
					tmp.Name = name;
				}

				// Thickness is stored in Width, in small length units.
				tmp.Width = Conv(ETUnit.LENGTH_SMALL_UNIT, thickness);
				return AddLineSupportMsg(CB.Controller.ModifyLineSupports(ModificationSet.Create(old, tmp)));
			}

			return AddLineSupportMsg(false);
		}

		/// <summary>
		/// Adds a new line support, given the points
		/// </summary>
		/// <param name="name">Name of the wall supports</param>
		/// <param name="start">Point for the starting point</param>
		/// <param name="end">Point for the ending point</param>
		/// <param name="thickness">Thickness of the wall support, in small length units</param>
		public String AddLineSupport(String name, Location start, Location end, Double thickness)
		{
			return AddLineSupport(name, start.X, start.Y, end.X, end.Y, thickness);
		}

		/// <summary>
		/// Sets the settings of the line support to the given setting (fixed)
		/// </summary>
		/// <param name="support">The wall support to set</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String FixLineSupport(String support)
		{
			return ModifyLineSupport(support, t => SetLineSupport(t, LineSupportType.Fixed));
		}

		/// <summary>
		/// Sets the settings of the line support to the given setting (pinned)
		/// </summary>
		/// <param name="support">The wall support to set</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String PinLineSupport(String support)
		{
			return ModifyLineSupport(support, t => SetLineSupport(t, LineSupportType.Pinned));
		}

		/// <summary>
		/// Sets the settings of the line support to the given setting (spring)
		/// </summary>
		/// <param name="support">The wall support to set</param>
		/// <param name="stiffness">Spring stiffness of the wall support</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String CustomLineSupport(String support, Double stiffness)
		{
			return ModifyLineSupport(support, t => SetLineSupport(t, LineSupportType.Spring, stiffness));
		}

		/// <summary>
		/// Sets the settings of the line support to the given setting
		/// </summary>
		/// <param name="template">The line support to change</param>
		/// <param name="type">Type of line support</param>
		/// <param name="stiffness">Spring stiffness</param>
		/// <returns>An error message, or null</returns>
		private static String SetLineSupport(Member template, LineSupportType type, Double? stiffness = default)
		{
			// The type is set before the stiffness is checked. Because mod is an Action here, a
			// rejected stiffness message is discarded and the copy is still committed with the new
			// type.
			template.LineSupportType = type;
			if (stiffness != null)
			{
				// The check comes after conversion, so zero or a negative stiffness is not stored.
				Double k = Conv(ETUnit.LINEAR_ROTATIONAL_STIFFNESS_UNIT, stiffness.Value);
				if (k <= 0)
				{
					return "Stiffness must be positive.";
				}

				template.LineSupportSpringStiffness = k;
			}

			return null;
		}

		/// <summary>
		/// Modifies the line supports based on the sub-action
		/// </summary>
		/// <param name="wall">The wall to change</param>
		/// <param name="mod">Modification to be done to the line support</param>
		/// <returns>"Modified" or "Failed"</returns>
		private String ModifyLineSupport(String wall, Action<Member> mod)
		{
			CheckCancel();
			Member old = FindLineSupport(wall);
			if (old == null)
			{
				return CouldntFind(wall);
			}

			var tmp = new Member(old);
			mod(tmp);
			return CB.Controller.ModifyLineSupports(ModificationSet.Create(old, tmp)) ? "Modified" : "Failed";
		}

		/// <summary>
		/// Finds the specified line support by name
		/// </summary>
		/// <param name="name">Name of the wall support to find</param>
		private static Member FindLineSupport(String name)
		{
			return Find(name, Project.Model.LineSupports);
		}

		/// <summary>
		/// Processes the outcome of an add, wether it should return a string indicating so or just the ID
		/// </summary>
		/// <param name="added">Whether or not the line support was added</param>
		private static String AddLineSupportMsg(Boolean added)
		{
			return AddMessage(added, Project.Model.LineSupports);
		}

		#endregion

		#region Loadpoints

		/// <summary>
		/// LoadPoints() lists the names of all of the load points in the current model.
		/// </summary>
		public List<String> LoadPoints()
		{
			return List(Project.Model.LoadPoints);
		}

		/// <summary>
		/// Adds a new load point at the given point.
		/// </summary>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public String AddLoadPoint(Double x, Double y)
		{
			CheckCancel();
			return AddLoadPointMsg(CB.Controller.AddLoadPoint(new Point3D(ConvLL(x), ConvLL(y))));
		}

		/// <summary>
		/// Adds a new load point at the given point.
		/// </summary>
		/// <param name="location">Point for the location</param>
		public String AddLoadPoint(Location location)
		{
			return AddLoadPoint(location.X, location.Y);
		}

		/// <summary>
		/// Changes the name of the load point to the new name
		/// </summary>
		/// <param name="currentName">The current name of the load point</param>
		/// <param name="newName">The new name of the load point</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String NameLoadPoint(String currentName, String newName)
		{
			return ModifyLoadPoint(currentName, p => { p.Name = newName; });
		}

		/// <summary>
		/// Changes the load point size to a square of specified size
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="size">Length (in small length units) to set the load point to</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String SquareLoadPointSize(String point, Double size)
		{
			return ModifyLoadPoint(point, p =>
			{
				p.Shape = LoadPointShape.Square;
				// A square sets width and height to the same converted size.
				p.Width = p.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, size);
			});
		}

		/// <summary>
		/// Changes the load point size to a rectangle of specified size
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="sizeX">Length (in small length units) to change the X dimension of the load point to</param>
		/// <param name="sizeY">Length (in small length units) to change the Y dimension of the load point to</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String RectangleLoadPointSize(String point, Double sizeX, Double sizeY)
		{
			return ModifyLoadPoint(point, p =>
			{
				p.Shape = LoadPointShape.Rectangle;
				p.Width = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeX);
				p.Height = Conv(ETUnit.LENGTH_SMALL_UNIT, sizeY);
			});
		}

		/// <summary>
		/// Changes the load point size to a circle of specified size
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="radius">Length (in small length units) to change the load point radius to</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String CircleLoadPointSize(String point, Double radius)
		{
			return ModifyLoadPoint(point, p =>
			{
				p.Shape = LoadPointShape.Circle;
				p.Radius = Conv(ETUnit.LENGTH_SMALL_UNIT, radius);
			});
		}

		/// <summary>
		/// Changes the load point size to an octagon of specified size
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="radius">Length (in small length units) of the octagon radius</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String OctagonLoadPointSize(String point, Double radius)
		{
			return ModifyLoadPoint(point, p =>
			{
				p.Shape = LoadPointShape.Octagon;
				// An octagon is sized by its radius, in small length units.
				p.Radius = Conv(ETUnit.LENGTH_SMALL_UNIT, radius);
			});
		}

		/// <summary>
		/// Changes the angle of the load point
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="theta">The angle the load point should be</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String SetLoadPointTheta(String point, Double theta)
		{
			// Theta is converted from the current angle unit.
			return ModifyLoadPoint(point, p => p.Theta = Conv(ETUnit.ANGLE_UNIT, theta));
		}

		/// <summary>
		/// Changes the refinement of the load point
		/// </summary>
		/// <param name="point">The load point to change</param>
		/// <param name="offset">Offset (in small length units)</param>
		/// <param name="startLength">Starting Length (in small length units)</param>
		/// <param name="endLength">Ending Length (in small length units)</param>
		public String RefineLoadPoint(String point, Double offset, Double startLength, Double endLength)
		{
			return ModifyLoadPoint(point, t => t.Refinement = GetRefine(offset, startLength, endLength));
		}

		/// <summary>
		/// Unrefines the load point
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String UnRefineLoadPoint(String point)
		{
			return ModifyLoadPoint(point, t => t.Refinement = null);
		}

		/// <summary>
		/// Changes the position of the load point to the new absolute position given
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="x">The new X-Coordinate</param>
		/// <param name="y">The new Y-Coordinate</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveLoadPointTo(String point, Double x, Double y)
		{
			return ModifyLoadPoint(point, t =>
			{
				t.X = ConvLL(x);
				t.Y = ConvLL(y);
			});
		}

		/// <summary>
		/// Changes the position of the load point to the new absolute position given
		/// </summary>
		/// <param name="point">Name of the load point to change</param>
		/// <param name="location">Point for the new absolute position</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveLoadPointTo(String point, Location location)
		{
			return MoveLoadPointTo(point, location.X, location.Y);
		}

		/// <summary>
		/// Changes the position of the load point to the new position given
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="dx">The change of the X-Coordinate</param>
		/// <param name="dy">The change of the Y-Coordinate</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		public String MoveLoadPointBy(String point, Double dx, Double dy)
		{
			return ModifyLoadPoint(point, t =>
			{
				t.X += ConvLL(dx);
				t.Y += ConvLL(dy);
			});
		}

		/// <summary>
		/// Modifies the specified load point
		/// </summary>
		/// <param name="point">The name of the load point to change</param>
		/// <param name="mod">A method to change the load point</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		private String ModifyLoadPoint(String point, Action<LoadPoint> mod)
		{
			return ModifyLoadPoint(point, p =>
			{
				mod(p);
				return null;
			});
		}

		/// <summary>
		/// Modifies the specified load point
		/// </summary>
		/// <param name="point">Name of the load point to be changed</param>
		/// <param name="mod">A method to modify a copy of the load point; returns an error message, or null if the change can be applied</param>
		/// <returns>Either "Failed" or "Modified"</returns>
		private String ModifyLoadPoint(String point, Func<LoadPoint, String> mod)
		{
			CheckCancel();
			LoadPoint old = FindLoadPoint(point);
			if (old == null)
			{
				return CouldntFind(point);
			}

			var tmp = new LoadPoint(old);
			// A non-null message stops the change before the controller is called.
			String msg = mod(tmp);
			if (msg != null)
			{
				return msg;
			}

			if (CB.Controller.ModifyLoadPoints(ModificationSet.Create(old, tmp)) == false)
			{
				return "Failed";
			}

			return "Modified";
		}

		/// <summary>
		/// Finds the specified load point by name
		/// </summary>
		/// <param name="name">Name of the load point to find</param>
		private static LoadPoint FindLoadPoint(String name)
		{
			return Find(name, Project.Model.LoadPoints);
		}

		/// <summary>
		/// Processes the outcome of an add, wether it should return a string indicating so or just the ID
		/// </summary>
		/// <param name="added">Whether or not the load point was added</param>
		private static String AddLoadPointMsg(Boolean added)
		{
			return AddMessage(added, Project.Model.LoadPoints);
		}

		/// <summary>
		/// Moves the start/end/both of the model member to the new position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="xS">The x-position of the start of the beam</param>
		/// <param name="yS">The y-position of the start of the beam</param>
		/// <param name="xE">The x-position of the end of the beam</param>
		/// <param name="yE">The y-position of the end of the beam</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveLineTo(String supportOrBeam, Double xS, Double yS, Double xE, Double yE)
		{
			// Both ends are given in large length units and are converted later, in MoveMember.
			return MoveLineTo(supportOrBeam, new Location(xS, yS), new Location(xE, yE));
		}

		/// <summary>
		/// Moves the start/end/both of the model member to the new position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="start">Point for the new starting location of the beam or wall support</param>
		/// <param name="end">Point for the new ending location of the beam or wall support</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveLineTo(String supportOrBeam, Location start, Location end)
		{
			return MoveMember(supportOrBeam, start, end);
		}

		/// <summary>
		/// Moves the member by a certain amount
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="dx">Change in x-position</param>
		/// <param name="dy">Change in y-position</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveLineBy(String supportOrBeam, Double dx, Double dy)
		{
			CheckCancel();
			Member m = FindMember(supportOrBeam);
			if (m == null)
			{
				return CouldntFind(supportOrBeam);
			}

			// The offset vector is converted once and added to both nodes, so the member moves
			// rigidly. For example, dx of 1 and dy of 0 shift both ends 1 unit in X.
			var v = new Vector3D(ConvLL(dx), ConvLL(dy), 0);
			// True marks the start node and false the end node.
			return MoveMember(new MemberMove(m, true, m.Node1.WithAdd(v)), new MemberMove(m, false, m.Node2.WithAdd(v)));
		}

		/// <summary>
		/// Moves the member start to the new position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="x">New x-position of the starting node</param>
		/// <param name="y">New y-position of the starting node</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveStart(String supportOrBeam, Double x, Double y)
		{
			return MoveStart(supportOrBeam, new Location(x, y));
		}

		/// <summary>
		/// Moves the member start to the new position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="start">Point for the location of the new starting node</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveStart(String supportOrBeam, Location start)
		{
			return MoveMember(supportOrBeam, start, null);
		}

		/// <summary>
		/// Moves the member end's position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="x">The new x-position of the ending node</param>
		/// <param name="y">The new y-position of the ending node</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveEnd(String supportOrBeam, Double x, Double y)
		{
			return MoveEnd(supportOrBeam, new Location(x, y));
		}

		/// <summary>
		/// Moves the member end's position
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="end">The location (Point) of the ending node</param>
		/// <returns>Either "Move Failed" or "Moved"</returns>
		public String MoveEnd(String supportOrBeam, Location end)
		{
			return MoveMember(supportOrBeam, null, end);
		}

		/// <summary>
		/// Moves the member's start/end
		/// </summary>
		/// <param name="supportOrBeam">The name of the beam or wall support</param>
		/// <param name="start">The new location of the starting node, or null</param>
		/// <param name="end">The new location of the ending node, or null</param>
		private String MoveMember(String supportOrBeam, Location start, Location end)
		{
			CheckCancel();
			Member m = FindMember(supportOrBeam);
			if (m == null)
			{
				return CouldntFind(supportOrBeam);
			}

			// A null location leaves that end where it is. Only the ends that are given are
			// converted and moved.
			return MoveMember(start == null ? null : new MemberMove(m, true, Conv(start)), end == null ? null : new MemberMove(m, false, Conv(end)));
		}

		/// <summary>
		/// Moves the member
		/// </summary>
		/// <param name="start">Move of the starting node</param>
		/// <param name="end">Move of the ending node</param>
		private String MoveMember(MemberMove start, MemberMove end)
		{
			// Null moves are dropped before the list is built, so moving just one end sends one
			// move to the controller.
			return CB.Controller.MoveMembers(MoreLinq.Enumerate(start, end).Where(m => m != null).ToList()) == false ? "Move Failed" : "Moved";
		}

		/// <summary>
		/// Finds the specified member by name
		/// </summary>
		/// <param name="name">Name of the wall support or beam to find</param>
		private static Member FindMember(String name)
		{
			// Line supports are searched before beams. If a line support and a beam share a name,
			// the line support is used.
			return Find(name, Project.Model.LineSupports.Concat(Project.Model.Beams));
		}

		#endregion

		#endregion

		#region LoadsLoadResources

		/// <summary>
		/// Lists the Service Case names from the current load manager
		/// </summary>
		public List<String> ServiceCases()
		{
			return List(Project.LoadManager.ServiceCases);
		}

		/// <summary>
		/// Adds a new service case and adds it to all combos
		/// </summary>
		/// <param name="name">Name of the service case</param>
		/// <param name="source">A load source name, such as Dead, Live, or Other</param>
		public String AddServiceCase(String name, String source)
		{
			// This overload always includes the case in combos, with pattern 0.
			return AddServiceCase(name, source, true, 0);
		}

		/// <summary>
		/// Adds a service case to the model
		/// </summary>
		/// <param name="name">Name of the service case</param>
		/// <param name="source">Load type of the service case (Dead, Live, or Other)</param>
		/// <param name="includeInCombos">Whether or not the service case should be included in load combinations</param>
		/// <param name="pattern">The load pattern number the load case should be in</param>
		public String AddServiceCase(String name, String source, Boolean includeInCombos, Int32 pattern)
		{
			CheckCancel();
			// The load source name is looked up by LoadUtilities. An unknown name lists every
			// source name in the reply.
			LoadSource? src = LoadUtilities.FindLoadSourceFromName(source);
			if (src == null)
			{
				return CouldntFind(source) + " Use one of the following:\n" + Print(LoadUtilities.Sources.Select(LoadUtilities.LoadSourceNameLong));
			}

			var s = new ServiceCase(name, src.Value, false, includeInCombos, true);
			// The pattern number is stored unchecked.
			s.LoadPattern = pattern;
			if (CB.Controller.AddServiceCase(s) == false)
			{
				return "Add Failed.";
			}

			return name;
		}

		/// <summary>
		/// Finds the service case by name
		/// </summary>
		/// <param name="name">Name of the service case to find</param>
		private static ServiceCase FindCase(String name)
		{
			// Case names are matched case-insensitively, and the first match is used.
			return Find(name, CB.Controller.Project.LoadManager.ServiceCases);
		}

		#region Area loads

		/// <summary>
		/// Adds a rectangular load to the current visible service case with given dimensions
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the rectangle</param>
		/// <param name="dy">The height of the rectangle</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String RectangularLoad(Double x, Double y, Double dx, Double dy, Double w, Double mx, Double my)
		{
			// With no visible case, the name passed on is null, and AddRegionLoad then replies
			// that a service case is required.
			return RectangularLoad(mUI.VisibleCase()?.Name, x, y, dx, dy, w, mx, my);
		}

		/// <summary>
		/// Adds a rectangular load to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the rectangle</param>
		/// <param name="dy">The height of the rectangle</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String RectangularLoad(String @case, Double x, Double y, Double dx, Double dy, Double w, Double mx, Double my)
		{
			// A uniform load passes w as both the start and the end pressure.
			return AddRectLoad(@case, x, y, dx, dy, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Adds a linear loaded rectangle to the current visible service case with given dimensions
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the rectangle</param>
		/// <param name="dy">The height of the rectangle</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String RectangularLoad(Double x, Double y, Double dx, Double dy, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return RectangularLoad(mUI.VisibleCase()?.Name, x, y, dx, dy, wStart, wEnd, mx, my, linearX);
		}

		/// <summary>
		/// Adds a linear loaded rectangle to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the rectangle</param>
		/// <param name="dy">The height of the rectangle</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String RectangularLoad(String @case, Double x, Double y, Double dx, Double dy, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			// linearX picks LinearX for variation along x and LinearY for variation along y.
			return AddRectLoad(@case, x, y, dx, dy, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Adds a rectangular load to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the rectangle</param>
		/// <param name="dy">The height of the rectangle</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">The starting pressure</param>
		/// <param name="wEnd">The ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		private String AddRectLoad(String @case, Double x, Double y, Double dx, Double dy, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			// Sizes are converted from large length units here, and pressures and moments are
			// converted later in Set.
			return AddRegionLoad(@case,
			                     new AreaLoad(new Point3D(ConvLL(x), ConvLL(y)), //reference point
			                                  ConvLL(dx), // width
			                                  ConvLL(dy), // height
			                                  CB.Controller.Project.Model.AreaLoadGeometryGenerator),
			                     type,
			                     wStart,
			                     wEnd,
			                     mx,
			                     my);
		}

		/// <summary>
		/// Adds a "full" circular load to the current visible service case
		/// </summary>
		/// <param name="x">X coordinate of the center of the circle</param>
		/// <param name="y">Y coordinate of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String CircularLoad(Double x, Double y, Double radius, Double w, Double mx, Double my)
		{
			return CircularLoad(mUI.VisibleCase()?.Name, x, y, radius, w, mx, my);
		}

		/// <summary>
		/// Adds a "full" circular load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">X coordinate of the center of the circle</param>
		/// <param name="y">Y coordinate of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String CircularLoad(String @case, Double x, Double y, Double radius, Double w, Double mx, Double my)
		{
			return AddCircLoad(@case, x, y, radius, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Adds a linear circular load to the current visible service case
		/// </summary>
		/// <param name="x">X coordinate of the center of the circle</param>
		/// <param name="y">Y coordinate of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String CircularLoad(Double x, Double y, Double radius, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return CircularLoad(mUI.VisibleCase()?.Name, x, y, radius, wStart, wEnd, mx, my, linearX);
		}

		/// <summary>
		/// Adds a linear circular load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">X coordinate of the center of the circle</param>
		/// <param name="y">Y coordinate of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String CircularLoad(String @case, Double x, Double y, Double radius, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return AddCircLoad(@case, x, y, radius, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Adds a circular load to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">X coordinate of the center of the circle</param>
		/// <param name="y">Y coordinate of the center of the circle</param>
		/// <param name="radius">Distance from the center to the edge of the circle</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">The starting pressure</param>
		/// <param name="wEnd">The ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		private String AddCircLoad(String @case, Double x, Double y, Double radius, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			return AddRegionLoad(@case,
			                     new AreaLoad(new Point3D(ConvLL(x), ConvLL(y)), //reference point
			                                  ConvLL(radius), // radius
			                                  CB.Controller.Project.Model.AreaLoadGeometryGenerator),
			                     type,
			                     wStart,
			                     wEnd,
			                     mx,
			                     my);
		}

		/// <summary>
		/// Adds a "full" tube load to the current service case
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the tube</param>
		/// <param name="dy">The height of the tube</param>
		/// <param name="t">The thickness of the tube</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String TubeLoad(Double x, Double y, Double dx, Double dy, Double t, Double w, Double mx, Double my)
		{
			return TubeLoad(mUI.VisibleCase()?.Name, x, y, dx, dy, t, w, mx, my);
		}

		/// <summary>
		/// Adds a "full" tube load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the tube</param>
		/// <param name="dy">The height of the tube</param>
		/// <param name="t">The thickness of the tube</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String TubeLoad(String @case, Double x, Double y, Double dx, Double dy, Double t, Double w, Double mx, Double my)
		{
			return AddTubeLoad(@case, x, y, dx, dy, t, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Adds a linear tube load to the current visible service case
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the tube</param>
		/// <param name="dy">The height of the tube</param>
		/// <param name="t">The thickness of the tube</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String TubeLoad(Double x, Double y, Double dx, Double dy, Double t, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return TubeLoad(mUI.VisibleCase()?.Name, x, y, dx, dy, t, wStart, wEnd, mx, my, linearX);
		}

		/// <summary>
		/// Adds a linear tube load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the tube</param>
		/// <param name="dy">The height of the tube</param>
		/// <param name="t">The thickness of the tube</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String TubeLoad(String @case, Double x, Double y, Double dx, Double dy, Double t, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return AddTubeLoad(@case, x, y, dx, dy, t, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Adds a tube load to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="dx">The width of the tube</param>
		/// <param name="dy">The height of the tube</param>
		/// <param name="t">The thickness of the tube</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">The starting pressure</param>
		/// <param name="wEnd">The ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		private String AddTubeLoad(String @case, Double x, Double y, Double dx, Double dy, Double t, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			return AddRegionLoad(@case,
			                     new AreaLoad(new Point3D(ConvLL(x), ConvLL(y)), //reference point
			                                  ConvLL(dx),  // width
			                                  ConvLL(dy),  // height
			                                  ConvLL(t),   // thickness
			                                  CB.Controller.Project.Model.AreaLoadGeometryGenerator),
			                     type,
			                     wStart,
			                     wEnd,
			                     mx,
			                     my);
		}

		/// <summary>
		/// Adds a ring load to the current visible service case with given dimensions
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="radius">The radius of the ring</param>
		/// <param name="t">The thickness of the ring</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String RingLoad(Double x, Double y, Double radius, Double t, Double w, Double mx, Double my)
		{
			return RingLoad(mUI.VisibleCase()?.Name, x, y, radius, t, w, mx, my);
		}

		/// <summary>
		/// Adds a ring load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="radius">The radius of the ring</param>
		/// <param name="t">The thickness of the ring</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String RingLoad(String @case, Double x, Double y, Double radius, Double t, Double w, Double mx, Double my)
		{
			return AddRignLoad(@case, x, y, radius, t, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Adds a linear ring load to the current visible service case with given dimensions
		/// </summary>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="radius">The radius of the ring</param>
		/// <param name="t">The thickness of the ring</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String RingLoad(Double x, Double y, Double radius, Double t, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return RingLoad(mUI.VisibleCase()?.Name, x, y, radius, t, wStart, wEnd, mx, my, linearX);
		}

		/// <summary>
		/// Adds a linear ring load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="radius">The radius of the ring</param>
		/// <param name="t">The thickness of the ring</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String RingLoad(String @case, Double x, Double y, Double radius, Double t, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return AddRignLoad(@case, x, y, radius, t, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Adds a ring load to the parameter service case with given dimensions
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="x">The x coordinate of the reference point</param>
		/// <param name="y">The y coordinate of the reference point</param>
		/// <param name="radius">The radius of the ring</param>
		/// <param name="t">The thickness of the ring</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">The starting pressure</param>
		/// <param name="wEnd">The ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		private String AddRignLoad(String @case, Double x, Double y, Double radius, Double t, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			// The ring's radius and thickness are passed as one tuple, both converted from large
			// length units.
			return AddRegionLoad(@case, new AreaLoad(new Point3D(ConvLL(x), ConvLL(y)), Tuple.Create(ConvLL(radius),ConvLL(t)), CB.Controller.Project.Model.AreaLoadGeometryGenerator), type, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Loads all <b>selected</b> boundaries into the current <b>visible</b> service case
		/// </summary>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded #" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String LoadBoundary(Double w, Double mx, Double my)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			// Only boundaries selected at the time of the call are loaded, each with its own
			// whole-area uniform load.
			Area[] selected = (from n in Project.Model.Areas where n.IsSelected select n).ToArray();

			if (selected.Length == 0)
			{
				return "Select at least one boundary to load.";
			}

			var loads = selected.Select(p => Build(p, w, mx, my)).ToList();
			// All the loads go to the controller in one call, so they are added together or the
			// add fails.
			if (CB.Controller.AddLoads(loads, active) == false)
			{
				return "Failed";
			}

			return $"Loaded {selected.Length} boundary(s)";
		}

		/// <summary>
		/// Loads a single boundary into the current <b>visible</b> service case
		/// </summary>
		/// <param name="boundary">The name of the boundary</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String LoadBoundary(String boundary, Double w, Double mx, Double my)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			// The visible case is looked up again by its name, so the case must also be a service
			// case.
			return LoadBoundary(active.Name, boundary, w, mx, my);
		}

		/// <summary>
		/// Loads a single boundary into a certain service case
		/// </summary>
		/// <param name="case">The service case name to load to</param>
		/// <param name="boundary">The name of the boundary</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String LoadBoundary(String @case, String boundary, Double w, Double mx, Double my)
		{
			CheckCancel();
			ServiceCase s = FindCase(@case);
			if (s == null)
			{
				return CouldntFind(@case);
			}

			Area b = FindBoundary(boundary);
			if (b == null)
			{
				return CouldntFind(boundary);
			}

			AreaLoad l = Build(b, w, mx, my);
			if (CB.Controller.AddLoad(l, s) == false)
			{
				return "Failed";
			}

			return "Loaded " + boundary;
		}

		/// <summary>
		/// Builds an AreaLoad to add into the ServiceCase. It covers the entire boundary and is a uniform pressure.
		/// </summary>
		/// <param name="boundary">The boundary to apply the load to.</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		private static AreaLoad Build(Area boundary, Double w, Double mx, Double my)
		{
			// The load covers the whole boundary, and the pressure is uniform with w as both the
			// start and the end value.
			var l = new AreaLoad(boundary, CB.Controller.Project.Model.AreaLoadGeometryGenerator);
			Set(l, AreaLoad.PressureType.Uniform, w, w, mx, my);
			return l;
		}

		/// <summary>
		/// Loads the full boundaries area
		/// </summary>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String LoadFullBoundary(Double w, Double mx, Double my)
		{
			return AddFullLoad(mUI.VisibleCase()?.Name, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Loads the full boundaries area
		/// </summary>
		/// <param name="case">The service case name to load to</param>
		/// <param name="w">The pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String LoadFullBoundary(String @case, Double w, Double mx, Double my)
		{
			return AddFullLoad(@case, AreaLoad.PressureType.Uniform, w, w, mx, my);
		}

		/// <summary>
		/// Loads the full boundaries area with a linearly varying pressure in the current visible service case
		/// </summary>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String LoadFullBoundary(Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return AddFullLoad(mUI.VisibleCase()?.Name, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Loads the full boundaries area with a linearly varying pressure in the given service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="wStart">The <b>starting</b> pressure</param>
		/// <param name="wEnd">The <b>ending</b> pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="linearX">
		///	<b>true</b> if the pressure varies along the x axis, <b>false</b> if along the y axis
		/// </param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		public String LoadFullBoundary(String @case, Double wStart, Double wEnd, Double mx, Double my, Boolean linearX)
		{
			return AddFullLoad(@case, linearX ? AreaLoad.PressureType.LinearX : AreaLoad.PressureType.LinearY, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Adds a full area load to the parameter service case
		/// </summary>
		/// <param name="case">The name of the service case you want to add the load to</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">The starting pressure</param>
		/// <param name="wEnd">The ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not</returns>
		private String AddFullLoad(String @case, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			return AddRegionLoad(@case, new AreaLoad(1, 0, 0, CB.Controller.Project.Model.AreaLoadGeometryGenerator), type, wStart, wEnd, mx, my);
		}

		/// <summary>
		/// Fills in the code to add an area load
		/// </summary>
		/// <param name="case">The service case to add to</param>
		/// <param name="l">The laod to add</param>
		/// <param name="type">The pressure type</param>
		/// <param name="wStart">Starting pressure</param>
		/// <param name="wEnd">Ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		private String AddRegionLoad(String @case, AreaLoad l, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			CheckCancel();
			// Lookup is by name. A null or unknown name, including when no case is visible, gets
			// this message.
			ServiceCase s = FindCase(@case);
			if (s == null)
			{
				return "Must have a service case.";
			}

			// The values are converted only after the case is found, so nothing is built on an
			// unknown case.
			Set(l, type, wStart, wEnd, mx, my);
			if (CB.Controller.AddLoad(l, s) == false)
			{
				return "Failed";
			}

			return "Loaded";
		}

		/// <summary>
		/// Sets the area load (pressures, moments) based on an input type
		/// </summary>
		/// <param name="l">The load to set the parameters for</param>
		/// <param name="type">Pressure type</param>
		/// <param name="wStart">Starting pressure</param>
		/// <param name="wEnd">Ending pressure</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		private static void Set(AreaLoad l, AreaLoad.PressureType type, Double wStart, Double wEnd, Double mx, Double my)
		{
			l.PressureLoadType = type;
			// Pressures use the pressure unit and the moments Mx and My use the moment unit.
			l.StartPressure = Conv(ETUnit.PRESSURE_UNIT, wStart);
			l.EndPressure = Conv(ETUnit.PRESSURE_UNIT, wEnd);
			l.Mx = Conv(ETUnit.MOMENT_UNIT, mx);
			l.My = Conv(ETUnit.MOMENT_UNIT, my);
		}

		#endregion

		#region Load Point

		/// <summary>
		/// Loads all <b>selected</b> points into the current <b>visible</b> service case
		/// </summary>
		/// <param name="fz">The force</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded #" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String PointLoad(Double fz, Double mx, Double my)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			// Only load points selected at the time of the call are loaded.
			LoadPoint[] selected = (from n in Project.Model.LoadPoints where n.IsSelected select n).ToArray();
			if (selected.Length == 0)
			{
				return "Select at least one point to load.";
			}

			var loads = selected.Select(p => Build(p, fz, mx, my)).ToList();
			if (CB.Controller.AddLoads(loads, active) == false)
			{
				return "Failed";
			}

			return $"Loaded {selected.Length} point(s)";
		}

		/// <summary>
		/// Loads one load point into the current <b>visible</b> service case
		/// </summary>
		/// <param name="point">The name of load point to add to</param>
		/// <param name="fz">The force</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <returns>"Loaded" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String PointLoad(String point, Double fz, Double mx, Double my)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			return PointLoad(active.Name, point, fz, mx, my);
		}

		/// <summary>
		/// Loads just one load point into a specified service case
		/// </summary>
		/// <param name="case">The service case to add to</param>
		/// <param name="point">The name of the load point to add to</param>
		/// <param name="fz">Force</param>
		/// <param name="mx">X-Moment</param>
		/// <param name="my">Y-Moment</param>
		public String PointLoad(String @case, String point, Double fz, Double mx, Double my)
		{
			CheckCancel();
			ServiceCase s = FindCase(@case);
			if (s == null)
			{
				return CouldntFind(@case);
			}

			LoadPoint p = FindLoadPoint(point);
			if (p == null)
			{
				return CouldntFind(point);
			}

			PointLoad l = Build(p, fz, mx, my);
			if (CB.Controller.AddLoad(l, s) == false)
			{
				return "Failed";
			}

			return "Loaded " + point;
		}

		/// <summary>
		/// Builds an PointLoad to add into the ServiceCase.
		/// </summary>
		/// <param name="p">The point to add</param>
		/// <param name="fz">Force</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		private static PointLoad Build(LoadPoint p, Double fz, Double mx, Double my)
		{
			// The force uses the force unit and the moments use the moment unit.
			return new PointLoad(p) {Fz = Conv(ETUnit.FORCE_UNIT, fz), Mx = Conv(ETUnit.MOMENT_UNIT, mx), My = Conv(ETUnit.MOMENT_UNIT, my)};
		}

		#endregion

		#region Load Member

		/// <summary>
		/// Loads all <b>selected</b> members into the current <b>visible</b> service case
		/// </summary>
		/// <param name="fz">The force</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="distributed">Whether or not the given force is distributed or resultant</param>
		/// <param name="local">Whether or not the load is local or in global axis</param>
		/// <returns>"Loaded #" if load was able to be added or "Failed" if not or if there is no present visible service case</returns>
		public String LoadBeam(Double fz, Double mx, Double my, Boolean distributed = false, Boolean local = false)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			// AllMembers is used, so both selected beams and selected line supports are loaded.
			Member[] selected = (from n in Project.Model.AllMembers where n.IsSelected select n).ToArray();
			if (selected.Length == 0)
			{
				return "Select at least one beam to load.";
			}

			var loads = selected.Select(p => Build(p, fz, mx, my, distributed, local)).ToList();
			if (CB.Controller.AddLoads(loads, active) == false)
			{
				return "Failed";
			}

			return $"Loaded {selected.Length} beam(s)";
		}

		/// <summary>
		/// Loads just one member into the service case that is visible in the UI at the time of input
		/// </summary>
		/// <param name="beam">The beam to add to</param>
		/// <param name="fz">Force</param>
		/// <param name="mx">X-Moment</param>
		/// <param name="my">Y-Moment</param>
		/// <param name="distributed">Whether or not the load is distributed / resultant</param>
		/// <param name="local">Whether or not the load is in <b>local</b> or global axis</param>
		public String LoadBeam(String beam, Double fz, Double mx, Double my, Boolean distributed = false, Boolean local = false)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			return LoadBeam(active.Name, beam, fz, mx, my, distributed, local);
		}

		/// <summary>
		/// Loads just one member into a specified case
		/// </summary>
		/// <param name="case">The case to add to</param>
		/// <param name="beam">The beam or line support to add to</param>
		/// <param name="fz">Magnitude of the force</param>
		/// <param name="mx">Magnitude of the x-moment</param>
		/// <param name="my">Magnitude of the y-moment</param>
		/// <param name="distributed">Whether or not the load is distributed / resultant</param>
		/// <param name="local">Whether or not the load is provided in local or global axis</param>
		public String LoadBeam(String @case, String beam, Double fz, Double mx, Double my, Boolean distributed = false, Boolean local = false)
		{
			CheckCancel();
			ServiceCase s = FindCase(@case);
			if (s == null)
			{
				return CouldntFind(@case);
			}

			// FindMember searches line supports before beams.
			Member m = FindMember(beam);
			if (m == null)
			{
				return CouldntFind(beam);
			}

			MemberLoad l = Build(m, fz, mx, my, distributed, local);
			if (CB.Controller.AddLoad(l, s) == false)
			{
				return "Failed";
			}

			return "Loaded " + beam;
		}

		/// <summary>
		/// Builds an MemberLoad to add into the ServiceCase.
		/// </summary>
		/// <param name="m">The beam to add</param>
		/// <param name="fz">Force</param>
		/// <param name="mx">The x moment</param>
		/// <param name="my">The y moment</param>
		/// <param name="distributed">Whether or not the load is distributed or resultant</param>
		/// <param name="local">Whether or not the load is local or in global axis</param>
		private static MemberLoad Build(Member m, Double fz, Double mx, Double my, Boolean distributed, Boolean local)
		{
			// distributed and IsResultantLoad are opposites, and Set reads both flags back from
			// the load. They must therefore be set before the three Set calls.
			var l = new MemberLoad(m) {IsResultantLoad = !distributed, EditInLocalCoordinates = local};
			Set(l, GlobalDOF.DZ, fz);
			Set(l, GlobalDOF.RX, mx);
			Set(l, GlobalDOF.RY, my);
			return l;
		}

		/// <summary>
		/// Sets the load value based on whether it is local or global DOF and resultant or distributed force
		/// </summary>
		/// <param name="ml">Member load being applied</param>
		/// <param name="dof">Degree of freedom (RX, RY, DZ)</param>
		/// <param name="value">Value of the force or moment</param>
		private static void Set(MemberLoad ml, GlobalDOF dof, Double value)
		{
			Boolean distributed = ! ml.IsResultantLoad;
			Boolean local = ml.EditInLocalCoordinates;
			// The unit depends on both flags. A distributed moment uses LINEAR_MOMENT_UNIT, a
			// resultant moment uses MOMENT_UNIT, a distributed force uses LINEAR_FORCE_UNIT and a
			// resultant force uses FORCE_UNIT.
			var eu = dof.IsRotation() ? (distributed ? ETUnit.LINEAR_MOMENT_UNIT : ETUnit.MOMENT_UNIT) : (distributed ? ETUnit.LINEAR_FORCE_UNIT : ETUnit.FORCE_UNIT);
			Double v = Conv(eu, value);
			// DZ is handled in the global path even when local is set. Only the moment DOFs go
			// through SetLocal.
			if (local && dof != GlobalDOF.DZ)
			{
				// local2 is true for DX or RX, so for the moments here it separates RX from RY.
				var local2 = dof is GlobalDOF.DX or GlobalDOF.RX;
				ml.SetLocal(dof.IsRotation() == false, local2, distributed, v);
				return;
			}

			if (distributed)
			{
				ml.SetDistributed(dof, v);
				return;
			}

			ml.SetResultant(dof, v);
		}

		#endregion

		#region Combos

		/// <summary>
		/// Adds a combination of the desired name of type based on the service cases and their factors provided as a tuple
		/// </summary>
		/// <param name="name">You name for the load case</param>
		/// <param name="type">The combination type, such as Strength, Allowable (Service), or NoDesign</param>
		/// <param name="pairs">
		///	Variable number of each factor and its associated Service Case Name
		/// </param>
		public String AddCustomCombo(String name, String type, params (Double factor, String caseName)[] pairs)
		{
			CheckCancel();
			CombinationType? t = LoadUtilities.Parse(type);
			// Deflection-only types are refused, and only Strength, Allowable and NoDesign are
			// offered back.
			if (t is null or CombinationType.Deflections or CombinationType.AllowableAndDeflections)
			{
				String options = Print(MoreLinq.Enumerate(CombinationType.Strength, CombinationType.Allowable, CombinationType.NoDesign).Select(LoadUtilities.CombinationTypeName));
				return $"Unrecognized combination type '{type}'. Please enter one of the following: {options}.";
			}

			var f = new FactoredCombination(name, "Custom", t.Value, false, true);
			// The checks run case by case inside the loop, so an error stops the command before
			// AddCustomCombination. An empty pairs list adds a combination with no cases.
			foreach ((Double factor, String caseName) in pairs)
			{
				// A zero or negative factor is refused.
				if (factor <= 0)
				{
					return "Load case factors must be positive.";
				}

				if (String.IsNullOrWhiteSpace(caseName))
				{
					return "Case names must be defined.";
				}

				ServiceCase s = FindCase(caseName);
				if (s == null)
				{
					return "Couldn't find case '" + caseName + "'";
				}

				f.AddServiceCase(s, factor);
			}

			if (CB.Controller.AddCustomCombination(f) == false)
			{
				return "Add combination failed";
			}

			return "Added combination '" + name + "'";
		}

		/// <summary>
		/// Deletes the load applied to the named model object in the currently visible service case.
		/// </summary>
		/// <param name="modelObject">The model object that has a load on it.</param>
		/// <returns>"Deleted" or "Failed" message</returns>
		public String DeleteLoad(String modelObject)
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			return DeleteLoad(active.Name, modelObject);
		}

		/// <summary>
		/// Deletes the loads of the model object in the given service case
		/// </summary>
		/// <param name="case">The case that the loads exist in. This is its visible name in user interface</param>
		/// <param name="modelObject">The model object whose loads we're trying to delete</param>
		public String DeleteLoad(String @case, String modelObject)
		{
			CheckCancel();
			ServiceCase s = FindCase(@case);
			if (s == null)
			{
				return CouldntFind(@case);
			}

			// Only loads that are assigned to model objects can be deleted here.
			var obj = Find(modelObject, Project.Model.AllSelectableObjects);
			if (obj == null)
			{
				return CouldntFind(modelObject);
			}

			// Every load in the case on that object is removed, whatever its kind.
			var loads = s.Loads.Where(l => l.DataElement == obj).ToList();
			if (CB.Controller.Delete(loads) == false)
			{
				return "Failed";
			}

			return "Deleted";
		}

		/// <summary>
		/// Deletes all loads of the visible service case.
		/// </summary>
		public String ClearLoads()
		{
			CheckCancel();
			LoadCase active = mUI.VisibleCase();
			if (active == null)
			{
				return "Must have a visible service case.";
			}

			return ClearLoads(active.Name);
		}

		/// <summary>
		/// Deletes all loads of the indicated service case.
		/// </summary>
		/// <param name="case">The service case that the loads exists in. This is its visible name in user interface</param>
		/// <returns>"Deleted" or "Failed" message</returns>
		public String ClearLoads(String @case)
		{
			// This overload does not call CheckCancel.
			var s = FindCase(@case);
			if (s == null)
			{
				return CouldntFind(@case);
			}

			if (CB.Controller.Delete(s.Loads) == false)
			{
				return "Failed";
			}

			return "Deleted";
		}

		#endregion

		#endregion

		#region Analyze

		/// <summary>
		/// Performs the Meshing process
		/// </summary>
		public Task<String> Meshing()
		{
			// Each step command waits on its own task info and then checks its own output, which
			// is the mesh, the results, or the design plate checks.
			return Analyze(() => CB.Controller.Project.MeshingInfo, () => CB.Controller.Project.Mesh, () => false);
		}

		/// <summary>
		/// Performs the Analysis process
		/// </summary>
		public Task<String> Analysis()
		{
			return Analyze(() => CB.Controller.Project.AnalysisInfo, () => CB.Controller.Project.Results.Any() ? CB.Controller.Project.Results : null, StoppedBeforeAnalysis);
		}

		/// <summary>
		/// Performs the Design process
		/// </summary>
		public Task<String> Design()
		{
			// The string is only a non-null marker meaning plate checks exist, and any non-null
			// value would do.
			return Analyze(() => CB.Controller.Project.DesignInfo, () => CB.Controller.Project.Design.HavePlateChecks ? "yep" : null,
				() => StoppedBeforeAnalysis() || CB.Controller.Project.AnalysisInfo?.HasError == true);
		}

		/// <summary>
		/// Turns threaded results into command result
		/// </summary>
		/// <param name="getInfo">How to get the pipeline's task</param>
		/// <param name="getResult">How to get the result</param>
		/// <param name="stoppedBefore">Whether the pipeline has stopped at an earlier step</param>
		private async Task<String> Analyze(Func<TaskInfo> getInfo, Func<Object> getResult, Func<Boolean> stoppedBefore)
		{
			CheckCancel();
			// The command polls once a second until the pipeline task info is set (it stays null
			// while the step is not done) or an earlier step has stopped the pipeline, checking
			// for cancellation on every tick. Quit can therefore stop the wait, but it does not
			// stop the background task.
			while (getInfo() == null && !stoppedBefore())
			{
				await Task.Delay(1000);
				CheckCancel();
			}

			// The reply depends only on whether the output exists after the wait. Output left over
			// from an earlier run would also count as finished.
			return getResult() != null ? "Analysis Finished" : "Analysis Failed";
		}

		/// <summary>
		/// Whether a step before the analysis ended with an error, which stops the pipeline there,
		/// as Project Status shows it.
		/// </summary>
		private static Boolean StoppedBeforeAnalysis()
		{
			var project = CB.Controller.Project;
			return new[] { project.MeshingInfo, project.Model.MemberMeshResults?.TaskInfo, project.StabilityInfo, project.LoadGenerationInfo }.Any(info => info?.HasError == true);
		}

		/// <summary>
		/// Returns the status of the given item of the model.
		/// </summary>
		/// <param name="itemTitle">
		///	The title of the item whose status is requested, such as "Results" or "Report".
		/// </param>
		/// <returns>0, 1, or 2.  0 is ready to go.  1 is ready to view results.  2 is busy working in the background</returns>
		public Int32 Status(String itemTitle)
		{
			// The meaning of the number comes from the UI: 0 is ready, 1 is results viewable, 2 is
			// busy.
			return mUI.GetStatus(itemTitle);
		}

		#endregion

		#region Results

		#region Result Cases

		/// <summary>
		/// Lists all available results cases.
		/// </summary>
		public List<String> Results()
		{
			return GetResults().Select(x => x.FullName).ToList();
		}

		/// <summary>
		/// Lists only results for allowable (service) cases.
		/// </summary>
		public List<String> ServiceResults()
		{
			// The result case lists filter on the parent combination's type.
			return GetResults().Where(r => r.Parent.CombinationType == CombinationType.Allowable).Select(x => x.FullName).ToList();
		}

		/// <summary>
		/// Lists only the results for full strength factored cases
		/// </summary>
		public List<String> StrengthResults()
		{
			return GetResults().Where(r => r.Parent.CombinationType == CombinationType.Strength).Select(x => x.FullName).ToList();
		}

		/// <summary>
		/// Lists only the results for no design cases.
		/// </summary>
		public List<String> NoDesignResults()
		{
			return GetResults().Where(r => r.Parent.CombinationType == CombinationType.NoDesign).Select(x => x.FullName).ToList();
		}

		/// <summary>
		/// Finds the result case with the given full name.
		/// </summary>
		/// <param name="name">The full name of the result case</param>
		/// <returns>The result case, or null if there is not exactly one match</returns>
		private ResultCase GetResultCase(String name)
		{
			// The full name must match exactly and case-sensitively, and it must match only one
			// case. Zero or several matches give null.
			return MoreLinq.MatchOneOrDefault(GetResults(), c => c.FullName == name);
		}

		/// <summary>
		/// Gets all result cases of the project.
		/// </summary>
		/// <exception cref="InvalidOperationException">No results are available.</exception>
		private IEnumerable<ResultCase> GetResults()
		{
			CheckCancel();
			IReadOnlyList<ResultCase> results = CB.Controller.Project.Results;
			if (results == null || results.Any() == false)
			{
				// Every results command throws when there are no results, and Evaluate turns the
				// exception into an error reply.
				throw new InvalidOperationException("No results are available.");
			}

			return results;
		}

		#endregion

		#region Plate Data

		/// <summary>
		/// Gets the Maximum/Minimum Displacement of the slab considered globally in the model
		/// </summary>
		/// <param name="max">If it wants to find the Maximum vs Minimum</param>
		public Double Displacement(Boolean max)
		{
			// This collects the LocalZ displacement from every plate result of every result case.
			var r = GetResults().SelectMany(AllDisplacements);
			return GetDisplacement(r, max);
		}

		/// <summary>
		/// Gets the Maximum/Minimum Displacement of the slab considered in this result case
		/// </summary>
		/// <param name="resultCase">The result case to search in</param>
		/// <param name="max">If it wants to find the Maximum vs Minimum in this case</param>
		public Double Displacement(String resultCase, Boolean max)
		{
			CheckCancel();
			ResultCase r = GetResultCase(resultCase) ?? throw new ArgumentException(CouldntFind(resultCase));
			return GetDisplacement(AllDisplacements(r), max);
		}

		/// <summary>
		/// Gets the Displacement of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double Displacement(String result, Double x, Double y)
		{
			var pr = PlateResultAt(result, x, y);
			return ExternalDisp(pr[PlateDisplacement.LocalZ]);
		}

		/// <summary>
		/// Finds the maximum or minimum of the given displacements.
		/// </summary>
		/// <param name="displacements">Displacements found in the results</param>
		/// <param name="max">Finds the maximum vs minimum</param>
		private Double GetDisplacement(IEnumerable<Double> displacements, Boolean max)
		{
			CheckCancel();
			if (displacements.Any() == false)
			{
				// With no displacements this returns 0 rather than throwing.
				return 0;
			}

			// The conversion to small length units is applied after the extreme is picked.
			return ExternalDisp(max ? displacements.Max() : displacements.Min());
		}

		/// <summary>
		/// Finds the displacements for a given result case.
		/// </summary>
		/// <param name="resultCase">The result case</param>
		private static IEnumerable<Double> AllDisplacements(ResultCase resultCase)
		{
			return resultCase.PlateResults.SelectMany(pr => pr.Displacements(PlateDisplacement.LocalZ));
		}

		/// <summary>
		/// The displacement should be converted to the current unit system
		/// </summary>
		/// <param name="disp">The displacement (internally stored base unit value) to convert</param>
		private Double ExternalDisp(Double disp)
		{
			return Unit.ConvertToCurrent(disp, ETUnit.LENGTH_SMALL_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the x-moment.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum x-moment.</returns>
		public Double MomentX(Boolean max)
		{
			return ProjectPlateResult(max, r => r.Extremes.Plates.GlobalForces.MomentX, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the y-moment.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum y-moment.</returns>
		public Double MomentY(Boolean max)
		{
			return ProjectPlateResult(max, r => r.Extremes.Plates.GlobalForces.MomentY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the xy-moment.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum xy-moment.</returns>
		public Double MomentXY(Boolean max)
		{
			return ProjectPlateResult(max, r => r.Extremes.Plates.GlobalForces.MomentXY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the x-shear.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum x-shear.</returns>
		public Double ShearX(Boolean max)
		{
			return ProjectPlateResult(max, r => r.Extremes.Plates.GlobalForces.ShearX, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the y-shear.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum y-shear.</returns>
		public Double ShearY(Boolean max)
		{
			return ProjectPlateResult(max, r => r.Extremes.Plates.GlobalForces.ShearY, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Look at the project results to find the maximum/minimum of a specific value.
		/// </summary>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <param name="func">The function to use to pull out an extreme from the result case.</param>
		/// <param name="unit">The unit to convert the result value to for reporting.</param>
		/// <returns>The maximum or minimum of a value.  Zero if no values are available.</returns>
		private Double ProjectPlateResult(Boolean max, Func<ResultCase, ResultRange> func, ETUnit unit)
		{
			// Each case contributes its own extreme, and the extreme of those is then taken.
			// MaxOrZero and MinOrZero give 0 when there are no values.
			var v = GetResults().Select(r => func(r).Map(ex => max ? ex.Max : ex.Min));
			return Unit.ConvertToCurrent(max ? v.MaxOrZero() : v.MinOrZero(), unit);
		}

		/// <summary>
		/// Determines the maximum/minimum of the x-moment in a given result case.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the maximum or minimum.</param>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum x-moment.</returns>
		public Double MomentX(String result, Boolean max)
		{
			return CasePlateResult(result, max, ex => ex.Plates.GlobalForces.MomentX, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the y-moment in a given result case.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the maximum or minimum.</param>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum y-moment.</returns>
		public Double MomentY(String result, Boolean max)
		{
			return CasePlateResult(result, max, ex => ex.Plates.GlobalForces.MomentY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the xy-moment in a given result case.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the maximum or minimum.</param>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum xy-moment.</returns>
		public Double MomentXY(String result, Boolean max)
		{
			return CasePlateResult(result, max, ex => ex.Plates.GlobalForces.MomentXY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the x-shear in a given result case.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the maximum or minimum.</param>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum x-shear.</returns>
		public Double ShearX(String result, Boolean max)
		{
			return CasePlateResult(result, max, ex => ex.Plates.GlobalForces.ShearX, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Determines the maximum/minimum of the y-shear in a given result case.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the maximum or minimum.</param>
		/// <param name="max">Specifies if it should calculate the maximum.</param>
		/// <returns>The maximum or minimum y-shear.</returns>
		public Double ShearY(String result, Boolean max)
		{
			return CasePlateResult(result, max, ex => ex.Plates.GlobalForces.ShearY, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Called from the commands that fetch case extremes.
		/// </summary>
		/// <param name="resultCase">The result case for which to determine the maximum or minimum.</param>
		/// <param name="wantMax">Specifies if it should calculate the maximum.</param>
		/// <param name="func">Func to fetch a relevant ResultRange</param>
		/// <param name="unit">The unit in which to report results</param>
		/// <exception cref="ArgumentException">The specified resultCase is not available.</exception>
		private Double CasePlateResult(String resultCase, Boolean wantMax, Func<Extremes, ResultRange> func, ETUnit unit)
		{
			ResultCase r = GetResultCase(resultCase) ?? throw new ArgumentException(CouldntFind(resultCase));
			ResultRange ex = func(r.Extremes);
			// A single case's precomputed extremes are used directly.
			return Unit.ConvertToCurrent(wantMax ? ex.Max : ex.Min, unit);
		}

		/// <summary>
		/// Gets the Maximum/Minimum displacement of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryDisplacement(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalDisplacements.DZ, ETUnit.LENGTH_SMALL_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x-bending moment of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryMomentX(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalForces.MomentX, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum y-bending moment of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryMomentY(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalForces.MomentY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x/y bending moment of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryMomentXY(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalForces.MomentXY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x-shear of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryShearX(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalForces.ShearX, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum y-shear of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryShearY(String boundary, Boolean max)
		{
			return BoundaryPlateResult(boundary, max, e => e.GlobalForces.ShearY, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Called from the commands that fetch boundary results over all result cases
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="wantMax">If it wants to find Max or Min</param>
		/// <param name="func">Function to exact a ResultRange from the PlateExtremes</param>
		/// <param name="unit">The unit to convert from internal to applicable</param>
		private Double BoundaryPlateResult(String boundary, Boolean wantMax, Func<PlateExtremes, ResultRange> func, ETUnit unit)
		{
			return BoundaryPlateResult(boundary, GetResults().SelectMany(rc => rc.PlateResults), wantMax, func, unit);
		}

		/// <summary>
		/// Gets the Maximum/Minimum displacement of a boundary in a certain case
		/// </summary>
		/// <param name="boundary">The boundary to fetch for</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to look for Max or Min</param>
		public Double BoundaryDisplacement(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalDisplacements.DZ, ETUnit.LENGTH_SMALL_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x-bending moment of a boundary in a certain case
		/// </summary>
		/// <param name="boundary">The boundary to fetch for</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to look for Max or Min</param>
		public Double BoundaryMomentX(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalForces.MomentX, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum y-bending moment of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryMomentY(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalForces.MomentY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x/y bending moment of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryMomentXY(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalForces.MomentXY, ETUnit.LINEAR_MOMENT_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum x-shear of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryShearX(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalForces.ShearX, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Gets the Maximum/Minimum y-shear of a boundary
		/// </summary>
		/// <param name="boundary">The boundary name to look for results at</param>
		/// <param name="case">The case to look in</param>
		/// <param name="max">If it wants to find Max or Min</param>
		public Double BoundaryShearY(String boundary, String @case, Boolean max)
		{
			return BoundaryPlateResult(boundary, @case, max, e => e.GlobalForces.ShearY, ETUnit.LINEAR_FORCE_UNIT);
		}

		/// <summary>
		/// Gets the Max/Min Values of boundary within a certain result case
		/// </summary>
		/// <param name="boundary">Name of the boundary to find results for</param>
		/// <param name="case">Name of the case to look in</param>
		/// <param name="wantMax">Whether to find the maximum or the minimum</param>
		/// <param name="func">Function to get a PlateExtremes Result Range</param>
		/// <param name="unit">The unit to report the result in</param>
		private Double BoundaryPlateResult(String boundary, String @case, Boolean wantMax, Func<PlateExtremes, ResultRange> func, ETUnit unit)
		{
			ResultCase r = GetResultCase(@case) ?? throw new ArgumentException(CouldntFind(@case));
			return BoundaryPlateResult(boundary, r.PlateResults, wantMax, func, unit);
		}

		/// <summary>
		/// Given a collection of plate results, returns Max/Min of a certain boundary
		/// </summary>
		/// <param name="slabName">The model area name to pull results from/</param>
		/// <param name="all">The collection of results</param>
		/// <param name="wantMax">The boolean of max</param>
		/// <param name="func">Function to pull a ResultRange from a PlateExtremes</param>
		/// <param name="unit">The units we need results scaled to</param>
		/// <exception cref="ArgumentException">Could not find the requested boundary, or there are no results in this boundary.</exception>
		private Double BoundaryPlateResult(String slabName, IEnumerable<PlateResult> all, Boolean wantMax, Func<PlateExtremes, ResultRange> func, ETUnit unit)
		{
			CheckCancel();
			Area slab = FindBoundary(slabName) ?? throw new ArgumentException(CouldntFind(slabName));
			// Only meshed plates that belong to the named boundary count. Plate results from other
			// kinds of object are skipped.
			PlateResult[] prs = all.Where(pr => (pr.ModelObject as MeshedPlate)?.BelongsTo(slab) ?? false).ToArray();
			if (prs.Any() == false)
			{
				// A boundary with no plate results throws rather than returning 0, unlike the
				// support queries.
				throw new ArgumentException("No results found for " + slabName + ".");
			}

			// The extremes are built fresh from the filtered plates each call.
			var e = new PlateExtremes(prs);
			ResultRange r = func(e);
			return Unit.ConvertToCurrent(wantMax ? r.Max : r.Min, unit);
		}

		/// <summary>
		/// Gets the x bending moment of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double MomentX(String result, Double x, Double y)
		{
			return GlobalForceAt(result, x, y, PlateGlobalForce.MomentX);
		}

		/// <summary>
		/// Gets the y bending moment of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double MomentY(String result, Double x, Double y)
		{
			return GlobalForceAt(result, x, y, PlateGlobalForce.MomentY);
		}

		/// <summary>
		/// Gets the xy bending moment of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double MomentXY(String result, Double x, Double y)
		{
			return GlobalForceAt(result, x, y, PlateGlobalForce.MomentXY);
		}

		/// <summary>
		/// Gets the X shear of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double ShearX(String result, Double x, Double y)
		{
			return GlobalForceAt(result, x, y, PlateGlobalForce.ShearX);
		}

		/// <summary>
		/// Gets the Y shear of the slab at a certain x-y coordinate of the slab, for a certain result case
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		public Double ShearY(String result, Double x, Double y)
		{
			return GlobalForceAt(result, x, y, PlateGlobalForce.ShearY);
		}

		/// <summary>
		/// Called from all methods above, all model results fetching commands use this logic.
		/// </summary>
		/// <param name="result">The name of the result case to look in</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		/// <param name="force">The force to look for the results of</param>
		private Double GlobalForceAt(String result, Double x, Double y, PlateGlobalForce force)
		{
			// Each force carries its own unit through force.Unit().
			return Unit.ConvertToCurrent(PlateResultAt(result, x, y)[force], force.Unit());
		}

		/// <summary>
		/// Finds the plate result at the given location.
		/// </summary>
		/// <param name="result">The name of the result case</param>
		/// <param name="x">X-Coordinate</param>
		/// <param name="y">Y-Coordinate</param>
		/// <exception cref="ArgumentException">Invalid result case, or no results at point specified</exception>
		private IPlateResultLocation PlateResultAt(String result, Double x, Double y)
		{
			ResultCase r = GetResultCase(result) ?? throw new ArgumentException(CouldntFind(result));
			Double internalX = ConvLL(x);
			// The point is converted to internal units before the lookup, but the error message
			// shows the coordinates as the user typed them.
			Double internalY = ConvLL(y);

			// The first plate result that covers the point is used. Where plates meet, which plate
			// answers depends on the order of PlateResults.
			return (from pr in r.PlateResults select pr.ResultAtPoint(internalX, internalY)).FirstOrDefault(loc => loc != null)
			    ?? throw new ArgumentException($"No results at ({x}, {y})");
		}

		#endregion

		#region Support Results

		#region Point Supports

		/// <summary>
		/// Determines the vertical force for a specific point support in a specific result case.
		/// </summary>
		/// <param name="result">The name of the result case in which to find the force.</param>
		/// <param name="support">The specific support name for which to get the force.</param>
		public Double PointSupportFZ(String result, String support)
		{
			return PointSupportResult(result, support, GlobalDOF.DZ);
		}

		/// <summary>
		/// Determines the moment about the x-axis for a specific point support in a specific result case.
		/// </summary>
		/// <param name="result">The name of the result case in which to find the moment about the x-axis.</param>
		/// <param name="support">The specific support name for which to get the moment about the x-axis.</param>
		public Double PointSupportMX(String result, String support)
		{
			return PointSupportResult(result, support, GlobalDOF.RX);
		}

		/// <summary>
		/// Determines the moment about the y-axis for a specific point support in a specific result case.
		/// </summary>
		/// <param name="result">The name of the result case in which to find the moment about the y-axis.</param>
		/// <param name="support">The specific support name for which to get the moment about the y-axis.</param>
		public Double PointSupportMY(String result, String support)
		{
			return PointSupportResult(result, support, GlobalDOF.RY);
		}

		/// <summary>
		/// Called from all point support result fetching methods above.
		/// </summary>
		/// <param name="result">The result case for which to fetch the degree of freedom at the support.</param>
		/// <param name="support">The name of the support for which to fetch the degree of freedom.</param>
		/// <param name="dof">The degree of freedom to fetch</param>
		/// <exception cref="ArgumentException">Can't find the support by name, or the result case by name.</exception>
		private Double PointSupportResult(String result, String support, GlobalDOF dof)
		{
			CheckCancel();
			PointSupport p = FindPointSupport(support) ?? throw new ArgumentException(CouldntFind(support));
			ResultCase r = GetResultCase(result) ?? throw new ArgumentException(CouldntFind(result));
			// Support results are matched to the model object by reference.
			PointSupportResult pr = r.PointSupportResults.FirstOrDefault(x => x.ModelObject == p);
			if (pr == null)
			{
				// A support with no result in this case gives 0 rather than an error.
				return 0;
			}

			return Unit.ConvertToCurrent(PSF(pr, dof), PSU(dof));
		}

		/// <summary>
		/// Reports the maximum/minimum of the vertical force for a given point support over all result cases.
		/// </summary>
		/// <param name="support">The support for which to report the force.</param>
		/// <param name="wantMax">If this value is specified to be true, the maximum value of this quantity will be reported instead of the minimum.</param>
		public Double PointSupportFZ(String support, Boolean wantMax)
		{
			return PointSupportResult(support, wantMax, GlobalDOF.DZ);
		}

		/// <summary>
		/// Reports the maximum/minimum of the x-axis moment for a given point support.
		/// </summary>
		/// <param name="support">The support for which to report the x-axis moment.</param>
		/// <param name="wantMax">If this value is specified to be true, the maximum value of this quantity will be reported instead of the minimum.</param>
		public Double PointSupportMX(String support, Boolean wantMax)
		{
			return PointSupportResult(support, wantMax, GlobalDOF.RX);
		}

		/// <summary>
		/// Reports the maximum/minimum of the y-axis moment for a given point support.
		/// </summary>
		/// <param name="support">The support for which to report the y-axis moment.</param>
		/// <param name="wantMax">If this value is specified to be true, the maximum value of this quantity will be reported instead of the minimum.</param>
		public Double PointSupportMY(String support, Boolean wantMax)
		{
			return PointSupportResult(support, wantMax, GlobalDOF.RY);
		}

		/// <summary>
		/// Called from all support result fetching functions above.
		/// </summary>
		/// <param name="support">The name of the support for which to fetch results</param>
		/// <param name="max">if true then we want the Max, if false then we want the Min</param>
		/// <param name="dof">The degree of freedom to fetch</param>
		/// <exception cref="ArgumentException">No point support with that name.</exception>
		private Double PointSupportResult(String support, Boolean max, GlobalDOF dof)
		{
			CheckCancel();
			PointSupport p = FindPointSupport(support) ?? throw new ArgumentException(CouldntFind(support));

			// Iterates over the results of all result cases in the current project.
			var all = GetResults().SelectMany(r => r.PointSupportResults).Where(x => x.ModelObject == p).ToList();
			if (all.Any() == false)
			{
				return 0;
			}

			var values = all.Select(r => PSF(r, dof));
			return Unit.ConvertToCurrent(max ? values.Max() : values.Min(), PSU(dof));
		}

		/// <summary>
		/// Gets the value of the given <see cref="GlobalDOF" /> from a <see cref="PointSupportResult" />.
		/// </summary>
		/// <param name="result">The <see cref="PointSupportResult" /> with the desired data.</param>
		/// <param name="dof">The <see cref="GlobalDOF" /> to report.</param>
		private static Double PSF(PointSupportResult result, GlobalDOF dof)
		{
			switch (dof)
			{
				case GlobalDOF.RX:
					return result.MomentX;
				case GlobalDOF.DZ:
					return result.ForceZ;
				default:
					// Any DOF other than RX and DZ reads MomentY. Only RY reaches here from the
					// callers.
					return result.MomentY;
			}
		}

		/// <summary>
		/// Gives the unit for the values reported by <see cref="PSF" /> for the given <see cref="GlobalDOF" />.
		/// </summary>
		/// <param name="dof">The result <see cref="GlobalDOF" />.</param>
		private static ETUnit PSU(GlobalDOF dof)
		{
			// Rotations are reported in the moment unit and DZ in the force unit.
			return dof.IsRotation() ? ETUnit.MOMENT_UNIT : ETUnit.FORCE_UNIT;
		}

		#endregion

		#region line supports

		/// <summary>
		/// Determines the force reaction result in a specific result case for a given line support.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the force reaction.</param>
		/// <param name="support">The specific support name for which to determine the force reaction.</param>
		public Double LineSupportForce(String result, String support)
		{
			return LineSupportResult(result, support, false);
		}

		/// <summary>
		/// Determines the moment reaction result in a specific result case for a given line support.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the moment reaction.</param>
		/// <param name="support">The specific support name for which to determine the moment reaction.</param>
		public Double LineSupportMoment(String result, String support)
		{
			return LineSupportResult(result, support, true);
		}

		/// <summary>
		/// Called from all support result fetching functions above.
		/// </summary>
		/// <param name="result">The name of the result case for which to determine the reaction.</param>
		/// <param name="support">The specific support name for which to determine the reaction.</param>
		/// <param name="moment">Load reporting option.</param>
		/// <exception cref="ArgumentException">No member line support with that name, or no result case with that name.</exception>
		private Double LineSupportResult(String result, String support, Boolean moment)
		{
			CheckCancel();
			Member p = FindLineSupport(support) ?? throw new ArgumentException(CouldntFind(support));
			ResultCase r = GetResultCase(result) ?? throw new ArgumentException(CouldntFind(result));
			// Matched to the model object by reference. A missing result gives 0.
			LineSupportResult pr = r.LineSupportResults.FirstOrDefault(x => x.ModelObject == p);
			if (pr == null)
			{
				return 0;
			}

			return Unit.ConvertToCurrent(LSF(pr, moment), LSU(moment));
		}

		/// <summary>
		/// Determines the maximum or minimum force reaction in a <b>line support</b> aggregated across all result cases.
		/// </summary>
		/// <param name="support">The name of the specific line support for which to get the maximum or minimum  force reaction.</param>
		/// <param name="wantMax">If true then we want the Max, if false then we want the Min</param>
		public Double LineSupportForce(String support, Boolean wantMax)
		{
			return LineSupportResult(support, wantMax, false);
		}

		/// <summary>
		/// Determines the maximum or minimum moment reaction in a <b>line support</b> aggregated across all result cases.
		/// </summary>
		/// <param name="support">The name of the specific line support for which to get the maximum or minimum  moment reaction.</param>
		/// <param name="wantMax">If true then we want the Max, if false then we want the Min</param>
		public Double LineSupportMoment(String support, Boolean wantMax)
		{
			return LineSupportResult(support, wantMax, true);
		}

		/// <summary>
		/// Called from <see cref="LineSupportForce(String, Boolean)" /> and <see cref="LineSupportMoment(String, Boolean)" />.
		/// </summary>
		/// <param name="support">The name of the line support in the entire model in which to report the specified extreme result.</param>
		/// <param name="max">if true then we want the Max, if false then we want the Min</param>
		/// <param name="moment">Load reporting option.</param>
		/// <exception cref="ArgumentException">Can't find a line support with that name.</exception>
		private Double LineSupportResult(String support, Boolean max, Boolean moment)
		{
			CheckCancel();
			Member p = FindLineSupport(support) ?? throw new ArgumentException(CouldntFind(support));

			// Iterates over the results of all result cases in the current project.
			var all = GetResults().SelectMany(r => r.LineSupportResults).Where(x => x.ModelObject == p).ToList();
			if (all.Any() == false)
			{
				return 0;
			}

			// The extreme is taken over all cases, then converted to the moment or force unit.
			var values = all.Select(r => LSF(r, moment));
			return Unit.ConvertToCurrent(max ? values.Max() : values.Min(), LSU(moment));
		}

		/// <summary>
		/// Gets the force or the moment from a <see cref="LineSupportResult" />.
		/// </summary>
		/// <param name="result">The <see cref="LineSupportResult" /> with the desired data.</param>
		/// <param name="moment">Whether or not to report moments.</param>
		private static Double LSF(LineSupportResult result, Boolean moment)
		{
			return moment ? result.Moment : result.ForceZ;
		}

		/// <summary>
		/// Gives the unit for the values reported by <see cref="LSF" />.
		/// </summary>
		/// <param name="moment">Whether moments are reported.</param>
		private static ETUnit LSU(Boolean moment)
		{
			return moment ? ETUnit.MOMENT_UNIT : ETUnit.FORCE_UNIT;
		}

		#endregion

		#endregion

		#endregion

		#region Design

		/// <summary>
		/// Gets the weight of the designed slab reinforcement
		/// </summary>
		/// <returns>Weight in the current force units.</returns>
		public Double SlabReinforcingWeight()
		{
			CheckCancel();
			var d = Project.Design;
			// No design, or a design with no plates, throws rather than returning 0.
			if (d == null || d.DesignPlates.Any() == false)
			{
				throw new InvalidOperationException("No design results are available.");
			}

			// The reinforcement weight of every designed plate is summed and reported in force
			// units.
			return Unit.ConvertToCurrent(d.DesignPlates.Sum(p => p.Check.ReinforcementWeight()), ETUnit.FORCE_UNIT);
		}

		/// <summary>
		/// Finds the gross concrete weight of the meshed slab plates
		/// </summary>
		public Double SlabGrossConcreteWeight()
		{
			CheckCancel();
			var m = Project.Mesh;
			if (m == null)
			{
				throw new InvalidOperationException("No mesh results are available.");
			}

			// The sum covers all meshed plates, so a model with an empty mesh reports 0.
			return Unit.ConvertToCurrent(m.DataPlates.Sum(p => p.Weight), ETUnit.FORCE_UNIT);
		}

		#endregion

		#region Report

		/// <summary>
		/// Adds a table to the report
		/// </summary>
		/// <param name="title">The title of the table</param>
		public String AddTable(String title)
		{
			CheckCancel();
			// The available table is found by title case-insensitively.
			IReportTable t = CB.Controller.ActiveTextReport.AvailableTables.FirstOrDefault(tbl => String.Equals(tbl.Title, title, StringComparison.InvariantCultureIgnoreCase));
			if (t == null)
			{
				return CouldntFind(title);
			}

			// Any table with the same title already in the report is removed first, so repeating
			// the command does not add a duplicate. This lookup is case-sensitive, against the
			// canonical title.
			IReportTable old = CB.Controller.ActiveTextReport.IncludedTables.FirstOrDefault(tbl => tbl.Title == t.Title);
			if (old != null)
			{
				CB.Controller.ActiveReportRemoveTable(old);
			}

			// -1 is passed as the position argument.
			if (CB.Controller.ActiveReportAddTable(t, -1))
			{
				return title + " added to report.";
			}

			return "Failed to add " + title + " to report.";
		}

		/// <summary>
		/// Allows the width of table to be changed
		/// </summary>
		/// <param name="title">Title of the table</param>
		/// <param name="fraction">Fraction of the page width the table should take. Will map to a TableWidthType</param>
		public String SetTableWidth(String title, Double fraction)
		{
			CheckCancel();
			// The table must be made active before the width can be set on it.
			if (CB.Controller.SetActiveReportTable(title) == false)
			{
				return CouldntFind(title);
			}

			// Only fractions greater than 0 and up to 1 are accepted.
			if (fraction is <= 0 or > 1)
			{
				return "fraction must be between 0 and 1.";
			}

			// The nearest of the four widths wins. For example, 0.6 is 0.067 from two thirds and
			// 0.1 from a half, so it becomes TwoThirds.
			TableWidthType type = MoreLinq.MinBy(MoreLinq.Enumerate((TableWidthType.Full, 1 / 1D), (TableWidthType.TwoThirds, 2 / 3D), (TableWidthType.Half, 1d / 2), (TableWidthType.Third, 1 / 3D)),
			                                     p => Math.Abs(fraction - p.Item2))
			                                .Item1;
			if (CB.Controller.ActiveReportWidthType(type) == false)
			{
				return "Change failed";
			}

			return title + " width changed to " + type.GetNiceName();
		}

		/// <summary>
		/// Adds the current graphic to the report
		/// </summary>
		/// <param name="title">The title of the graphic</param>
		public String AddGraphicToReport(String title)
		{
			CheckCancel();
			// The UI captures whatever graphic is currently shown, under the given title.
			GraphicTable t = mUI.GetCurrentGraphic(title);
			if (t == null)
			{
				return "Failed to capture current graphics.";
			}

			if (CB.Controller.ActiveReportAddTable(t, -1) == false)
			{
				return "Failed";
			}

			return "Added";
		}

		/// <summary>
		/// Exports the report to the specified filename
		/// </summary>
		/// <param name="path">The filename and path wehre the report should live</param>
		public String ExportReport(String path)
		{
			CheckCancel();
			return mUI.ExportReport(path);
		}

		/// <summary>
		/// Standard input unit conversion helper
		/// </summary>
		/// <param name="a">a user-interface provided number representing (in current untis) the length of an object</param>
		private static Double ConvLL(Double a)
		{
			// All script coordinates and plan dimensions are taken in the current large length
			// unit.
			return Conv(ETUnit.LENGTH_LARGE_UNIT, a);
		}

		/// <summary>
		/// Standard input unit conversion helper
		/// </summary>
		/// <param name="u">The ETUnit we're going to convert to internal unit from</param>
		/// <param name="a">A user-interface provided number (in current units)</param>
		private static Double Conv(ETUnit u, Double a)
		{
			return Unit.ToInternal(u, a);
		}

		/// <summary>
		/// Converts a location given in user interface units to internal units.
		/// </summary>
		/// <param name="loc">The location to convert.</param>
		private static Location Conv(Location loc)
		{
			// A null location stays null, which MoveMember uses to mean that end is not moved.
			return loc == null ? null : new Location(ConvLL(loc.X), ConvLL(loc.Y));
		}

		/// <summary>
		/// Checks name equality with string comparer
		/// </summary>
		private static Boolean SameName(BaseData a, String b)
		{
			return SameName(a.Name, b);
		}

		/// <summary>
		/// Checks name equality with string comparer
		/// </summary>
		private static Boolean SameName(String a, String b)
		{
			return String.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Checks whether the running evaluation was cancelled, and
		/// throws an exception if so
		/// </summary>
		private void CheckCancel()
		{
			// This does nothing outside an evaluation. During one, it throws
			// OperationCanceledException once Quit has been called.
			mCancel?.Token.ThrowIfCancellationRequested();
		}

		/// <summary>
		/// Prints that we couldn't find the specified object
		/// </summary>
		/// <param name="name">The name of the item that wasn't found</param>
		private static String CouldntFind(String name)
		{
			return "Could not find " + name + ".";
		}

		/// <summary>
		/// Lists the names of the items
		/// </summary>
		/// <param name="items">Items whose names are listed</param>
		private static List<String> List(IReadOnlyList<BaseData> items)
		{
			// The names are returned in collection order.
			return items.Select(x => x.Name).ToList();
		}

		/// <summary>
		/// Reports the outcome of an add: the name of the added item, or a failure message
		/// </summary>
		/// <param name="added">Whether or not the items was added</param>
		/// <param name="items">The collection the item was added to</param>
		private static String AddMessage<T>(Boolean added, IEnumerable<T> items)
			where T : BaseData
		{
			if (added == false)
			{
				return "Add Failed";
			}

			// On success the name of the last item is returned, which relies on new items being
			// appended at the end.
			return items.Last().Name;
		}

		/// <summary>
		/// Finds an item with the specified name 
		/// </summary>
		/// <param name="name">The name of the item to find</param>
		/// <param name="items">The collection of items to search in</param>
		private static T Find<T>(String name, IEnumerable<T> items)
			where T : BaseData
		{
			// Names are matched case-insensitively. If several items share a name, the first one
			// is used.
			return items.FirstOrDefault(x => SameName(x, name));
		}

		/// <summary>
		/// Gets the open project
		/// </summary>
		private static IReadOnlyProject Project => CB.Controller.Project;

		#endregion
	}
}
