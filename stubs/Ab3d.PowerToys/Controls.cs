// Stand-in for Ab3d.PowerToys (Ab3d.Controls): rotates and moves a TargetPositionCamera with the mouse over EventsSourceElement.
using System;
using System.Windows;
using System.Windows.Input;
using Ab3d.Cameras;

namespace Ab3d.Controls
{
	public class MouseCameraController : FrameworkElement
	{
		[Flags]
		public enum MouseAndKeyboardConditions
		{
			Disabled = 0,
			LeftMouseButtonPressed = 1,
			MiddleMouseButtonPressed = 2,
			RightMouseButtonPressed = 4,
			ShiftKey = 8,
			ControlKey = 16,
			AltKey = 32
		}

		public static readonly DependencyProperty TargetCameraProperty = DependencyProperty.Register("TargetCamera", typeof(BaseCamera),
			typeof(MouseCameraController), new PropertyMetadata(null));

		public static readonly DependencyProperty EventsSourceElementProperty = DependencyProperty.Register("EventsSourceElement", typeof(FrameworkElement),
			typeof(MouseCameraController), new PropertyMetadata(null, OnEventsSourceElementChanged));

		private Point mLastPosition;
		private bool mRotating;
		private bool mMoving;

		public BaseCamera TargetCamera
		{
			get { return (BaseCamera)GetValue(TargetCameraProperty); }
			set { SetValue(TargetCameraProperty, value); }
		}

		public FrameworkElement EventsSourceElement
		{
			get { return (FrameworkElement)GetValue(EventsSourceElementProperty); }
			set { SetValue(EventsSourceElementProperty, value); }
		}

		public MouseAndKeyboardConditions RotateCameraConditions { get; set; } = MouseAndKeyboardConditions.LeftMouseButtonPressed;
		public MouseAndKeyboardConditions MoveCameraConditions { get; set; } =
			MouseAndKeyboardConditions.LeftMouseButtonPressed | MouseAndKeyboardConditions.ControlKey;
		/// <summary>
		/// This is only stored. No MouseWheel handler is attached, so the wheel never zooms here,
		/// unlike the library, which zooms with the wheel by default.
		/// </summary>
		public bool IsMouseWheelZoomEnabled { get; set; } = true;
		/// <summary>
		/// This and the touch flags below are only stored. The stub shows no rotate cursor and
		/// handles no touch input.
		/// </summary>
		public bool IsRotateCursorShownOnMouseOver { get; set; } = true;
		public bool IsTouchMoveEnabled { get; set; }
		public bool IsTouchRotateEnabled { get; set; }
		public bool IsTouchZoomEnabled { get; set; }

		private static void OnEventsSourceElementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var controller = (MouseCameraController)d;
			if (e.OldValue is FrameworkElement oldElement)
			{
				oldElement.MouseDown -= controller.OnSourceMouseDown;
				oldElement.MouseMove -= controller.OnSourceMouseMove;
				oldElement.MouseUp -= controller.OnSourceMouseUp;
			}
			if (e.NewValue is FrameworkElement newElement)
			{
				newElement.MouseDown += controller.OnSourceMouseDown;
				newElement.MouseMove += controller.OnSourceMouseMove;
				newElement.MouseUp += controller.OnSourceMouseUp;
			}
		}

		private static bool Matches(MouseAndKeyboardConditions conditions, MouseEventArgs e)
		{
			if (conditions == MouseAndKeyboardConditions.Disabled)
				return false;
			MouseAndKeyboardConditions now = 0;
			if (e.LeftButton == MouseButtonState.Pressed) now |= MouseAndKeyboardConditions.LeftMouseButtonPressed;
			if (e.MiddleButton == MouseButtonState.Pressed) now |= MouseAndKeyboardConditions.MiddleMouseButtonPressed;
			if (e.RightButton == MouseButtonState.Pressed) now |= MouseAndKeyboardConditions.RightMouseButtonPressed;
			if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) now |= MouseAndKeyboardConditions.ShiftKey;
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) now |= MouseAndKeyboardConditions.ControlKey;
			if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) now |= MouseAndKeyboardConditions.AltKey;
			return now == conditions;
		}

		private void OnSourceMouseDown(object sender, MouseButtonEventArgs e)
		{
			mRotating = Matches(RotateCameraConditions, e);
			mMoving = !mRotating && Matches(MoveCameraConditions, e);
			if (!mRotating && !mMoving)
				return;
			mLastPosition = e.GetPosition(EventsSourceElement);
			EventsSourceElement.CaptureMouse();
			StartMouseProcessing(mLastPosition);
		}

		private void OnSourceMouseMove(object sender, MouseEventArgs e)
		{
			if (!mRotating && !mMoving)
				return;
			var position = e.GetPosition(EventsSourceElement);
			double dx = position.X - mLastPosition.X, dy = position.Y - mLastPosition.Y;
			mLastPosition = position;
			if (mRotating)
				RotateCamera(dx, dy);
			else
				MoveCamera(-dx, -dy);
		}

		private void OnSourceMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!mRotating && !mMoving)
				return;
			mRotating = mMoving = false;
			EventsSourceElement.ReleaseMouseCapture();
			EndMouseProcessing();
		}

		protected virtual void StartMouseProcessing(Point mousePosition)
		{
		}

		protected virtual void EndMouseProcessing()
		{
		}

		/// <summary>Turns the camera by a quarter of a degree for each pixel the mouse moved.</summary>
		public virtual void RotateCamera(double mouseDx, double mouseDy)
		{
			if (TargetCamera is TargetPositionCamera camera)
			{
				camera.Heading -= mouseDx * 0.25;
				camera.Attitude -= mouseDy * 0.25;
			}
		}

		/// <summary>Moves the camera right and down by the given pixels of its viewport, so the scene moves the other way.</summary>
		public virtual void MoveCamera(double mouseDx, double mouseDy)
		{
			var viewport = TargetCamera?.TargetViewport3D ?? EventsSourceElement;
			if (TargetCamera is TargetPositionCamera camera && viewport != null && viewport.ActualWidth > 0)
			{
				double scale = camera.CameraWidth / viewport.ActualWidth;
				camera.MoveRight(mouseDx * scale);
				camera.MoveDown(mouseDy * scale);
			}
		}
	}
}
