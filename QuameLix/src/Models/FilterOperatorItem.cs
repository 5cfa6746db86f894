/*
 * Holds a filter operator, a name-and-operator pair, and untyped start, end and maximum values for
 * one filter choice.
 */
using System.Collections.Generic;
using Norrelix.Types;

namespace QuameLix.Models
{
    public class FilterOperatorItem
    {
        public FilterOperator Operator { get; set; }
        public KeyValuePair<string, FilterOperator> Item { get; set; }
        public object StartValue { get; set; }
        public object EndValue { get; set; }
        public object MaxValue { get; set; }
    }
}
