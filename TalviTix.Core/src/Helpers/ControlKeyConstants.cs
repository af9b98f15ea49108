/*
 * Holds one fixed, read-only list of nine control key strings, built once by the static
 * initializer.
 */
namespace TalviTix.Core.Helpers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class ControlKeyConstants
    {
        /// <summary>
        /// The list is copied and wrapped, so callers cannot add or remove keys through this
        /// property.
        /// </summary>
        public static ReadOnlyCollection<string> RadioControlKeys { get; } = new ReadOnlyCollection<string>(new List<string>
        {
            "safetyVestDriver", "safetyVestCarrier", "alcoholPermitCarrier", "alcoholPermitDriver", "safetyStrapsDriver", "safetyStrapsCarrier",
            "fuelCheckDriver", "refrigerated", "refrigeratedPickUp"
        }.ToList());
    }
}
