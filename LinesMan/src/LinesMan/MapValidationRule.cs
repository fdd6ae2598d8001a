/*
 * Validation rule that accepts any OpenStreetMapProviderBase value and rejects every other value,
 * null included, unless UserAcceptedLicenseOnce is set, in which case everything passes.
 */
using System.Globalization;
using GMap.NET.MapProviders;
using System.Windows.Controls;

namespace LinesMan
{
    public class MapValidationRule : ValidationRule
    {
        private bool UserAcceptedLicenseOnce;

        internal MainWindow Window;

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!(value is OpenStreetMapProviderBase) && !UserAcceptedLicenseOnce)
            {
                return new ValidationResult(false, "user do not accepted license ;/");
            }
            
            return new ValidationResult(true, null);
        }
    }
}
