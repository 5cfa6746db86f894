/*
 * Carries a validation outcome; successful results here leave Errors null.
 */
namespace Norrelix.ReportHelpers
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        public string[] Errors { get; set; }
    }
}
