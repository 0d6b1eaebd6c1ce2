// Stand-in for Ab3d.PowerToys (Ab3d.Cameras, Ab3d.Common.Cameras): a target-position camera that drives a Viewport3D's WPF camera,
// put on the viewport once the camera element is loaded (with its view), before the element's other Loaded handlers run.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Ab3d.Animation;
using Ab3d.Utilities;

namespace Ab3d.Common.Cameras
{
	public enum ShowCameraLightType
	{
		Auto,
		Always,
		Never
	}
}

namespace Ab3d.Cameras
{
	/// <summary>A camera element: it keeps a WPF ProjectionCamera (CurrentCamera) in step with its own settings.</summary>
	public abstract class BaseCamera : FrameworkElement
	{
		public static readonly DependencyProperty TargetViewport3DProperty = DependencyProperty.Register("TargetViewport3D", typeof(Viewport3D),
			typeof(BaseCamera), new PropertyMetadata(null, (d, e) => ((BaseCamera)d).Refresh()));

		public Viewport3D TargetViewport3D
		{
			get { return (Viewport3D)GetValue(TargetViewport3DProperty); }
			set { SetValue(TargetViewport3DProperty, value); }
		}

		public ProjectionCamera CurrentCamera { get; protected set; }

		public Vector3D LookDirection => CurrentCamera == null ? new Vector3D(0, 0, -1) : CurrentCamera.LookDirection;
		public Vector3D UpDirection => CurrentCamera == null ? new Vector3D(0, 1, 0) : CurrentCamera.UpDirection;

		public abstract void Refresh();

		/// <summary>Gives the matrix from world to viewport pixels; false while the viewport has no size.</summary>
		public bool GetWorldToViewportMatrix(ref Matrix3D worldToViewportMatrix, bool forceMatrixRefresh)
		{
			var viewport = TargetViewport3D;
			if (CurrentCamera == null || viewport == null || !(viewport.ActualWidth > 0) || !(viewport.ActualHeight > 0))
				return false;
			double w = viewport.ActualWidth, h = viewport.ActualHeight, aspect = w / h;
			var look = CurrentCamera.LookDirection;
			var up = CurrentCamera.UpDirection;
			look.Normalize();
			var right = Vector3D.CrossProduct(look, up);
			right.Normalize();
			up = Vector3D.CrossProduct(right, look);
			var pos = (Vector3D)CurrentCamera.Position;
			var view = new Matrix3D(right.X, up.X, -look.X, 0, right.Y, up.Y, -look.Y, 0, right.Z, up.Z, -look.Z, 0,
				-Vector3D.DotProduct(right, pos), -Vector3D.DotProduct(up, pos), Vector3D.DotProduct(look, pos), 1);
			double n = CurrentCamera.NearPlaneDistance, f = CurrentCamera.FarPlaneDistance;
			Matrix3D projection;
			if (CurrentCamera is OrthographicCamera ortho)
			{
				double sx = 2 / ortho.Width, sy = sx * aspect;
				projection = new Matrix3D(sx, 0, 0, 0, 0, sy, 0, 0, 0, 0, 1 / (n - f), 0, 0, 0, n / (n - f), 1);
			}
			else
			{
				double fov = ((PerspectiveCamera)CurrentCamera).FieldOfView * Math.PI / 180.0;
				double sx = 1 / Math.Tan(fov / 2), sy = sx * aspect;
				projection = new Matrix3D(sx, 0, 0, 0, 0, sy, 0, 0, 0, 0, f / (n - f), -1, 0, 0, n * f / (n - f), 0);
			}
			var toPixels = new Matrix3D(w / 2, 0, 0, 0, 0, -h / 2, 0, 0, 0, 0, 1, 0, w / 2, h / 2, 0, 1);
			worldToViewportMatrix = view * projection * toPixels;
			return true;
		}

		public Point Point3DTo2D(Point3D point3D)
		{
			var m = new Matrix3D();
			if (!GetWorldToViewportMatrix(ref m, false))
				return new Point(double.NaN, double.NaN);
			var p = m.Transform(point3D);
			return new Point(p.X, p.Y);
		}

		/// <summary>The ray under a viewport pixel: its start and direction in world space.</summary>
		public bool CreateMouseRay3D(Point mousePosition, out Point3D rayOrigin, out Vector3D rayDirection)
		{
			rayOrigin = new Point3D();
			rayDirection = new Vector3D();
			var m = new Matrix3D();
			if (!GetWorldToViewportMatrix(ref m, false) || !m.HasInverse)
				return false;
			m.Invert();
			var near = m.Transform(new Point3D(mousePosition.X, mousePosition.Y, 0));
			var far = m.Transform(new Point3D(mousePosition.X, mousePosition.Y, 1));
			rayOrigin = near;
			rayDirection = far - near;
			rayDirection.Normalize();
			return true;
		}

		/// <summary>Where the ray under a viewport pixel meets the plane through planePosition with planeNormal.</summary>
		public bool GetMousePositionOnPlane(Point mousePosition, Point3D planePosition, Vector3D planeNormal, out Point3D intersectionPoint)
		{
			intersectionPoint = new Point3D();
			if (!CreateMouseRay3D(mousePosition, out var origin, out var direction))
				return false;
			double d = Vector3D.DotProduct(direction, planeNormal);
			if (Math.Abs(d) < 1e-12)
				return false;
			double t = Vector3D.DotProduct(planePosition - origin, planeNormal) / d;
			intersectionPoint = origin + direction * t;
			return true;
		}
	}

