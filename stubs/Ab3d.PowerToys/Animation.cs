// Stand-in for Ab3d.PowerToys (Ab3d.Animation): camera rotation animations. There is no frame clock, so an animation jumps to its last key.
using System;
using System.Collections.Generic;
using System.Linq;
using Ab3d.Cameras;

namespace Ab3d.Animation
{
	public static class EasingFunctions
	{
		public static readonly Func<double, double> QuadraticEaseInOutFunction =
			t => t < 0.5 ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);

		public static readonly Func<double, double> SinusoidalEaseInOutFunction =
			t => (1 - Math.Cos(Math.PI * t)) / 2;
	}

	public abstract class AnimationNodeBase
	{
		/// <summary>Sets the animated object to its state at the last key.</summary>
		public abstract void GoToEnd();
	}

	public class CameraRotationKeyFrame
	{
		public CameraRotationKeyFrame(double frameNumber, double heading, double attitude, double bank)
		{
			FrameNumber = frameNumber;
			Heading = heading;
			Attitude = attitude;
			Bank = bank;
		}

		public double FrameNumber { get; }
		public double Heading { get; }
		public double Attitude { get; }
		public double Bank { get; }
		public Func<double, double> EasingFunction { get; set; }
	}

	public class CameraRotationTrack
	{
		public List<CameraRotationKeyFrame> Keys { get; } = new List<CameraRotationKeyFrame>();

		public void SetEasingFunctionToAllKeys(Func<double, double> easingFunction)
		{
			foreach (var key in Keys)
				key.EasingFunction = easingFunction;
		}
	}

	public class CameraAnimationNode : AnimationNodeBase
	{
		private readonly TargetPositionCamera mCamera;

		public CameraAnimationNode(TargetPositionCamera camera)
		{
			mCamera = camera;
		}

		public CameraRotationTrack RotationTrack { get; } = new CameraRotationTrack();

		public override void GoToEnd()
		{
			var last = RotationTrack.Keys.OrderBy(k => k.FrameNumber).LastOrDefault();
			if (last == null)
				return;
			mCamera.Heading = last.Heading;
			mCamera.Attitude = last.Attitude;
			mCamera.Bank = last.Bank;
		}
	}

	public class AnimationController
	{
		public bool AutoRepeat { get; set; }
		public bool AutoReverse { get; set; }
		public bool IsAnimating { get; private set; }
		public List<AnimationNodeBase> AnimationNodes { get; } = new List<AnimationNodeBase>();

		/// <summary>
		/// This stub sets IsAnimating back to false at once and ignores AutoRepeat and AutoReverse.
		/// The library keeps IsAnimating true while it plays the frames.
		/// </summary>
		public void StartAnimation()
		{
			foreach (var node in AnimationNodes)
				node.GoToEnd();
			IsAnimating = false;
		}

		public void StopAnimation()
		{
			IsAnimating = false;
		}
	}
}
