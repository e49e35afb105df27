/*
 * Backs a MAUI ContentView that shows a member card, through static helpers in two families. The
 * first family reads or writes one bindable property of the control (MemberData, several row
 * guids, SaleMode, Show, GunCageShoppingBasket) or runs one small step, such as loading the XAML,
 * resetting the type view, releasing the load semaphore or queuing work on the main thread. Each
 * of these takes three ref int slots, and all except the handler registration set state to 0 when
 * they finish. The second family serves bindings: a getter returns a value with a found flag, a
 * setter writes back only when the object chain exists, and a source method returns the object a
 * change listener should watch. The named element fields used by the reset step are filled by the
 * XAML loading step, so loading has to run first.
 */
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using System;
using System.Threading;
using Syncfusion.Maui.ListView;
using PrinoVex.CustomControls;
using Microsoft.Maui.Dispatching;
using PrinoVex.SYTAREX;
using Microsoft.Maui.Layouts;

namespace PrinoVex.SYTAREX.Controls;

public partial class SytarexCardControl : ContentView
{
    /// <summary>
    /// Reads MemberDataRowGuidProperty through GetValue and unboxes the result to Guid. Unboxing
    /// throws if the stored value is null or not a Guid, so the property's default and every value
    /// assigned to it must be Guids.
    /// </summary>
    private static Guid GetMemberDataRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        Guid value;
        {
            value = (Guid)control.GetValue(MemberDataRowGuidProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Leaves the bindable object untouched and only puts state back to 0, so callers can treat it
    /// as a completed step with no other effect.
    /// </summary>
    private static void CompleteBindableStep(ref int branch, ref int state, ref int reserved, global::Microsoft.Maui.Controls.BindableObject bindable)
    {
        state = 0;
    }

    /// <summary>
    /// Writes through SetValue rather than a plain field, so MAUI compares the new Guid with the
    /// stored one and notifies bindings and change callbacks only when they differ.
    /// </summary>
    private static void SetCaliberRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control, Guid value)
    {
        {
            control.SetValue(CaliberRowGuidProperty, value);
            state = 0;
        }
    }

    /// <summary>
    /// Stores the sale-mode flag through the bindable property. Bindings that read SaleMode, such
    /// as the accessor pairs further down, see the new value through that property.
    /// </summary>
    private static void SetSaleModeValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control, bool value)
    {
        {
            control.SetValue(SaleModeProperty, value);
            state = 0;
        }
    }

    /// <summary>
    /// Copies Show onto the control's own IsVisible, so with Show false the whole card is hidden. A
    /// later change to Show has no effect until this step runs again.
    /// </summary>
    private static void ApplyShowVisibility(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        control.IsVisible = control.Show;
        state = 0;
    }

