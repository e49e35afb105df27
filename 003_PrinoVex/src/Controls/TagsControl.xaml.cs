/*
 * Shows a member's active tags as short abbreviations. Whenever MemberData is set, a reload clears
 * the bound tag model, reads the member's non-deleted user tags from the database and looks up
 * each tag type's abbreviation. It then sizes the layout from the tag count. A semaphore makes
 * overlapping reloads run one after another.
 */
using PrinoVex.Controls.Models;
using PrinoVex.Helpers;

namespace PrinoVex.Controls;

public partial class UserTagsControl : ContentView
{
    /// <summary>
    /// defaultValueCreator gives each control its own UserTagModel, so Load can clear and fill Tags
    /// without touching other instances.
    /// </summary>
    public static readonly BindableProperty UserTagTypeListProperty = BindableProperty.Create(nameof(UserTagData), typeof(UserTagModel), typeof(UserTagsControl), null, BindingMode.TwoWay, defaultValueCreator: bindable => new UserTagModel());

    public static readonly BindableProperty MemberDataProperty = BindableProperty.Create(
        nameof(MemberData),
        typeof(PrinoVex.Models.MemberData),
        typeof(UserTagsControl),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: MemberDataPropertyChanged);

    /// <summary>
    /// A count of one means only one Load runs at a time.
    /// </summary>
    private readonly SemaphoreSlim
        _SempaphoreSlim_Load = new SemaphoreSlim(1, 1);

    public PrinoVex.Models.MemberData MemberData
    {
        get { return (PrinoVex.Models.MemberData)GetValue(MemberDataProperty); }
        set { SetValue(MemberDataProperty, value); }
    }

    public UserTagModel UserTagData
    {
        get { return (UserTagModel)GetValue(UserTagTypeListProperty); }
        set { SetValue(UserTagTypeListProperty, value); }
    }

    public UserTagsControl()
    {
        InitializeComponent();

    }

    private static void MemberDataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((UserTagsControl)bindable).Load().Forget();
    }

    public async Task Load()
    {
        // Waits for any earlier Load to finish, so two reloads never interleave their Clear and
        // Add calls.
        await LockLoad();

        try
        {
            UserTagData.Tags.Clear();

            var userTagModel = await App.Engine.Database.GetUserTagsByMemberRowGuid(MemberData.RowGuid, new Database.Options.UserTagsFilterOptions
            {
                FilterDeletedItems = true
            });

            foreach (var item in userTagModel)
            {
                // Inactive tags are skipped, beyond the deleted ones the filter already drops.
                if (!item.Active)
                {
                    continue;
                }

                var tagModel = new TagModel();

                var type = await App.Engine.Database.GetUserTagTypeByGuid(item.UserTagTypeRowGuid);

                tagModel.Tag = type.Abbreviation;

                UserTagData.Tags.Add(tagModel);
            }

            // One 50-unit column per eight tags, rounded up: 9 tags give ceil(1.125) = 2, so 100.
            UserTagData.MaxWidth = (int)Math.Ceiling(UserTagData.Tags.Count / 8f) * 50;
            var span = (int)Math.Ceiling(UserTagData.Tags.Count / 8f);

            // Span ends as 0 with no tags and 1 otherwise.
            if (span > 0)
            {
                span = 1;
            }

            UserTagData.Span = span;
        }
        finally
        {
            // Released in finally so a failed database call does not leave later loads waiting
            // forever.
            UnlockLoad();
        }
    }

    private async Task LockLoad()
    {
        // Tries for 1 ms, then yields for 100 ms before retrying, so waiting does not block the
        // calling thread.
        while (_SempaphoreSlim_Load.Wait(1) == false)
        {
            await Task.Delay(100);
        }
    }

    private void UnlockLoad()
    {
        _SempaphoreSlim_Load.Release();
    }

    /// <summary>
    /// The tags are only shown here; choosing one changes nothing.
    /// </summary>
    private void UserTagTypesControl_SelectionChanged(object? sender, Syncfusion.Maui.ListView.ItemSelectionChangedEventArgs e)
    {
    }
}
