/*
 * Lists the recipients and subject of each message waiting in the "MailboxQueue" queue, and lets
 * the user empty that queue. Load clears the bound list, then walks the queue one entry at a time
 * through QueueHelper and adds a row for each entry on the main thread. The constructor starts
 * Load without awaiting it, and ClearAll calls Load again after purging.
 */
using Microsoft.Maui.Graphics;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Timers;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Syncfusion.Maui.Picker;
using Microsoft.Win32;
using Newtonsoft.Json;
using Microsoft.Maui.Primitives;
using Syncfusion.Maui.ListView;

namespace PrinoVex.ControlsMobile;
public partial class EmailQueueControl : ContentView
{
    public static readonly BindableProperty MailItemModelProperty =
    BindableProperty.Create("MailItemList", typeof(ObservableCollection<MailItem>), typeof(EmailQueueControl),
        new ObservableCollection<MailItem>(), BindingMode.TwoWay);

    public ObservableCollection<MailItem> MailItemList
    {
        get
        {
            return (ObservableCollection<MailItem>)GetValue(MailItemModelProperty);
        }
        set
        {
            SetValue(MailItemModelProperty, value);
        }
    }

    public EmailQueueControl()
	{
		InitializeComponent();
		// The queue is listed as the control opens, without waiting.
		_ = Load();
	}

    public async Task Load()
    {
        GetFirstFromQueueResponse eMailMessageModel;
        // The list is bound to the UI, so it is changed only on the main thread.
        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            MailItemList.Clear();
        });

        eMailMessageModel = await QueueHelper.GetFirstFromQueue("MailboxQueue");
        // A null response or a success flag that is not true ends the walk.
        while (eMailMessageModel != null && eMailMessageModel.success == true)
        {
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                MailItemList.Add(new MailItem()
                {
                    To = string.Join(";", eMailMessageModel.Message.To).TrimEnd(';'),
                    Subject = eMailMessageModel.Message.Subject
                });
            });
            // The current entry's ID is passed as the cursor to fetch the entry after it.
            eMailMessageModel = await QueueHelper.GetNextFromQueue("MailboxQueue", eMailMessageModel.source.ID);
        }
    }

    private async void BackToMainpage(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    private async void ClearAll(object sender, EventArgs e)
    {
        await QueueHelper.PurgeAllFromQueue("MailboxQueue");
        // Reloading after the purge leaves the list showing whatever the queue still returns.
        await Load();
    }


}
