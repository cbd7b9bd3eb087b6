// Stands in for ZXing.Net.Mobile.Forms' ZXingScannerPage (a camera page that scans bar and QR
// codes). There is no camera: the host delivers a scanned code with Scan(text).
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
	/// <summary>Receives a scanned code.</summary>
	public delegate void ScanResultDelegate(Result result);

	/// <summary>Page that scans codes while <see cref="IsScanning"/> is true.</summary>
	public class ZXingScannerPage : ContentPage
	{
		/// <summary>True while the page reports codes; the app turns it off after the first.</summary>
		public bool IsScanning { get; set; } = true;

		/// <summary>Raised for each code scanned.</summary>
		public event ScanResultDelegate OnScanResult;

		/// <summary>
		/// Delivers a code held in front of the camera. Ignored (false) while not scanning.
		/// </summary>
		public bool Scan(string text)
		{
			if (!IsScanning)
			{
				return false;
			}
			OnScanResult?.Invoke(new Result(text, null, null, BarcodeFormat.QR_CODE));
			return true;
		}
	}
}
