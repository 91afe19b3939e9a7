/*
 * Passes only a boxed true. False, null and values of any other type, including the string "True",
 * fail with the same message.
 */
using System.Globalization;
using System.Windows.Controls;

namespace TubeSaver.ValidationRules
{
    public class IsCheckedValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is bool)
            {
                if ((bool)value)
                {
                    return ValidationResult.ValidResult;
                }
            }

            return new ValidationResult(false, "Option must be checked");
        }
    }
}
