/*
 * Reloads and fills a card control that lists the types offered to a member. A bindable-property
 * callback clears the control and then calls Load. In print mode, Load prints any stored results.
 * Otherwise it converts the member data, picks sale or resale from the drop-down, and filters the
 * database types by direction and member eligibility. It then adjusts each remaining type's
 * allowed count from stored results, and clears and hides the card when no type qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrinoVex.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using PrinoVex.Database.Models;
using System.Reflection;
using PrinoVex.Database;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using PrinoVex.Services;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    /// <summary>
    /// Results held for print mode; Load prints only when this is non-null.
    /// </summary>
    private SytarexResults? _sytarexResults = null;

    /// <summary>
    /// Property-changed callback declared async void, so exceptions from ClearForReload or Load are
    /// not returned to the caller. Clearing is awaited first so Load starts from an emptied
    /// control.
    /// </summary>
    private static async void OnReloadPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = bindable as SytarexCardControl;
        if (control != null)
        {
            await control.ClearForReload();
            await control.Load();
        }
    }

    public SettingsItem? SettingsItem = null;
    public bool SaleMode
    {
        // Index 0 of the drop-down means sale; any other index, including -1 for no selection,
        // means resale.
        get => SytarexDropDown.SelectedIndex == 0;
    }

    public async Task Load()
    {
        if (PrintMode)
        {
            if (_sytarexResults != null)
            {
                await App.Engine.Print(_sytarexResults);
            }
        }
        else
        {
            MemberData = await MemberData.Convert(_member);
            // MemberInfo is queued onto the UI thread rather than run inline, so it may run after
            // later steps of Load.
            MainThread.BeginInvokeOnMainThread(MemberInfo);
            var sytarexTypes = new List<SytarexTypes>();
            // Normalizes the selection: 0 stays 0 and anything else becomes 1, e.g. -1 or 2
            // becomes 1, which selects resale.
            SytarexDropDown.SelectedIndex = SaleMode ? 0 : 1;
            var allSytarexTypes = await App.Engine.Database.GetSytarexTypes();
            foreach (var type in allSytarexTypes)
            {
                if (SaleMode)
                {
                    // A type qualifies when its direction matches and either the member's type and
                    // years fit, or manual mode is on and the type is marked handmatig.
                    if (type.Direction == "sale" && ((type.IsValidOrganization(MemberData.MemberType) && type.IsMinimalSociety(MemberData.Years)) || (Handmatig && type.GetOrganizationMemberType == "handmatig")))
                    {
                        sytarexTypes.Add(type);
                    }
                }
                else
                {
                    if (type.Direction == "resale" && ((type.IsValidOrganization(MemberData.MemberType) && type.IsMinimalSociety(MemberData.Years)) || (Handmatig && type.GetOrganizationMemberType == "handmatig")))
                    {
                        sytarexTypes.Add(type);
                    }
                }
            }

            foreach (var type in sytarexTypes)
            {
                // Only types with both a maximum and an interval set are checked against past
                // results.
                if (type.MaxSytarexAllowWithInterval != 0 && type.IntervalDays != 0)
                {
                    if (MemberId > 0)
                    {
                        var results = await App.Engine.Database.GetSytarexResults();
                        foreach (var r in results)
                        {
                            if (r.MemberId != null)
                            {
                                // Parsing both row ids compares them as Guid values rather than
                                // strings, so letter case does not matter; Guid.Parse throws on a
                                // malformed id.
                                Guid givenRowGuid = Guid.Parse(r.SytarexRowGuid);
                                Guid currentRowGuid = Guid.Parse(type.SytarexRowGuid);
                                if (givenRowGuid == currentRowGuid)
                                {
                                    var calculateExpiredDate = await type.GetCalculateExpiredDate(r.GivenAt);
                                    var isExpired = DateTime.Now.Date > calculateExpiredDate;
                                    // The counter is decremented only while positive, so it stops
                                    // at zero.
                                    if (type.MaxSytarexAllowWithInterval > 0)
                                    {
                                        if (isExpired)
                                        {
                                            type.MaxSytarexAllowWithInterval--;
                                        }
                                    } 
                                }
                            }
                        }
                    }
                }

                if (type.IntervalByYear > 0)
                {
                    if (MemberId > 0)
                    {
                        var results = await App.Engine.Database.GetSytarexResults();

                        // Keeps the stored results from the current calendar year; any match sets
                        // the allowed count to 0.
                        var results_calendar = results.Where(x => x.CalendarYear == DateTime.Now.Year).ToList();
                        if (results_calendar.Any())
                        {
                            type.MaxSytarexAllowWithInterval = 0;
                        }
                    }
                }
            }

            // With no qualifying type the card is emptied and hidden.
            if (sytarexTypes.Any() == false)
            {
                Clear();
                Show = false;
            }
        }
    }
}
