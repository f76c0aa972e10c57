// Stand-in for the ZXing.Net.Mobile package (ZXing.Mobile): the camera of the device stand-in. A scan
// hands its resolutions to the options' selector and waits for the device's `scan TEXT` (or `cancel`).
// Only the members the app calls; ZXing.Result and BarcodeFormat are the real ZXing.Net.
using System.Collections.Generic;
using System.Threading.Tasks;
using StandIns;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class MobileBarcodeScanner
    {
        static readonly int[][] CameraSizes = { new[] { 640, 480 }, new[] { 1280, 720 }, new[] { 1920, 1080 }, new[] { 2160, 1080 }, new[] { 4000, 3000 } };

        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var resolutions = new List<CameraResolution>();
            foreach (var size in CameraSizes)
                resolutions.Add(new CameraResolution { Width = size[0], Height = size[1] });
            var chosen = options.CameraResolutionSelector?.Invoke(resolutions);
            var preview = chosen == null ? "default" : chosen.Width + "x" + chosen.Height;
            var text = await DeviceSeam.Ask("camera", $"scanning {string.Join(", ", options.PossibleFormats)} (preview {preview})", null);
            return text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    internal class NamespacePlaceholder
    {
    }
}
