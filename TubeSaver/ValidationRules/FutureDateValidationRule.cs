/*
 * Accepts only a date after today. The value's text is parsed with the current culture, ignoring
 * the culture passed in, and then its date part is compared with today's date.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace TubeSaver.ValidationRules
{
    public class FutureDateValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            DateTime date;
            if (!DateTime.TryParse((value ?? "").ToString(), CultureInfo.CurrentCulture, DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal, out date))
            {
                return new ValidationResult(false, "Invalid date");
            }

            // Time of day is ignored, so today at any hour fails and any time tomorrow passes.
            if (date.Date > DateTime.Now.Date)
            {
                return ValidationResult.ValidResult;
            }
            else
            {
                return new ValidationResult(false, "Future date required");
            }
        }
    }
}
