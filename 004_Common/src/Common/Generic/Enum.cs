/*
 * Lists the filter control kinds a column can use, mixing PascalCase and lowercase member names.
 */
using System;

namespace Common.Generic
{
    /// <summary>
    /// Filter Type
    /// </summary>
    public enum FitlerType
    {
        /// <summary>
        /// Members get implicit values in declaration order, DropdownList 0 through number 9, so
        /// reordering changes them.
        /// </summary>
        DropdownList,
        AlphaNumericTextBox,
        NumericTextBox,
        DatePicker,
        NumericCompositeFitler,
        Blank,
        input,
        dateRange,
        select,
        number
    }

}
