// Stand-in for Ab3d.DXEngine: a viewport host and instanced geometry that hold their data; nothing renders.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Ab3d.DirectX;

namespace Ab3d.DirectX
{
	public enum GraphicsProfile
	{
		Wpf3D
	}

	public class DXCamera
	{
		/// <summary>Nothing to recompute: the stand-in keeps no DirectX camera state.</summary>
		public void Update(bool forceMatrixRefresh)
		{
		}
	}

	public class DXScene
	{
		public DXCamera Camera { get; } = new DXCamera();
	}

	public enum DXAttributeType
	{
		ShouldCacheInRegularRenderTexture
	}

	public static class DXAttributeExtensions
	{
		private static readonly ConditionalWeakTable<Visual3D, Dictionary<DXAttributeType, object>> mAttributes =
			new ConditionalWeakTable<Visual3D, Dictionary<DXAttributeType, object>>();

		public static void SetDXAttribute(this Visual3D visual, DXAttributeType attributeType, object value)
		{
			mAttributes.GetOrCreateValue(visual)[attributeType] = value;
		}

		public static object GetDXAttribute(this Visual3D visual, DXAttributeType attributeType)
		{
			return mAttributes.TryGetValue(visual, out var values) && values.TryGetValue(attributeType, out var value) ? value : null;
		}
	}

	/// <summary>One instance of an instanced mesh: its world matrix and colour.</summary>
	public struct InstanceData
	{
		public SharpDX.Matrix World;
		public SharpDX.Color4 DiffuseColor;

		public InstanceData(Point3D position, Color color)
		{
			World = SharpDX.Matrix.Identity;
			World.M41 = (float)position.X;
			World.M42 = (float)position.Y;
			World.M43 = (float)position.Z;
			DiffuseColor = new SharpDX.Color4(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
		}

		public void SetPosition(Point3D position)
		{
			World.M41 = (float)position.X;
			World.M42 = (float)position.Y;
			World.M43 = (float)position.Z;
		}

		/// <summary>
		/// The index of the instance whose World matrix puts meshBounds at hitBounds, or -1.
		/// </summary>
		public static int GetHitInstanceIndex(Rect3D hitBounds, Rect3D meshBounds, InstanceData[] instances, bool checkOnlyPosition)
		{
			if (instances == null)
				return -1;
			for (int i = 0; i < instances.Length; i++)
			{
				var w = instances[i].World;
				var m = new Matrix3D(w.M11, w.M12, w.M13, w.M14, w.M21, w.M22, w.M23, w.M24, w.M31, w.M32, w.M33, w.M34, w.M41, w.M42, w.M43, w.M44);
				var b = new MatrixTransform3D(m).TransformBounds(meshBounds);
				double tolerance = 1e-4 * Math.Max(1.0, Math.Max(b.SizeX, Math.Max(b.SizeY, b.SizeZ)));
				if (Math.Abs(b.X - hitBounds.X) <= tolerance && Math.Abs(b.Y - hitBounds.Y) <= tolerance && Math.Abs(b.Z - hitBounds.Z) <= tolerance
					&& (checkOnlyPosition || (Math.Abs(b.SizeX - hitBounds.SizeX) <= tolerance && Math.Abs(b.SizeY - hitBounds.SizeY) <= tolerance
						&& Math.Abs(b.SizeZ - hitBounds.SizeZ) <= tolerance)))
					return i;
			}
			return -1;
		}
	}
}

namespace Ab3d.DirectX.Materials
{
	public static class WpfMaterial
	{
		/// <summary>The size of the texture made from a gradient brush.</summary>
		public static int DefaultGradientBrushTextureSize { get; set; } = 256;
	}
}

namespace Ab3d.DirectX.Client.Settings
{
	public class DXEngineSettings
	{
		public static DXEngineSettings Current { get; } = new DXEngineSettings();

		public GraphicsProfile[] GraphicsProfiles { get; set; } = { GraphicsProfile.Wpf3D };
	}
}

namespace Ab3d.DirectX.Controls
{
	/// <summary>Hosts its Viewport3D as plain WPF content.</summary>
	[ContentProperty("Viewport3D")]
	public class DXViewportView : ContentControl, IDisposable
	{
		public Viewport3D Viewport3D
		{
			get { return Content as Viewport3D; }
			set { Content = value; }
		}

		public GraphicsProfile[] GraphicsProfiles { get; set; }

		public DXScene DXScene { get; } = new DXScene();

		public void Update()
		{
			InvalidateVisual();
		}

		public void Dispose()
		{
		}
	}
}

namespace Ab3d.Visuals
{
	/// <summary>One mesh drawn at each instance's World matrix in its colour. WPF shows the mesh once, for hit tests.</summary>
	public class InstancedMeshGeometryVisual3D : ModelVisual3D
	{
		public InstancedMeshGeometryVisual3D(MeshGeometry3D meshGeometry3D)
		{
			MeshGeometry3D = meshGeometry3D;
		}

		public MeshGeometry3D MeshGeometry3D { get; private set; }

		public InstanceData[] InstancesData { get; set; }

		public bool IsWpfHitTestVisible { get; set; }

		public void Update()
		{
		}

		public void Update(int startIndex, int count, bool updateBounds)
		{
		}
	}
}
