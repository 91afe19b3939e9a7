/*
 * Rejects values whose text is null, empty or whitespace only, with a message looked up through
 * UtilityHelper.FindStringResource. The subclasses keep the check and change only the resource key
 * of the message.
 */
using System.Globalization;
using System.Windows.Controls;
using TubeSaver.Utility;

namespace TubeSaver.ValidationRules
{
    public class NotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null becomes empty text, so it fails like an empty string. A non-string value passes
            // when its ToString output has visible text.
            if (!string.IsNullOrWhiteSpace((value ?? "").ToString()))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, GetErrorContent());
        }

        /// <summary>
        /// Subclasses override this to choose the message. It runs only when validation fails.
        /// </summary>
        protected virtual string GetErrorContent()
        {
            return UtilityHelper.FindStringResource("FieldsIsRequiredHint");
        }
    }

    public class FileNameNotEmptyValidationRule : NotEmptyValidationRule
    {
        protected override string GetErrorContent()
        {
            return UtilityHelper.FindStringResource("FileNameIsRequiredHint");
        }
    }

    public class SavePathNotEmptyValidationRule : NotEmptyValidationRule
    {
        protected override string GetErrorContent()
        {
            return UtilityHelper.FindStringResource("SavePathIsRequiredHint");
        }
    }

    public class SourceURLNotEmptyValidationRule : NotEmptyValidationRule 
    {
        protected override string GetErrorContent()
        {
            return UtilityHelper.FindStringResource("SourceURLIsRequiredHint");
        }
    }
}
