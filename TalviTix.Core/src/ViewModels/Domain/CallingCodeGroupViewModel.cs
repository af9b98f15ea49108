/*
 * A list of CallingCodeViewModel items that also carries a Name labelling the group.
 */
using System.Collections.Generic;

namespace TalviTix.Core.ViewModels.Domain
{
    public class CallingCodeGroupViewModel : List<CallingCodeViewModel>
    {
        public string Name { get; set; }
    }
}
