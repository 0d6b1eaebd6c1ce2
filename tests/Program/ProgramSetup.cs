using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Management;
using ChangeType = IXRARIX.Data.Management.ChangeType;
using IXRARIX.Data.Report;
using IXRARIX.Design.Plates.Concrete.Database;
using ConcreteBending.Tests.Data;
using Xunit;

namespace ConcreteBending.Tests.Program
{
	/// <summary>
	/// The program's start for its data layer: the product as App.OnStartup constructs it, then what
	/// CB.InitializeData loads, once for the test run.
	/// </summary>
	internal static class ProgramSetup
	{
		private static readonly Lazy<bool> mInitialized = new Lazy<bool>(() =>
		{
			Product.Construct(IXRARIXProduct.CB, "ConcreteBending", 8, "8.00.0002", new DateTime(2024, 12, 1), "B0CD");
			DXFSupport.SetInstance(new DXFFileSupport());
			Databases.InitializeUnits();
			Assert.Empty(SlabRebarPatterns.LoadPatterns());
			new Preferences(Product.Information.Name, Product.Information.MajorVersion).Load();
			GraphicSizes.SetupSizes(Preferences.GraphicSizes);
			ProgramColors.UpdateProgramColors();
			// the picture tables hold WPF images, and WPF's PresentationCore can't start off Windows
			TableFactory.InitializeTableFactory(ReportTypeDefinitions.TableTypes.Where(t => !typeof(GraphicTable).IsAssignableFrom(t)).ToArray());
			Assert.Empty(ReportStyleManager.LoadDatabase(Product.Information.Name));
			Databases.LoadMaterials();
			Databases.LoadCombinations();
			return true;
		});

		/// <summary>
		/// A new project as CB makes it, with coarse meshing; every change that the pipeline reports
		/// goes to done.
		/// </summary>
		public static Project NewProject(List<Change> done)
		{
			Assert.True(mInitialized.Value);
			var project = new Project(done.Add);
			var criteria = new Criteria(project.Criteria) { MeshType = MeshDensityType.Coarse };
			Assert.Null(project.ModifyCriteria(project.Criteria, criteria).ErrorMsg);
			return project;
		}
	}

	/// <summary>
	/// The UI thread for the pipeline: its awaits come back here, and run when the test pumps.
	/// </summary>
	internal sealed class UIThread : SynchronizationContext, IDisposable
	{
		private readonly BlockingCollection<(SendOrPostCallback, object)> mQueue = new BlockingCollection<(SendOrPostCallback, object)>();
		private readonly SynchronizationContext mPrevious = Current;

		public UIThread()
		{
			SetSynchronizationContext(this);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			mQueue.Add((d, state));
		}

		/// <summary>
		/// Runs what comes back until the pipeline reports a change of the type (returned).
		/// </summary>
		public Change PumpUntil(List<Change> done, ChangeType type)
		{
			var end = DateTime.UtcNow.AddSeconds(40);
			while (!done.Any(c => c.Type == type))
			{
				var left = end - DateTime.UtcNow;
				(SendOrPostCallback, object) work = default;
				Assert.True(left > TimeSpan.Zero && mQueue.TryTake(out work, left), $"no {type} in 40 s, only {string.Join(", ", done.Select(c => c.Type + " " + c.ErrorMsg))}");
				work.Item1(work.Item2);
			}
			return done.First(c => c.Type == type);
		}

		public void Dispose()
		{
			SetSynchronizationContext(mPrevious);
		}
	}
}
