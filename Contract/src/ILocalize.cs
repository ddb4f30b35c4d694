/*
 * Contract for reading and setting the app's culture through CultureInfo values.
 */
using System.Globalization;

namespace Contract
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
