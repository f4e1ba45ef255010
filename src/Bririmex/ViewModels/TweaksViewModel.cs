using System.Collections.ObjectModel;
using App.ObservableModels;

namespace Bririmex.ViewModels;

/// <summary>
/// The Tweaks page: the catalog as one group per category holding one sub-group per kind.
/// </summary>
public class TweaksViewModel
{
    public ObservableCollection<TweakGroupViewModel> Groups { get; } = new ObservableCollection<TweakGroupViewModel>();

    public TweaksViewModel(IEnumerable<TweakEntry> catalog)
    {
        foreach (var category in catalog.GroupBy(tweak => tweak.Item.Category))
        {
            var group = new TweakGroupViewModel();
            group.SetGroupTitle(category.Key.ToString());
            foreach (var kind in category.GroupBy(tweak => tweak.Kind))
            {
                var subGroup = new TweakSubGroupViewModel();
                subGroup.SetSubGroupTitle(kind.Key.ToString());
                foreach (var tweak in kind)
                {
                    subGroup.GetItems().Add(tweak.Item);
                }

                group.GetSubGroups().Add(subGroup);
            }

            Groups.Add(group);
        }
    }
}
