using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;

namespace PrinoVex.Settings.Controls.Models;

/// <summary>
/// Represents a tag model entity that is used in the system.
/// Contains the properties and methods that  the tag model entity
/// should have.
///
/// The TagModel should contain just a single item of the UserTagTypes table for displaying.
/// It gets abbreviation and display order from the UserTagTypes table.
/// </summary>
public class TagModel(UserTags userTag, bool isSelected = false) : ObservableObject
{
    /// <summary>
    /// Kept so SaveIsSelected writes back to the same user tag this model was built from.
    /// </summary>
    private readonly UserTags UserTag = userTag;

    private Guid _userTagTypeRowGuid = userTag.UserTagTypeRowGuid;

    private string _abbreviation;

    /// <summary>
    /// Stays 0 until a tag type supplies its order, as in CreateAsync.
    /// </summary>
    private int _displayOrder = 0;

    private bool _isSelected = isSelected;

    /// <summary>
    /// The UserTagTypeRowGuid property represents the GUID (Globally Unique Identifier)
    /// of a user tag type row. It is a read-write property with a data type of GUID.
    /// </summary>
    public Guid UserTagTypeRowGuid
    {
        get => _userTagTypeRowGuid;
        set => SetProperty(ref _userTagTypeRowGuid, value);
    }

    /// <summary>
    /// Gets or sets the Abbreviation property value.
    /// The Abbreviation property represents the abbreviation of a tag model.
    /// </summary>
    public string Abbreviation { get => _abbreviation; set => SetProperty(ref _abbreviation, value); }

    /// <summary>
    /// A neccessary field that can be used in different collections contexts.
    /// </summary>
    public int DisplayOrder { get => _displayOrder; set => SetProperty(ref _displayOrder, value); }

    /// <summary>
    /// Gets or sets the value indicating whether the tag is selected.
    /// </summary>
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    /// <summary>
    /// Creates a tag model for the given user tag, filled with the data of its tag type.
    /// </summary>
    /// <param name="userTag">The user tag to create the tag model for.</param>
    public static async Task<TagModel> CreateAsync(UserTags userTag)
    {
        // The tag type supplies the abbreviation and display order; the user tag only holds its
        // GUID, so one lookup is needed per created model.
        var userTagType =  await App.Engine.Database.GetUserTagTypeByGuid(userTag.UserTagTypeRowGuid);

        // Setting properties in the initializer raises change notifications, but no view is bound
        // yet at this point. IsSelected comes from the stored Active flag, overriding the
        // constructor default of false.
        return new TagModel(userTag)
        {
            Abbreviation = userTagType.Abbreviation,
            UserTagTypeRowGuid = userTag.UserTagTypeRowGuid,
            DisplayOrder = userTagType.DisplayOrder,
            IsSelected = userTag.Active
        };
    }

    /// <summary>
    /// Saves the selected state of the tag model to the database.
    /// </summary>
    public async Task SaveIsSelected()
    {
        // Copies the UI selection onto the stored user tag, so a later save of the same UserTags
        // instance also carries the new Active value.
        UserTag.Active = IsSelected;
        await App.Engine.Database.SaveUserTags(UserTag, false);
    }
}
