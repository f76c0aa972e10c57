/*
 * Lets platform code choose one camera resolution from the list of available ZXing resolutions.
 */
using System.Collections.Generic;
using ZXing.Mobile;

namespace ShopManager
{
    public interface IZXingHelper
    {
        CameraResolution SelectLowestResolutionMatchingDisplayAspectRatio(List<CameraResolution> availableResolutions);
    }
}
