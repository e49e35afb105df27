/*
 * Declares an observable view model for the check lists page that adds no members to
 * ObservableObject.
 */
using System.Net.NetworkInformation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Canteen.Models;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Canteen.PageViewModels;

public class CheckListsPageViewModel : ObservableObject
{
}
