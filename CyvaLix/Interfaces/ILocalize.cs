/*
 * Contract for reading the current CultureInfo and setting a new locale.
 */
using System.Globalization;

namespace CyvaLix.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
