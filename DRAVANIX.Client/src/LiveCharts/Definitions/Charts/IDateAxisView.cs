using System;
using LiveCharts.Helpers;

namespace LiveCharts.Definitions.Charts
{
    /// <summary>
    /// Defines the behavior of a date time axis view
    /// </summary>
    public interface IDateAxisView : IWindowAxisView
    {
        /// <summary>
        /// Gets or sets initial date
        /// </summary>
        /// <value>
        /// The initial date time.
        /// </value>
        /// <remarks>
        /// Use this property only to instruct LiveCharts where the AtomicUnit begins.
        /// If you instruct LiveCharts to increment dates by week and you want to fit 
        /// days at start, set here your starting day, else leave it null.
        /// If you update the AtomicUnit, you might also need to update InitialDateTime.
        /// </remarks>
        DateTime InitialDateTime { get; set; }

        /// <summary>
        /// Gets or sets the Period.
        /// </summary>
        /// <value>
        /// The atomic unit.
        /// </value>
        PeriodUnits Period { get; set; }
    }
}
