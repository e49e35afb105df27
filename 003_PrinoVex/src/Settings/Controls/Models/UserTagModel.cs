/*
 * Builds a per-member tag selection model and writes it back. Create loads the member's data and
 * existing user tags (with FilterDeletedItems off), wraps each tag as a TagModel, and adds a new
 * TagModel for each tag type (loaded with FilterDeletedItems on) that the member has no tag for.
 * It then fills UserTags sorted by DisplayOrder. Save persists each tag's selection in turn.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Database.Options;
using PrinoVex.Helpers;
using PrinoVex.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Settings.Controls.Models
{
    public class UserTagModel : ObservableObject
    {
        private Guid _memberRowGuid;
        private Guid _userTagTypeRowGuid;
        private MemberData _member;
        private ObservableCollection<TagModel> _userTags = new ObservableCollection<TagModel>();

        // Methods
        public static async Task<UserTagModel> Create(Guid memberRowGuid)
        {
            // MemberRowGuid is set before any database call, and UserTags is filled only at the
            // end.
            var tagModel = new UserTagModel()
            {
                MemberRowGuid = memberRowGuid,
            };
            tagModel.Member = await MemberData.Convert(await App.Engine.Database.GetMemberDataByMemberGuid(memberRowGuid));
            var userTags = new System.Collections.Generic.List<TagModel>();

            // Each row is converted in turn, awaiting TagModel.CreateAsync before the next one
            // starts.
            foreach (var existingUserTag in await App.Engine.Database.GetUserTagsByMemberRowGuid(memberRowGuid, new UserTagsFilterOptions() { FilterDeletedItems = false }))
            {
                var userTag = await TagModel.CreateAsync(existingUserTag);
                userTags.Add(userTag);
            }

            var userTagTypesFilterOptions = new UserTagTypesFilterOptions();
            userTagTypesFilterOptions.FilterDeletedItems = true;
            var allUserTagTypes = await App.Engine.Database.GetUserTagTypesAsync(userTagTypesFilterOptions);
            foreach (var userTagType in allUserTagTypes)
            {
                // A type gets a new TagModel only when no loaded tag has its RowGuid. For example,
                // with types A, B and C and an existing tag for B, new tags are added for A and C.
                if (!userTags.Any(x => x.UserTagTypeRowGuid == userTagType.RowGuid))
                {
                    var newTag = new TagModel(new UserTags()
                    {
                        UserTagTypeRowGuid = userTagType.RowGuid,
                        MemberRowGuid = memberRowGuid
                    })
                    {
                        UserTagTypeRowGuid = userTagType.RowGuid,
                        Abbreviation = userTagType.Abbreviation
                    };

                    userTags.Add(newTag);
                }
            }

            // OrderBy is stable, so tags with equal DisplayOrder keep load order: existing tags
            // first, then the added ones.
            var sortedUserTags = userTags.OrderBy(x => x.DisplayOrder);

            // Items are added to the existing collection instead of replacing it.
            ObservableCollectionHelper.AddRange(tagModel.UserTags, sortedUserTags);

            return tagModel;
        }

        public async Task Save()
        {
            foreach (var userTag in UserTags)
            {
                // Saves run one after another, and an exception stops the loop with later tags
                // unsaved.
                await userTag.SaveIsSelected();
            }
        }

        // Properties
        /// <summary>
        /// Gets or sets the <see cref="UserTagTypes"/> RowGuid 
        /// </summary>
        public Guid UserTagTypeRowGuid
        {
            get => _userTagTypeRowGuid;
            set => SetProperty(ref _userTagTypeRowGuid, value);
        }
        /// <summary>
        /// Gets or sets the RowGuid of the member
        /// </summary>
        public Guid MemberRowGuid
        {
            get => _memberRowGuid;
            set => SetProperty(ref _memberRowGuid, value);
        }

        public ObservableCollection<TagModel> UserTags
        {
            get => _userTags;
            // Unlike the other setters, this raises no PropertyChanged, so bindings are not told
            // about a replaced collection.
            set => _userTags = value;
        }

        public MemberData Member
        {
            get => _member;
            set => SetProperty(ref _member, value);
        }
    }
}
