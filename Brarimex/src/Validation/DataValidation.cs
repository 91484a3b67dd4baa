/*
 * Checks whether text parses as an int or a double under the current culture, discarding the
 * parsed value.
 */
namespace Brarimex.Validation
{
    public static class DataValidation
    {
        public static bool ValidateInteger(string value)
        {
            int result;
            return int.TryParse(value, out result);
        }

        public static bool ValidateDouble(string value)
        {
            double result;
            return double.TryParse(value, out result);
        }
    }
}