    /// <summary>
    /// Unboxes SaleModeProperty to bool; the cast throws if the property ever holds null instead of
    /// a bool.
    /// </summary>
    private static bool GetSaleModeValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        bool value;
        {
            value = (bool)control.GetValue(SaleModeProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Reads ShowProperty as a bool, which is the value ApplyShowVisibility copies into IsVisible.
    /// </summary>
    private static bool GetShowValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        bool value;
        {
            value = (bool)control.GetValue(ShowProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Uses a reference cast, so an unset property comes back as null. Callers must check for null
    /// before they read any member of the result.
    /// </summary>
    private static PrinoVex.Models.MemberData GetMemberDataValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        PrinoVex.Models.MemberData value;
        {
            value = (PrinoVex.Models.MemberData)control.GetValue(MemberDataProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Unboxes SytarexCardRowGuidProperty to Guid. As with the other Guid getters, a null stored
    /// value makes the unbox throw.
    /// </summary>
    private static Guid GetSytarexCardRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        Guid value;
        {
            value = (Guid)control.GetValue(SytarexCardRowGuidProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Release adds one to the semaphore's count so that one waiter on _SempaphoreSlim_Load can
    /// proceed. Calling it without a matching wait can raise the count past its limit, and
    /// SemaphoreSlim then throws.
    /// </summary>
    private static void ReleaseLoadSemaphore(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        {
            control._SempaphoreSlim_Load.Release();
            state = 0;
        }
    }

    /// <summary>
    /// Puts the competition-type view back to its starting state before new content is built. Both
    /// caliber controls are hidden and the _SytarexButtons list is emptied, so buttons from an earlier
    /// member or type do not pile up.
    /// </summary>
    private static void ResetSytarexTypeView(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        // Hides the back button in sale mode and shows it otherwise. For example, SaleMode true
        // gives IsVisible false.
        control.ButtonBack.IsVisible = !control.SaleMode;
        // Both caliber views start hidden, so whichever one the next step needs has to be shown
        // again explicitly.
        control.SytarexAllCalibersCtrl.IsVisible = false;
        control.SytarexCalibersSelectionCtrl.IsVisible = false;
        // Clearing happens before new buttons are built. Without it the list would keep the
        // previous type's buttons next to the new ones.
        control._SytarexButtons.Clear();
        state = 0;
    }

    /// <summary>
    /// Unboxes SytarexTypeRowGuidProperty to Guid; a null stored value makes the unbox throw.
    /// </summary>
    private static Guid GetSytarexTypeRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        Guid value;
        {
            value = (Guid)control.GetValue(SytarexTypeRowGuidProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Reads the caliber row guid that SetCaliberRowGuidValue writes, through the same bindable
    /// property.
    /// </summary>
    private static Guid GetCaliberRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        Guid value;
        {
            value = (Guid)control.GetValue(CaliberRowGuidProperty);
            state = 0;
            return value;
        }
    }

    /// <summary>
    /// Builds the visual tree from the control's XAML and then caches each named element in a
    /// field, so later code can use the fields directly instead of searching the name scope.
    /// </summary>
    private static void LoadXamlAndFindNamedElements(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        {
            // The lookups below depend on this call, because the x:Name entries only exist in the
            // name scope after the XAML is loaded into this control.
            Extensions.LoadFromXaml(control, typeof(SytarexCardControl));
            // Each lookup gives the name as a string and the type as a generic argument. Renaming
            // an element in the XAML or changing its type means changing the matching line here.
            control.SytarexCardCtrl = NameScopeExtensions.FindByName<ContentView>(control, "SytarexCardCtrl");
            control.MainGrid = NameScopeExtensions.FindByName<Grid>(control, "MainGrid");
            control.ContentGrid = NameScopeExtensions.FindByName<Grid>(control, "ContentGrid");
            control.GridHeader = NameScopeExtensions.FindByName<Grid>(control, "GridHeader");
            control.LabelName = NameScopeExtensions.FindByName<Label>(control, "LabelName");
            // EntryName and EntryMemberNumber are requested as Label, so the XAML elements with
            // those names must be Labels for the lookups to match.
            control.EntryName = NameScopeExtensions.FindByName<Label>(control, "EntryName");
            control.LabelMemberId = NameScopeExtensions.FindByName<Label>(control, "LabelMemberId");
            control.EntryMemberNumber = NameScopeExtensions.FindByName<Label>(control, "EntryMemberNumber");
            control.GridSytarexTypes = NameScopeExtensions.FindByName<Grid>(control, "GridSytarexTypes");
            control.SytarexAllCalibersCtrl = NameScopeExtensions.FindByName<SytarexAllCalibersControl>(control, "SytarexAllCalibersCtrl");
            control.SytarexCalibersSelectionCtrl = NameScopeExtensions.FindByName<SytarexCalibersSelectionControl>(control, "SytarexCalibersSelectionCtrl");
            // The ten result controls are looked up one by one under names ending 1 to 10. Each
            // one goes into its own numbered field.
            control.SytarexScoreCardResultCtrl1 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl1");
            control.SytarexScoreCardResultCtrl2 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl2");
            control.SytarexScoreCardResultCtrl3 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl3");
            control.SytarexScoreCardResultCtrl4 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl4");
            control.SytarexScoreCardResultCtrl5 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl5");
            control.SytarexScoreCardResultCtrl6 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl6");
            control.SytarexScoreCardResultCtrl7 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl7");
            control.SytarexScoreCardResultCtrl8 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl8");
            control.SytarexScoreCardResultCtrl9 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl9");
            control.SytarexScoreCardResultCtrl10 = NameScopeExtensions.FindByName<SytarexScoreCardResultControl>(control, "SytarexScoreCardResultCtrl10");
            // ButtonBack is assigned here, and ResetSytarexTypeView sets its visibility later, so
            // that reset has to come after this method.
            control.ButtonBack = NameScopeExtensions.FindByName<Button>(control, "ButtonBack");
            state = 0;
        }
    }

    /// <summary>
    /// Performs one attempt of a lock-free subscribe to the delegate field lhc. It reports through
    /// branch whether the attempt took effect, so the caller can loop until it does.
    /// </summary>
    private static void TryAddItemsChangedHandler(ref int branch, ref int state, ref int reserved, ref OnItemsChangedHandler current, ref OnItemsChangedHandler expected, ref OnItemsChangedHandler combined, SytarexCardControl control, OnItemsChangedHandler handler)
    {
        {
            // Takes a snapshot of the current delegate. The swap below only succeeds if lhc still
            // holds exactly this instance.
            OnItemsChangedHandler snapshot = current;
            expected = snapshot;
            // Delegate.Combine builds a new multicast delegate and leaves the existing one
            // unchanged. If the snapshot is null, the result is just the new handler.
            OnItemsChangedHandler merged = (OnItemsChangedHandler)global::System.Delegate.Combine((global::System.Delegate)expected, (global::System.Delegate)handler);
            combined = merged;
            // CompareExchange stores combined only when lhc still equals expected, and it returns
            // whatever lhc held at that moment, whether or not the store happened.
            OnItemsChangedHandler original = Interlocked.CompareExchange(ref control.lhc, combined, expected);
            current = original;
            // Branch 2 means the swap landed. Branch 1 means another thread changed lhc in
            // between, and current now holds the newer delegate. For example, if two threads both
            // see one existing handler and both try to add theirs, one gets 2 and the other gets
            // 1. The thread that got 1 retries from the delegate that already includes the first
            // thread's handler, so neither subscription is lost.
            branch = (object)current == (object)expected ? 2 : 1;
        }
    }

    /// <summary>
    /// Stores the basket through its bindable property, so bindings on GunCageShoppingBasket are
    /// notified when the reference changes.
    /// </summary>
    private static void SetGunCageShoppingBasketValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control, PrinoVex.Models.GunCageShoppingBasketModel value)
    {
        {
            control.SetValue(GunCageShoppingBasketProperty, value);
            state = 0;
        }
    }

    /// <summary>
    /// Assigns the lhd field directly rather than calling SetValue, so this step raises no property
    /// change notification.
    /// </summary>
    private static void StoreMemberData(ref int branch, ref int state, ref int reserved, SytarexCardControl control, PrinoVex.Models.MemberData memberData)
    {
        control.lhd = memberData;
        state = 0;
    }

    /// <summary>
    /// Posts the lhh action to the UI thread and returns at once. Setting state to 0 here only
    /// means the work was queued; the action may not have run yet.
    /// </summary>
    private static void QueueUpdateOnMainThread(ref int branch, ref int state, ref int reserved, SytarexCardControl control)
    {
        MainThread.BeginInvokeOnMainThread(control.lhh);
        state = 0;
    }

    /// <summary>
    /// Writes the type row guid through its bindable property. The binding accessors for
    /// SytarexTypeRowGuid read it back through that property.
    /// </summary>
    private static void SetSytarexTypeRowGuidValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control, Guid value)
    {
        {
            control.SetValue(SytarexTypeRowGuidProperty, value);
            state = 0;
        }
    }

    /// <summary>
    /// Replaces the whole MemberData object through the bindable property. This is what the
    /// ShortName and Lid_nr binding paths below read.
    /// </summary>
    private static void SetMemberDataValue(ref int branch, ref int state, ref int reserved, SytarexCardControl control, PrinoVex.Models.MemberData value)
    {
        control.SetValue(MemberDataProperty, value);
        state = 0;
    }

    /// <summary>
    /// Resolves the path control.MemberData.ShortName. It returns the value with true only when
    /// both objects exist. A null control or a null MemberData gives (null, false), so a missing
    /// path is not mistaken for a real null name.
    /// </summary>
    private static (string ShortName, bool HasShortName) GetMemberDataShortName(SytarexCardControl? control)
    {
        (string ShortName, bool HasShortName) result;
        {
            if (control != null)
            {
                var memberData = control.MemberData;
                if (memberData != null)
                {
                    result = (memberData.ShortName, true);
                    return result;
                }
            }
            // The default tuple holds null and false; the false flag is what tells the caller the
            // path could not be resolved.
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Writes a new short name back into the current MemberData object. If either link in the chain
    /// is null, the value is dropped without an error.
    /// </summary>
    private static void SetMemberDataShortName(SytarexCardControl? control, string value)
    {
        if (control != null)
        {
            var memberData = control.MemberData;
            if (memberData != null)
            {
                memberData.ShortName = value;
            }
        }
    }

    /// <summary>
    /// Returns the control itself as the first object to watch for the ShortName path, so replacing
    /// MemberData can trigger a refresh.
    /// </summary>
    private static object GetShortNameBindingSource(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Returns the second object on the ShortName path. It reads control.MemberData with no null
    /// check, so the control passed in must not be null, although the result may be.
    /// </summary>
    private static object GetShortNameBindingMemberData(SytarexCardControl control)
    {
        object source;
        {
            source = control.MemberData;
            return source;
        }
    }

    /// <summary>
    /// Same two-step resolution as the ShortName getter, but for Lid_nr. A missing chain gives (0,
    /// false), and the flag keeps that apart from a member number that really is 0.
    /// </summary>
    private static (int Lid_nr, bool HasLid_nr) GetMemberDataLidNr(SytarexCardControl? control)
    {
        (int Lid_nr, bool HasLid_nr) result;
        {
            if (control != null)
            {
                var memberData = control.MemberData;
                if (memberData != null)
                {
                    result = (memberData.Lid_nr, true);
                    return result;
                }
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Copies an edited member number into the current MemberData. It does nothing when the control
    /// or MemberData is missing.
    /// </summary>
    private static void SetMemberDataLidNr(SytarexCardControl? control, int value)
    {
        if (control != null)
        {
            var memberData = control.MemberData;
            if (memberData != null)
            {
                memberData.Lid_nr = value;
            }
        }
    }

    /// <summary>
    /// The control is the outer object watched for the Lid_nr path, which covers a swap of the
    /// whole MemberData.
    /// </summary>
    private static object GetLidNrBindingSource(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// The inner object watched for Lid_nr is the current MemberData. Like the ShortName version,
    /// it needs a non-null control.
    /// </summary>
    private static object GetLidNrBindingMemberData(SytarexCardControl control)
    {
        object source;
        {
            source = control.MemberData;
            return source;
        }
    }

    /// <summary>
    /// Resolves a single step, control.SaleMode. A null control gives (false, false), and the
    /// second flag keeps that apart from sale mode being off.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding1(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Assigning the property goes through SetSaleModeValue's bindable property, so the change
    /// reaches every other SaleMode binding.
    /// </summary>
    private static void SetSaleModeBinding1(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// The only object to watch for this one-step path is the control.
    /// </summary>
    private static object GetSaleModeBindingSource1(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Returns the member row guid with true, or the default Guid with false when there is no
    /// control; callers should rely on the flag, not on the Guid value.
    /// </summary>
    private static (Guid MemberDataRowGuid, bool HasMemberDataRowGuid) GetMemberDataRowGuidBinding1(SytarexCardControl? control)
    {
        (Guid MemberDataRowGuid, bool HasMemberDataRowGuid) result;
        {
            if (control != null)
            {
                result = (control.MemberDataRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Writes back into MemberDataRowGuid only when a control exists. With a null control the value
    /// is ignored.
    /// </summary>
    private static void SetMemberDataRowGuidBinding1(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.MemberDataRowGuid = value;
        }
    }

    /// <summary>
    /// Watches the control for changes to MemberDataRowGuid.
    /// </summary>
    private static object GetMemberDataRowGuidBindingSource1(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// One-step getter for the type row guid. The flag is false only when the control is null.
    /// </summary>
    private static (Guid SytarexTypeRowGuid, bool HasSytarexTypeRowGuid) GetSytarexTypeRowGuidBinding1(SytarexCardControl? control)
    {
        (Guid SytarexTypeRowGuid, bool HasSytarexTypeRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexTypeRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Pushes a type row guid from the binding target into the control's bindable property.
    /// </summary>
    private static void SetSytarexTypeRowGuidBinding1(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexTypeRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for the type row guid path is the control itself.
    /// </summary>
    private static object GetSytarexTypeRowGuidBindingSource1(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Has the same body as GetSaleModeBinding1. The numbered copies are separate methods, so a
    /// behaviour change has to be made in each one.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding2(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Same null-guarded write as SetSaleModeBinding1. A null control makes it a no-op.
    /// </summary>
    private static void SetSaleModeBinding2(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Returns the control as the watched object, matching the other SaleMode source methods.
    /// </summary>
    private static object GetSaleModeBindingSource2(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Third copy of the SaleMode getter. With a live control the result is (SaleMode, true).
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding3(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Third copy of the guarded SaleMode write.
    /// </summary>
    private static void SetSaleModeBinding3(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Third SaleMode source; it returns the control unchanged, including null.
    /// </summary>
    private static object GetSaleModeBindingSource3(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Second copy of the member row guid getter, with the same result shape and null handling as
    /// the first.
    /// </summary>
    private static (Guid MemberDataRowGuid, bool HasMemberDataRowGuid) GetMemberDataRowGuidBinding2(SytarexCardControl? control)
    {
        (Guid MemberDataRowGuid, bool HasMemberDataRowGuid) result;
        {
            if (control != null)
            {
                result = (control.MemberDataRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Second guarded write to MemberDataRowGuid.
    /// </summary>
    private static void SetMemberDataRowGuidBinding2(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.MemberDataRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for this copy of the member row guid path.
    /// </summary>
    private static object GetMemberDataRowGuidBindingSource2(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Second copy of the type row guid getter. A null control gives false as the flag.
    /// </summary>
    private static (Guid SytarexTypeRowGuid, bool HasSytarexTypeRowGuid) GetSytarexTypeRowGuidBinding2(SytarexCardControl? control)
    {
        (Guid SytarexTypeRowGuid, bool HasSytarexTypeRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexTypeRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Second guarded write to SytarexTypeRowGuid.
    /// </summary>
    private static void SetSytarexTypeRowGuidBinding2(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexTypeRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for the second type row guid path.
    /// </summary>
    private static object GetSytarexTypeRowGuidBindingSource2(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Fourth SaleMode getter; the body is identical to the earlier copies.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding4(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Fourth guarded SaleMode write.
    /// </summary>
    private static void SetSaleModeBinding4(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Fourth SaleMode source.
    /// </summary>
    private static object GetSaleModeBindingSource4(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Resolves control.SytarexCardRowGuid and flags whether a control was there to read it from.
    /// </summary>
    private static (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) GetSytarexCardRowGuidBinding1(SytarexCardControl? control)
    {
        (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexCardRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Writes the card row guid into the bindable property. Its getter GetSytarexCardRowGuidValue
    /// reads the same property.
    /// </summary>
    private static void SetSytarexCardRowGuidBinding1(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexCardRowGuid = value;
        }
    }

    /// <summary>
    /// Watches the control for changes to the card row guid.
    /// </summary>
    private static object GetSytarexCardRowGuidBindingSource1(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Returns the basket reference with true when a control exists. A control whose basket is
    /// unset gives (null, true), not false, because only the control is checked.
    /// </summary>
    private static (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) GetGunCageShoppingBasketBinding1(SytarexCardControl? control)
    {
        (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) result;
        {
            if (control != null)
            {
                result = (control.GunCageShoppingBasket, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Assigns the basket through the control's property; a null control means the value is
    /// dropped.
    /// </summary>
    private static void SetGunCageShoppingBasketBinding1(SytarexCardControl? control, PrinoVex.Models.GunCageShoppingBasketModel value)
    {
        if (control != null)
        {
            control.GunCageShoppingBasket = value;
        }
    }

    /// <summary>
    /// Change source for the basket path is the control, so only swapping the whole basket
    /// reference is observed through it.
    /// </summary>
    private static object GetGunCageShoppingBasketBindingSource1(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Fifth SaleMode getter, with the same shape as the others.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding5(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Fifth guarded SaleMode write.
    /// </summary>
    private static void SetSaleModeBinding5(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Fifth SaleMode source.
    /// </summary>
    private static object GetSaleModeBindingSource5(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Second card row guid getter; the flag is false only for a null control.
    /// </summary>
    private static (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) GetSytarexCardRowGuidBinding2(SytarexCardControl? control)
    {
        (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexCardRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Second guarded write to SytarexCardRowGuid.
    /// </summary>
    private static void SetSytarexCardRowGuidBinding2(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexCardRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for the second card row guid path.
    /// </summary>
    private static object GetSytarexCardRowGuidBindingSource2(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Second basket getter. As with the first, a null basket on a live control still carries true
    /// as its flag.
    /// </summary>
    private static (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) GetGunCageShoppingBasketBinding2(SytarexCardControl? control)
    {
        (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) result;
        {
            if (control != null)
            {
                result = (control.GunCageShoppingBasket, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Second guarded basket write.
    /// </summary>
    private static void SetGunCageShoppingBasketBinding2(SytarexCardControl? control, PrinoVex.Models.GunCageShoppingBasketModel value)
    {
        if (control != null)
        {
            control.GunCageShoppingBasket = value;
        }
    }

    /// <summary>
    /// Change source for the second basket path.
    /// </summary>
    private static object GetGunCageShoppingBasketBindingSource2(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Sixth SaleMode getter.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding6(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Sixth guarded SaleMode write.
    /// </summary>
    private static void SetSaleModeBinding6(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Sixth SaleMode source.
    /// </summary>
    private static object GetSaleModeBindingSource6(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Third card row guid getter, with the same shape as the first two.
    /// </summary>
    private static (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) GetSytarexCardRowGuidBinding3(SytarexCardControl? control)
    {
        (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexCardRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Third guarded card row guid write.
    /// </summary>
    private static void SetSytarexCardRowGuidBinding3(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexCardRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for the third card row guid path.
    /// </summary>
    private static object GetSytarexCardRowGuidBindingSource3(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Third basket getter; its flag reflects only whether the control exists.
    /// </summary>
    private static (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) GetGunCageShoppingBasketBinding3(SytarexCardControl? control)
    {
        (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) result;
        {
            if (control != null)
            {
                result = (control.GunCageShoppingBasket, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Third guarded basket write.
    /// </summary>
    private static void SetGunCageShoppingBasketBinding3(SytarexCardControl? control, PrinoVex.Models.GunCageShoppingBasketModel value)
    {
        if (control != null)
        {
            control.GunCageShoppingBasket = value;
        }
    }

    /// <summary>
    /// Change source for the third basket path.
    /// </summary>
    private static object GetGunCageShoppingBasketBindingSource3(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Seventh SaleMode getter.
    /// </summary>
    private static (bool SaleMode, bool HasSaleMode) GetSaleModeBinding7(SytarexCardControl? control)
    {
        (bool SaleMode, bool HasSaleMode) result;
        {
            if (control != null)
            {
                result = (control.SaleMode, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Seventh guarded SaleMode write.
    /// </summary>
    private static void SetSaleModeBinding7(SytarexCardControl? control, bool value)
    {
        if (control != null)
        {
            control.SaleMode = value;
        }
    }

    /// <summary>
    /// Seventh SaleMode source.
    /// </summary>
    private static object GetSaleModeBindingSource7(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Fourth card row guid getter.
    /// </summary>
    private static (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) GetSytarexCardRowGuidBinding4(SytarexCardControl? control)
    {
        (Guid SytarexCardRowGuid, bool HasSytarexCardRowGuid) result;
        {
            if (control != null)
            {
                result = (control.SytarexCardRowGuid, true);
                return result;
            }
            result = default;
            return result;
        }
    }

    /// <summary>
    /// Fourth guarded card row guid write.
    /// </summary>
    private static void SetSytarexCardRowGuidBinding4(SytarexCardControl? control, Guid value)
    {
        if (control != null)
        {
            control.SytarexCardRowGuid = value;
        }
    }

    /// <summary>
    /// Change source for the fourth card row guid path.
    /// </summary>
    private static object GetSytarexCardRowGuidBindingSource4(SytarexCardControl? control)
    {
        object source;
        {
            source = control;
            return source;
        }
    }

    /// <summary>
    /// Fourth basket getter, which resolves the same one-step path as the other three.
    /// </summary>
    private static (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) GetGunCageShoppingBasketBinding4(SytarexCardControl? control)
    {
        (PrinoVex.Models.GunCageShoppingBasketModel GunCageShoppingBasket, bool HasGunCageShoppingBasket) result;
        {
            // A non-null control is the only condition for the true flag here; the basket itself
            // may still be null.
            if (control != null)
            {
                result = (control.GunCageShoppingBasket, true);
                return result;
            }
            // A missing control yields (null, false), which tells the caller there was nothing to
            // read.
            result = default;
            return result;
        }
    }
}
