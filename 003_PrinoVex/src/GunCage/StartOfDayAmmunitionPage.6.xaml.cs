#define IncludeLoading //Use this to disable loading a list of admins and items when navigation to the page.
#define ProcessBuyWhenAmmoAdded //Uncomment to process the buy if user adds ammo to the buy from searchbar results.
#define ProcessAllAmmo //Uncomment to process removing ammo when buying everying all ammo.
using PrinoVex.Models;

namespace PrinoVex.GunCage;

public partial class StartOfDayAmmunitionPage : ContentPage
{
        public delegate void FinishedHandler(StartOfDayAmmunitionPage source, EventArgs args);
    private StartOfDayAmmunitionPageViewModel _PageViewModel;

    private StartOfDayAmmunitionPageViewModel PageViewModel
    {
        get
        {
            async Task UpdateList()
            {
                try
                {
                    var li = await App.Engine.Database.GetAmmunitionForSale(includeZeroQuantity: false);
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var item in li)
                        {
                            if (!_PageViewModel.AmmunitionList.Contains(item))
                                _PageViewModel.AmmunitionList.Add(item);
                            if (li.Count(a => a.Name == item.Name) == 1)
                                _PageViewModel.SelectedItem = _PageViewModel.AmmunitionList.FirstOrDefault(a => a.Name == item.Name);
                        }
                    });
                }
                catch (Exception ex)
                {
                    new InfoReport.Populate().BackendMethod(ex);
                }
            }

            if (_PageViewModel != null)
                return _PageViewModel;

            _PageViewModel = new StartOfDayAmmunitionPageViewModel();
            PageViewModel.SaleType = App.Engine.Database.GetSaleTypes;

#if IncludeLoading
            new Action(async () =>
            {
                try
                {
                    var li = await App.Engine.Database.GetAmmunitionForSale(false);
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var item in li)
                            PageViewModel.AmmunitionList.Add(item);
                    });
                }
                catch (Exception ex)
                {
                    new InfoReport.Populate().BackendMethod(ex);
                }
            }).Invoke();
#endif

            PageViewModel.CurrentItemVisibility = false;
            PageViewModel.Previous += async (sender, item) =>
            {
                if (_PageViewModel.AmmunitionList.Count == 0)
                    await UpdateList();

                if (!_PageViewModel.AmmunitionList.Contains(item))
                    _PageViewModel.AmmunitionList.Add(item);
                _PageViewModel.SelectedItem = _PageViewModel.AmmunitionList.First(i => i.Name == item.Name);
                _PageViewModel.CorrectedAmmunitions.Remove(item);
                await IsReady();
            };
            _PageViewModel.Next += async (sender, item) =>
            {
                SemanticScreenReader.Announce(item.Name);

                _PageViewModel.AmmunitionList.Remove(item);
                _PageViewModel.CorrectedAmmunitions.Add(item);
                await IsReady();
            };

            return _PageViewModel;
        }
        set => _PageViewModel = value;
    }
    
    private async Task<bool> IsReady()
    {
        if (!PageViewModel.CurrentItemVisibility)
        {
            _PageViewModel.ReadyButtonVisibility = _PageViewModel.AmmunitionList.Count == 0;
            await Task.CompletedTask;
        }
        return PageViewModel.ReadyButtonVisibility;
    }

#if ProcessBuyWhenAmmoAdded
    private async void OnAddBuyItemClicked(object sender, EventArgs e)
    {
        try
        {
            AmmunitionModel item = _PageViewModel.SelectedItem;
            _PageViewModel.AmmunitionList.Remove(item);
            _PageViewModel.CorrectedAmmunitions.Add(item);
            await IsReady();
        }
        catch (Exception ex)
        {
            new InfoReport.Populate().BackendMethod(ex);
        }
    }
#endif

#if ProcessAllAmmo
    private async void OnAddAllBuyItemClicked(object sender, EventArgs e)
    {
        try
        {
            for (int a = _PageViewModel.AmmunitionList.Count - 1; a >= 0; a--)
            {
                var currentItem = _PageViewModel.AmmunitionList[a];
                _PageViewModel.AmmunitionList.Remove(currentItem);
                _PageViewModel.CorrectedAmmunitions.Add(currentItem);
            }
            PageViewModel.ReadyButtonVisibility = await IsReady();
        }
        catch (Exception ex)
        {
            new InfoReport.Populate().BackendMethod(ex);
        }
    }
#endif
}
