/*
 * Plays a short fade-in, hold and fade-out opacity flash on one of three overlays to signal the
 * end of the document, no further results, or a finished copy. It then runs an optional callback
 * when the animation completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Fenvalio
{
	public partial class EndOfDocumentMarker : UserControl
	{
		public EndOfDocumentMarker()
		{
			InitializeComponent();
		}

		// Fading out animation
		public void FlashEndOfDocumentMarker(Action action = null)
		{
			// A new animation is built for each call, so the callback attaches only to this flash.
			var animation = CreateFlashingAnimation();
			animation.Completed += (object? sender, EventArgs eArgs) =>
			{
				// The action runs only after the full 0.5 s flash has ended.
				if (action != null) action.Invoke();
			};

			EndOfDocumentOverlay.BeginAnimation(UIElement.OpacityProperty, animation);
		}

		public void FlashNoResultsFoundMarker(Action action = null)
		{
			var animation = CreateFlashingAnimation();
			animation.Completed += (object? sender, EventArgs eArgs) =>
			{
				if (action != null) action.Invoke();
			};
			NoMoreResultsOverlay.BeginAnimation(UIElement.OpacityProperty, animation);
		}

		public void FlashCopyDoneMarker(Action action = null)
		{
			var animation = CreateFlashingAnimation();
			animation.Completed += (object? sender, EventArgs eArgs) =>
			{
				if (action != null) action.Invoke();
			};
			CopyDoneOverlay.BeginAnimation(UIElement.OpacityProperty, animation);
		}

		private static DoubleAnimationUsingKeyFrames CreateFlashingAnimation()
		{
			var animation = new DoubleAnimationUsingKeyFrames();
			// Over 0.5 s, opacity rises from 0 to 0.8 by 0.2 s, holds until 0.3 s, and returns to
			// 0 at 0.5 s, which leaves the overlay invisible.
			animation.KeyFrames = new DoubleKeyFrameCollection()
				{
					new LinearDoubleKeyFrame()
						{
							Value = 0,
							KeyTime = KeyTime.FromPercent(0)
						},
					new LinearDoubleKeyFrame()
						{
							Value = 0.8,
							KeyTime = KeyTime.FromPercent(0.4)
						},
					new LinearDoubleKeyFrame()
						{
							Value = 0.8,
							KeyTime = KeyTime.FromPercent(0.6)
						},
					new LinearDoubleKeyFrame()
						{
							Value = 0,
							KeyTime = KeyTime.FromPercent(1)
						}
				};
			animation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
			return animation;
		}
	}
}
