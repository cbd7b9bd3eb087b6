// Stands in for the Android platform parts of the Xamarin.Forms plugins the app initialises in
// MainActivity: ZXing.Net.Mobile.Forms.Android, FFImageLoading.Forms.Platform,
// CarouselView.FormsPlugin.Android, Xamarin.Forms.GoogleMaps.Android and AndroidHUD. On the
// headless phone there is nothing to render or register, so their Init calls do nothing.
using Android.App;
using Android.OS;

namespace ZXing.Net.Mobile.Forms.Android
{
    /// <summary>ZXing's Android platform set-up.</summary>
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>FFImageLoading's Android renderer for CachedImage.</summary>
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    /// <summary>The carousel's Android renderer.</summary>
    public class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}

namespace Xamarin
{
    /// <summary>Xamarin.Forms.GoogleMaps' Android set-up.</summary>
    public static class FormsGoogleMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    /// <summary>The map's Android renderer.</summary>
    public class MapRenderer
    {
    }
}

namespace AndroidHUD
{
    /// <summary>AndroidHUD's progress overlay (the dialogs stand-in shows loading itself).</summary>
    public static class AndHUD
    {
    }
}
