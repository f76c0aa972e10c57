/*
 * Picks a camera resolution for the barcode scanner by comparing each offered width-to-height
 * ratio with the display's height over width, the two swapped outside portrait mode, and returns
 * the last offered resolution within the tolerance, or null when none comes close enough.
 */
using ZXing.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(ShopManager.Android.IZXingHelper_Android))]
namespace ShopManager.Android
{
	public class IZXingHelper_Android : IZXingHelper
	{

        public CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions)
        {
			//Solution found here:
			//https://forums.xamarin.com/discussion/56161/zxing-net-mobile-mobilebarcodescanner-problem-with-xaminstants-wia
			//Variables needed
			CameraResolution result = null;
			// Absolute tolerance on the ratio difference: for a 1920x1080 portrait display the
			// target is about 1.78, so 1280x720 (1.78) passes while 640x480 (1.33, off by 0.44) is
			// filtered out.
			double aspectTolerance = 0.1;
			var displayOrientationHeight = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Height : DeviceDisplay.MainDisplayInfo.Width;
			var displayOrientationWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? DeviceDisplay.MainDisplayInfo.Width : DeviceDisplay.MainDisplayInfo.Height;
			var targetRatio = displayOrientationHeight / displayOrientationWidth;
			var targetHeight = displayOrientationHeight;
			var minDiff = double.MaxValue;
			//Determine the closest matching resolution to the display aspect ratio
			foreach (var r in availableResolutions.Where(r => Math.Abs((double)r.Width / (double)r.Height - targetRatio) < aspectTolerance))
			{
				if (Math.Abs(r.Height - targetHeight) < minDiff)
				{
					minDiff = Math.Abs(r.Height - targetHeight);
				}
				result = r;
			}

			return result;
		}
	}	
}
