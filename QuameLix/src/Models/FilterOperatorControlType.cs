/*
 * Lists two kinds of filter operator input: numeric and date.
 */
namespace QuameLix.Models
{
    public enum FilterOperatorControlType
    {
        Number,
        Date,
    }
}
