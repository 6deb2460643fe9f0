/*
 * Selector for a list filter value. It can drop the Invalid option from its choices.
 */
using System;
using System.Linq;
using VBECS.ClientDomain.ViewModels;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class SelectListFilterViewModel : SelectListItemViewModel<ListFilterEnum>
    {
        public SelectListFilterViewModel(ListFilterEnum selectedValue, Action<ListFilterEnum> newItemSelectedAction) : base(selectedValue, newItemSelectedAction)
        {
        }

        public void HideInvalidFilter()
        {
            // The Any check makes this do nothing when Invalid is absent. Single then expects
            // exactly one Invalid entry and throws if there are more.
            if (Fields.Any(x => x.Data.Equals(ListFilterEnum.Invalid)))
            {
                Fields.Remove(Fields.Single(x => x.Data == ListFilterEnum.Invalid));
            }
        }
    }
}
