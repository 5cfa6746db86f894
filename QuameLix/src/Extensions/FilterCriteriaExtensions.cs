/*
 * Extension that tells whether a FilterCriteria differs from the defaults held by a new
 * FilterCriteria(), comparing fourteen of its properties one by one.
 */
using Norrelix.Models;

namespace QuameLix.Extensions
{
    public static class FilterCriteriaExtensions
    {
        public static bool HadCriteriaChanged(this FilterCriteria fc)
        {
            // A fresh instance serves as the baseline, so changing the constructor's defaults
            // changes what counts as unchanged.
            var newFc = new FilterCriteria();

            // Returns false only when every listed property equals its default. A difference in
            // any one of them returns true, and properties not listed here are ignored.
            if (fc.MaxPercentReadFilter == newFc.MaxPercentReadFilter
                && fc.MaxSizeFilter == newFc.MaxSizeFilter
                && fc.MinModDateFilter == newFc.MinModDateFilter
                && fc.MinPercentReadFilter == newFc.MinPercentReadFilter
                && fc.MinSizeFilter == newFc.MinSizeFilter
                && fc.ModifiedDateOperator == newFc.ModifiedDateOperator
                && fc.NameFilter == newFc.NameFilter
                && fc.PercentReadOperator == newFc.PercentReadOperator
                && fc.RepairableConditionFlagsFilter == newFc.RepairableConditionFlagsFilter
                && fc.ShowGood == newFc.ShowGood
                && fc.ShowPartial == newFc.ShowPartial
                && fc.ShowSuspect == newFc.ShowSuspect
                && fc.SignaturesFilter == newFc.SignaturesFilter
                && fc.SizeOperator == newFc.SizeOperator)

                return false;

            return true;
        }
    }
}