	/// <summary>
	/// Looks at TargetPosition + Offset from Distance away; Heading, Attitude and Bank are in degrees
	/// (see CameraUtils). CameraWidth is the orthographic view width.
	/// </summary>
	public class TargetPositionCamera : BaseCamera
	{
		public enum CameraTypes
		{
			PerspectiveCamera,
			OrthographicCamera
		}

		private double mHeading;
		private double mAttitude;
		private double mBank;
		private double mDistance = 10;
		private double mCameraWidth = 10;
		private double mFieldOfView = 45;
		private double mNearPlaneDistance = 0.125;
		private double mFarPlaneDistance = double.PositiveInfinity;
		private Point3D mTargetPosition;
		private Vector3D mOffset;
		private CameraTypes mCameraType = CameraTypes.PerspectiveCamera;

		public TargetPositionCamera()
		{
			AnimationController = new AnimationController();
			Refresh();
			// Subscribed here, so it runs before any Loaded handler set from XAML.
			Loaded += (s, e) => { if (TargetViewport3D != null) TargetViewport3D.Camera = CurrentCamera; };
		}

		public double Heading { get { return mHeading; } set { mHeading = value; Refresh(); } }
		public double Attitude { get { return mAttitude; } set { mAttitude = value; Refresh(); } }
		public double Bank { get { return mBank; } set { mBank = value; Refresh(); } }
		public double Distance { get { return mDistance; } set { mDistance = value; Refresh(); } }
		public double CameraWidth { get { return mCameraWidth; } set { mCameraWidth = value; Refresh(); } }
		public double FieldOfView { get { return mFieldOfView; } set { mFieldOfView = value; Refresh(); } }
		public double NearPlaneDistance { get { return mNearPlaneDistance; } set { mNearPlaneDistance = value; Refresh(); } }
		public double FarPlaneDistance { get { return mFarPlaneDistance; } set { mFarPlaneDistance = value; Refresh(); } }
		public Point3D TargetPosition { get { return mTargetPosition; } set { mTargetPosition = value; Refresh(); } }
		public Vector3D Offset { get { return mOffset; } set { mOffset = value; Refresh(); } }
		public CameraTypes CameraType { get { return mCameraType; } set { mCameraType = value; Refresh(); } }

		/// <summary>
		/// This is only stored. The stub adds no light, whereas the library uses this setting to
		/// decide whether to add a light that follows the camera.
		/// </summary>
		public Ab3d.Common.Cameras.ShowCameraLightType ShowCameraLight { get; set; }

		public AnimationController AnimationController { get; private set; }

		public Point3D GetCameraPosition()
		{
			var m = CameraUtils.RotationMatrix(mHeading, mAttitude, mBank);
			return mTargetPosition + mOffset - m.Transform(new Vector3D(0, 0, -1)) * mDistance;
		}

		public override void Refresh()
		{
			var m = CameraUtils.RotationMatrix(mHeading, mAttitude, mBank);
			bool ortho = mCameraType == CameraTypes.OrthographicCamera;
			if (CurrentCamera == null || (CurrentCamera is OrthographicCamera) != ortho)
				CurrentCamera = ortho ? new OrthographicCamera() : new PerspectiveCamera();
			CurrentCamera.LookDirection = m.Transform(new Vector3D(0, 0, -1));
			CurrentCamera.UpDirection = m.Transform(new Vector3D(0, 1, 0));
			CurrentCamera.Position = GetCameraPosition();
			CurrentCamera.NearPlaneDistance = mNearPlaneDistance;
			CurrentCamera.FarPlaneDistance = mFarPlaneDistance;
			if (CurrentCamera is OrthographicCamera o)
				o.Width = mCameraWidth;
			else
				((PerspectiveCamera)CurrentCamera).FieldOfView = mFieldOfView;
			if (IsLoaded && TargetViewport3D != null && TargetViewport3D.Camera != CurrentCamera)
				TargetViewport3D.Camera = CurrentCamera;
		}

		private Vector3D Right
		{
			get
			{
				var r = Vector3D.CrossProduct(LookDirection, UpDirection);
				r.Normalize();
				return r;
			}
		}

		public void MoveLeft(double distance) { Offset = mOffset - Right * distance; }
		public void MoveRight(double distance) { Offset = mOffset + Right * distance; }
		public void MoveUp(double distance) { Offset = mOffset + UpDirection * distance; }
		public void MoveDown(double distance) { Offset = mOffset - UpDirection * distance; }

		/// <summary>Turns to the angles; there is no frame clock here, so it gets there at once.</summary>
		public void RotateTo(double heading, double attitude, double animationDurationInMilliseconds, Func<double, double> easingFunction)
		{
			// The duration and easing arguments are ignored and Bank is left as it is, whereas the
			// library animates the turn over the given milliseconds with the easing function.
			mHeading = heading;
			mAttitude = attitude;
			Refresh();
		}

		/// <summary>Brings Heading, Attitude and Bank into -180..180 degrees.</summary>
		public void NormalizeAngles()
		{
			mHeading = Normalize(mHeading);
			mAttitude = Normalize(mAttitude);
			mBank = Normalize(mBank);
			Refresh();
		}

		private static double Normalize(double angle)
		{
			angle %= 360;
			if (angle > 180) angle -= 360;
			if (angle < -180) angle += 360;
			return angle;
		}
	}
}
