/*
 * Holds a single observable MemberData value whose generated setter raises change notifications,
 * so bound views refresh when it is replaced.
 */
namespace PrinoVex.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using PrinoVex.TrainingRegisterViewModels;
using Microsoft.Extensions.Logging;

using PrinoVex.Models;


internal partial class PrinterTemplatesSelectionPageViewModel : ObservableObject
{
	[ObservableProperty]
	public partial MemberData MemberData { get; set; }
}
