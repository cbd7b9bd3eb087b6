using System.Globalization;
using System.Threading;
using CyvaLix.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(CyvaLix.Droid.Localize))]

namespace CyvaLix.Droid
{
    /// <summary>
    /// The phone's language for the shared code: reads the device's locale and sets the culture
    /// the app's threads format and translate with.
    /// </summary>
    public class Localize : ILocalize
    {
        /// <summary>
        /// The device's locale, taken once before the app changes any culture.
        /// </summary>
        static readonly CultureInfo DeviceCulture = CultureInfo.CurrentUICulture;

        public CultureInfo GetCurrentCultureInfo()
        {
            return DeviceCulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
