/*
 * Static step helpers for a weapon handout view. Each one takes the control plus three shared ref
 * integers, does one small piece of work, and reports either a finishing code in exitCode or the
 * number of the next step in nextState. Some steps read or write the control's bindable
 * properties. Others start an async state machine: they create a method builder, store the control
 * and arguments, set the machine's state field to -1 and call Start. The handler lists in ozb and
 * oza are updated with CompareExchange, and its result picks the next step; the getter, setter and
 * source helpers at the end give bindings null-safe access to visibility, selection and basket
 * flags.
 */
using PrinoVex.ControlsMobile;
using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.GunCage.Controls;

public partial class WeaponsHandoutControl : ContentView
{
    /// <summary>
    /// One retry step of the lock-free add for the ShowSytarexCards handler list stored in ozb. It is
    /// entered only after an earlier CompareExchange found the field changed.
    /// </summary>
    private static void AddShowSytarexCardsHandlerRetry(ref int nextState, ref int exitCode, ref int spare, ref ShowSytarexCardsHandler current, ref ShowSytarexCardsHandler expected, ref ShowSytarexCardsHandler combined, WeaponsHandoutControl control, ShowSytarexCardsHandler value)
    {
        // Reuses the value the failed CompareExchange returned instead of reading ozb again,
        // because that returned value is what ozb held at the moment of the failed attempt.
        expected = current;
        combined = (ShowSytarexCardsHandler)Delegate.Combine(expected, value);
        // CompareExchange writes combined only if ozb still holds expected, and in either case
        // returns the value it found there.
        current = Interlocked.CompareExchange(ref control.ozb, combined, expected);

        // Reference equality shows whether the write landed. Success gives 1 + 7 = 8 and failure
        // gives 0 + 7 = 7, so the caller moves to step 8 or step 7.
        nextState = ((object)current == (object)expected ? 1 : 0) + 7;
    }

    private static bool CompleteWithFalse(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // An exitCode of 0 marks the step as finished; the false result is handed back to the
        // caller.
        exitCode = 0;

        return false;
    }

    private static void AddShowSytarexCardsHandler(ref int nextState, ref int exitCode, ref int spare, ref ShowSytarexCardsHandler current, ref ShowSytarexCardsHandler expected, ref ShowSytarexCardsHandler combined, WeaponsHandoutControl control, ShowSytarexCardsHandler value)
    {
        // The first attempt reads ozb fresh; if this exchange fails, later attempts go through
        // AddShowSytarexCardsHandlerRetry, which works from the returned value.
        current = control.ozb;
        expected = current;
        // Delegate.Combine with a null expected returns value alone, so adding the first handler
        // to an empty list works. Combining with a null value returns expected unchanged.
        combined = (ShowSytarexCardsHandler)Delegate.Combine(expected, value);
        current = Interlocked.CompareExchange(ref control.ozb, combined, expected);

        // Same mapping as the retry step: step 8 when ozb was swapped, step 7 when another thread
        // changed it first.
        nextState = ((object)current == (object)expected ? 1 : 0) + 7;
    }

    private static void HideButtonHandoutWeapon(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // Hides the handout button through its bindable property, so any bound view updates.
        control.ButtonHandoutWeaponIsVisible = false;

        exitCode = 0;
    }

    private static void BranchOnSearchProductFocus(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // A focused entry gives 0 * 1 + 81 = 81, an unfocused entry gives 1 * 1 + 81 = 82.
        nextState = ((!control.EntrySearchProduct.IsFocused) ? 1 : 0) * 1 + 81;
    }

    private static void LoadComponent(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // The XAML has to be loaded before any FindByName call, since the named elements exist
        // only after this line.
        control.LoadFromXaml(typeof(WeaponsHandoutControl));
        // Each named element is stored in its field so that later steps, such as the focus check
        // and the text clearing, can reach EntrySearchProduct and the buttons directly.
        control.WeaponsHandoutCtrl = control.FindByName<ContentView>("WeaponsHandoutCtrl");
        control.WeaponTypeSelectionCtrl = control.FindByName<WeaponTypeSelectionControl>("WeaponTypeSelectionCtrl");
        control.CaliberTypeSelectionCtrl = control.FindByName<CaliberTypeSelectionControl>("CaliberTypeSelectionCtrl");
        control.WeaponSelection = control.FindByName<WeaponSelectionControl>("WeaponSelection");
        control.ButtonHandoutWeapon = control.FindByName<Button>("ButtonHandoutWeapon");
        control.ButtonNext = control.FindByName<Button>("ButtonNext");
        control.ButtonNextKaarten = control.FindByName<Button>("ButtonNextKaarten");
        control.ButtonSytarexCards = control.FindByName<Button>("ButtonSytarexCards");
        control.ButtonWeaponDefective = control.FindByName<Button>("ButtonWeaponDefective");
        control.ButtonWeaponCheckedOut = control.FindByName<Button>("ButtonWeaponCheckedOut");
        control.EntrySearchProduct = control.FindByName<Entry>("EntrySearchProduct");
        control.AlertMessageCtrl = control.FindByName<AlertMessageControl>("AlertMessageCtrl");
        exitCode = 0;
    }

    private static void HandoutTargetsFromMenu(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // Passes the work to MenuCtrl, which is read from the control's MenuControl property.
        control.MenuCtrl.HandoutTargets();

        exitCode = 0;
    }

    private static void StartSearchProductTextChanged(ref int nextState, ref int exitCode, ref int spare, ref asx stateMachine, WeaponsHandoutControl sender, TextChangedEventArgs e)
    {
        // Starts an async void handler: the builder is created, the sender and event args are
        // stored in the machine, and Start runs it on the calling thread until its first await.
        stateMachine.pdf = AsyncVoidMethodBuilder.Create();
        stateMachine.pdg = sender;
        stateMachine.e = e;
        // State -1 tells the machine it has not yet passed any await.
        stateMachine.pde = -1;
        stateMachine.pdf.Start(ref stateMachine);
        exitCode = 0;
    }

    private static void ResetWeaponSelection(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // Returns the view to its selection state: the selection area is shown and the handout
        // button hidden until a weapon is chosen again.
        control.WeaponSelectionIsVisible = true;
        control.ButtonHandoutWeaponIsVisible = false;
        // Clear empties the existing collection rather than replacing it, so anything holding that
        // instance sees the removal.
        control.AvailableWeapons.Clear();
        control.WeaponNumber = string.Empty;
        // Index -1 and a fresh WeaponsModel leave SelectedWeapon as an empty object rather than
        // null after a reset.
        control.SelectedWeaponIndex = -1;
        control.SelectedWeapon = new WeaponsModel();

        exitCode = 0;
    }

    private static Task<bool> StartBoolOperation(ref int nextState, ref int exitCode, ref int spare, ref atb stateMachine, WeaponsHandoutControl control)
    {
        // Same start pattern with a Task<bool> builder. The Task is read after Start, so if the
        // machine finishes without awaiting, the caller gets an already completed task.
        stateMachine.pdy = AsyncTaskMethodBuilder<bool>.Create();
        stateMachine.pdz = control;
        stateMachine.pdx = -1;
        stateMachine.pdy.Start(ref stateMachine);
        Task<bool> task = stateMachine.pdy.Task;

        exitCode = 0;

        return task;
    }

    private static string GetWeaponNumberValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // GetValue returns object, so the stored value is cast back to string.
        string result = (string)control.GetValue(WeaponNumberProperty);

        exitCode = 0;

        return result;
    }

    private static void StartFirstVoidOperation(ref int nextState, ref int exitCode, ref int spare, ref asz stateMachine, WeaponsHandoutControl control)
    {
        stateMachine.pdn = AsyncVoidMethodBuilder.Create();
        stateMachine.pdo = control;
        stateMachine.pdm = -1;
        stateMachine.pdn.Start(ref stateMachine);
        exitCode = 0;
    }

    private static void ListWeaponForNumber(ref int nextState, ref int exitCode, ref int spare, ref WeaponsHandoutControl control, BindableObject bindable)
    {
        // Uses the control's current WeaponNumber to list matching weapons; the bindable argument
        // is not read here.
        control.ListWeaponWithNumber(control.WeaponNumber);
        exitCode = 0;
    }

    private static void ApplyCaliberTypeSelection(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, CaliberTypeSelectionEventArgs args)
    {
        // Copies the chosen caliber type Guid into the shopping basket; an empty Guid is stored
        // the same way.
        control.GunCageShoppingBasket.CaliberTypesRowGuid = args.CaliberTypesRowGuid;
        _ = Guid.Empty == args.CaliberTypesRowGuid;

        exitCode = 0;
    }

    private static void ScheduleOnMainThread(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // BeginInvokeOnMainThread queues ozc on the UI thread and returns at once, so exitCode is
        // set before ozc runs.
        MainThread.BeginInvokeOnMainThread(control.ozc);
        exitCode = 0;
    }

    private static Task StartFirstTaskOperation(ref int nextState, ref int exitCode, ref int spare, ref asl stateMachine, WeaponsHandoutControl control)
    {
        // Task-returning variant of the start pattern; the caller receives the builder's Task,
        // which completes when the machine ends.
        stateMachine.pbc = AsyncTaskMethodBuilder.Create();
        stateMachine.pbd = control;
        stateMachine.pbb = -1;
        stateMachine.pbc.Start(ref stateMachine);
        Task task = stateMachine.pbc.Task;

        exitCode = 0;

        return task;
    }

    private static Task StartSecondTaskOperation(ref int nextState, ref int exitCode, ref int spare, ref ate stateMachine, WeaponsHandoutControl control)
    {
        stateMachine.pes = AsyncTaskMethodBuilder.Create();
        stateMachine.pet = control;
        stateMachine.per = -1;
        stateMachine.pes.Start(ref stateMachine);
        Task task = stateMachine.pes.Task;

        exitCode = 0;

        return task;
    }

    private static int GetSelectedWeaponIndexValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // The stored object is unboxed to int, so the property has to hold an int value.
        int result = (int)control.GetValue(SelectedWeaponIndexProperty);

        exitCode = 0;

        return result;
    }

    private static void SetFocusBarcodeDelay(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, int value)
    {
        // Passes the new delay straight to the focus trigger; the trigger itself decides how the
        // value is used.
        control._TriggerFocusBarcode.SetDelay(value);

        exitCode = 0;
    }

    private static void SkipNextHandlerUpdate(ref int nextState, ref int exitCode, ref int spare, ref NextHandler current, ref NextHandler expected, ref NextHandler combined, WeaponsHandoutControl control, NextHandler value)
    {
        // Reports exitCode 3, unlike the 0 used by the other steps, and leaves oza and all the ref
        // arguments untouched.
        exitCode = 3;
    }

    private static void UnregisterHandlers(ref int nextState, ref int exitCode, ref int spare, DatabaseEngine sender, WeaponsHandoutControl control)
    {
        // Detaches this control from the engine's weapon and shutdown events and from both
        // triggers, so none of them can call back into it afterwards.
        sender.OnWeaponsChanged -= control.Database_OnWeaponsChanged;
        sender.OnDatabaseShutdown -= control.Engine_OnDatabaseShutdown;
        control._TriggerFocusBarcode.OnDelayCompleted -= control.TriggerOnDelayCompleted_OnDelayCompleted;
        control._TriggerClearBarcodeField.OnDelayCompleted -= control.TriggerClearBarcodeField_OnDelayCompleted;

        // ozj runs on the thread pool and is not awaited, so exitCode 0 is set while it may still
        // be running.
        Task.Run(new Action(control.ozj)).Forget();

        exitCode = 0;
    }

    private static void SetMenuControlValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, MenuControl value)
    {
        // Storing through SetValue lets bindings and property-changed callbacks for MenuControl
        // react.
        control.SetValue(MenuControlProperty, value);

        exitCode = 0;
    }

    private static GunCageShoppingBasketModel GetShoppingBasketValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // The stored value is cast back to GunCageShoppingBasketModel; later steps such as
        // ApplyCaliberTypeSelection write their choices into this object.
        GunCageShoppingBasketModel result = (GunCageShoppingBasketModel)control.GetValue(GunCageShoppingBasketProperty);

        exitCode = 0;

        return result;
    }

    private static void StartWeaponSelected(ref int nextState, ref int exitCode, ref int spare, ref ath stateMachine, WeaponsHandoutControl sender, WeaponSelectionEventArgs e)
    {
        // Starts the weapon-selected handler with the selection args stored in the machine's args
        // field.
        stateMachine.pff = AsyncVoidMethodBuilder.Create();
        stateMachine.pfg = sender;
        stateMachine.args = e;
        stateMachine.pfe = -1;
        stateMachine.pff.Start(ref stateMachine);
        exitCode = 0;
    }

    private static Task StartWeaponOperation(ref int nextState, ref int exitCode, ref int spare, ref atg stateMachine, WeaponsHandoutControl control, Guid weaponRowGuid)
    {
        stateMachine.pez = AsyncTaskMethodBuilder.Create();
        stateMachine.pfa = control;
        // The row Guid is copied into the machine so the async work can use it after this step
        // returns.
        stateMachine.weaponRowGuid = weaponRowGuid;
        stateMachine.pey = -1;
        stateMachine.pez.Start(ref stateMachine);
        Task task = stateMachine.pez.Task;

        exitCode = 0;

        return task;
    }

    private static bool CompleteWithTrue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        bool result = true;

        // Marks the step as finished and hands true back as its result.
        exitCode = 0;

        return result;
    }

    private static void CompleteEmpty(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        exitCode = 0;
    }

    private static void StartSecondVoidOperation(ref int nextState, ref int exitCode, ref int spare, ref asw stateMachine, WeaponsHandoutControl control)
    {
        stateMachine.pdb = AsyncVoidMethodBuilder.Create();
        stateMachine.pdc = control;
        stateMachine.pda = -1;
        stateMachine.pdb.Start(ref stateMachine);
        exitCode = 0;
    }

    private static void SetWeaponNumberValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, string value)
    {
        // Writing WeaponNumber through SetValue lets property-changed handling run, such as the
        // branch on a blank number and the weapon lookup.
        control.SetValue(WeaponNumberProperty, value);

        exitCode = 0;
    }

    private static void ClearSearchProductText(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // Clearing the entry's text also raises its TextChanged event, which
        // StartSearchProductTextChanged handles.
        control.EntrySearchProduct.Text = string.Empty;

        exitCode = 0;
    }

    private static bool GetButtonHandoutWeaponIsVisibleValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        bool result = (bool)control.GetValue(ButtonHandoutWeaponIsVisibleProperty);

        exitCode = 0;

        return result;
    }

    private static void RaiseNextRequested(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // oza is read once; with no subscribers nothing is raised and the step still finishes with
        // exitCode 0.
        control.oza?.Invoke(control, EventArgs.Empty);

        exitCode = 0;
    }

    private static void BranchOnWeaponNumber(ref int nextState, ref int exitCode, ref int spare, ref WeaponsHandoutControl control, BindableObject bindable)
    {
        // A blank or whitespace-only number such as "  " gives 0 + 25 = 25, while any visible text
        // gives 26.
        nextState = ((!string.IsNullOrWhiteSpace(control.WeaponNumber)) ? 1 : 0) * 1 + 25;
    }

    private static void SetSelectedWeaponIndexValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, int value)
    {
        // Stored through SetValue so any binding on the selected index updates.
        control.SetValue(SelectedWeaponIndexProperty, value);

        exitCode = 0;
    }

    private static void SetButtonSytarexCardIsVisibleValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, bool value)
    {
        // Stored through SetValue so the Sytarex card button's bound visibility updates.
        control.SetValue(ButtonSytarexCardIsVisibleProperty, value);

        exitCode = 0;
    }

    private static void CompleteWeaponTypeSelection(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, WeaponTypeSelectionEventArgs args)
    {
        // Only marks the step as finished; args is not read.
        exitCode = 0;
    }

    private static bool BranchOnSelectedWeapon(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // A null SelectedWeapon leads to step 69 and any weapon leads to step 68. The returned
        // false is the same on both branches.
        nextState = ((control.SelectedWeapon == null) ? 1 : 0) * 1 + 68;

        return false;
    }

    private static void ResetSearchProductText(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // Same effect as ClearSearchProductText: the entry is emptied, and its TextChanged event
        // fires again.
        control.EntrySearchProduct.Text = string.Empty;

        exitCode = 0;
    }

    private static void ApplyWeaponTypeSelection(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, WeaponTypeSelectionEventArgs args)
    {
        // The Guid is stored even when empty. After that, a real type leads to step 63 and
        // Guid.Empty leads to step 62.
        control.GunCageShoppingBasket.WeaponTypesRowGuid = args.WeaponTypesRowGuid;
        nextState = ((Guid.Empty != args.WeaponTypesRowGuid) ? 1 : 0) * 1 + 62;
    }

    private static void UnregisterEngineHandlers(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, DatabaseEngine value)
    {
        // Passes the engine to UnregisterEventHandlers, which detaches the engine and trigger
        // events.
        control.UnregisterEventHandlers(value);

        exitCode = 0;
    }

    private static void StartBindablePropertyChanged(ref int nextState, ref int exitCode, ref int spare, ref asy stateMachine, BindableObject bindable, object newValue)
    {
        // Unlike the other starters, this one stores the bindable object and its new value rather
        // than the control, which suits a property-changed callback.
        stateMachine.pdk = AsyncVoidMethodBuilder.Create();
        stateMachine.bindable = bindable;
        stateMachine.newValue = newValue;
        stateMachine.pdj = -1;
        stateMachine.pdk.Start(ref stateMachine);
        exitCode = 0;
    }

    private static void StartThirdVoidOperation(ref int nextState, ref int exitCode, ref int spare, ref asr stateMachine, WeaponsHandoutControl control)
    {
        // Same async void start pattern with the control as the machine's only input.
        stateMachine.pby = AsyncVoidMethodBuilder.Create();
        stateMachine.pbz = control;
        stateMachine.pbx = -1;
        stateMachine.pby.Start(ref stateMachine);
        exitCode = 0;
    }

    private static bool GetWeaponSelectionIsVisibleValue(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // The stored object is unboxed to bool.
        bool result = (bool)control.GetValue(WeaponSelectionIsVisibleProperty);

        exitCode = 0;

        return result;
    }

    private static Task StartThirdTaskOperation(ref int nextState, ref int exitCode, ref int spare, ref atd stateMachine, WeaponsHandoutControl control)
    {
        // Another task-returning starter; the returned Task tracks the machine until it ends.
        stateMachine.peo = AsyncTaskMethodBuilder.Create();
        stateMachine.pep = control;
        stateMachine.pen = -1;
        stateMachine.peo.Start(ref stateMachine);
        Task task = stateMachine.peo.Task;

        exitCode = 0;

        return task;
    }

    private static void ResetCaliberSelection(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control, WeaponTypeSelectionEventArgs args)
    {
        // Changing the weapon type clears the control first, then drops the caliber choice and
        // hides both the caliber type and weapon selection areas.
        control.Clear();
        control.GunCageShoppingBasket.CaliberRowGuid = Guid.Empty;
        control.GunCageShoppingBasket.IsCaliberTypeVisbile = false;
        control.GunCageShoppingBasket.IsWeaponSelectionVisbile = false;

        exitCode = 0;
    }

    private static bool BranchOnWeaponAvailable(ref int nextState, ref int exitCode, ref int spare, WeaponsHandoutControl control)
    {
        // An available weapon gives 1 + 71 = 72 and an unavailable one gives 71.
        nextState = ((control.SelectedWeapon.Available) ? 1 : 0) * 1 + 71;

        return false;
    }

    private static void RemoveNextHandler(ref int nextState, ref int exitCode, ref int spare, ref NextHandler current, ref NextHandler expected, ref NextHandler combined, WeaponsHandoutControl control, NextHandler value)
    {
        // Delegate.Remove drops the last matching handler. Removing a handler that is not in the
        // list leaves the list unchanged, and removing the only one leaves null.
        current = control.oza;
        expected = current;
        combined = (NextHandler)Delegate.Remove(expected, value);
        current = Interlocked.CompareExchange(ref control.oza, combined, expected);

        // Success leads to step 5 and failure to step 4, from where the caller can retry.
        nextState = ((object)current == (object)expected ? 1 : 0) + 4;
    }

    /// <summary>
    /// The second tuple value says whether a value was read; a null control gives default, which is
    /// (false, false).
    /// </summary>
    private static (bool, bool) GetWeaponSelectionIsVisibleForBinding(WeaponsHandoutControl control) => (control != null) ? (control.WeaponSelectionIsVisible, true) : default;

    private static void SetWeaponSelectionIsVisibleFromBinding(WeaponsHandoutControl control, bool value)
    {
        // Assignments from a binding are ignored when the control is null.
        if (control == null)
        {
            return;
        }
        control.WeaponSelectionIsVisible = value;
    }

    /// <summary>
    /// Returns the control as the object a binding watches for property changes.
    /// </summary>
    private static object WeaponSelectionIsVisibleBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    private static (bool, bool) GetCaliberTypeVisibleForBinding(WeaponsHandoutControl control)
    {
        if (control == null)
        {
            return default;
        }
        // The path has two levels: a null control or a null basket both give default, so the
        // binding gets no value instead of an exception.
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        return basket != null ? (basket.IsCaliberTypeVisbile, true) : default;
    }

    private static void SetCaliberTypeVisibleFromBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        // The basket can be null even when the control is not, so both levels are checked before
        // writing.
        if (basket == null)
        {
            return;
        }
        basket.IsCaliberTypeVisbile = value;
    }

    private static object CaliberTypeVisibleBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// Returns the basket as the second object in the path, so changes to its flags are also
    /// observed.
    /// </summary>
    private static object CaliberTypeVisibleBindingBasket(WeaponsHandoutControl control)
    {
        return control.GunCageShoppingBasket;
    }

    /// <summary>
    /// Same two-level read as the caliber flag, this time for the weapon selection flag on the
    /// basket.
    /// </summary>
    private static (bool, bool) GetWeaponSelectionVisibleForBinding(WeaponsHandoutControl control)
    {
        if (control == null)
        {
            return default;
        }
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        return basket != null ? (basket.IsWeaponSelectionVisbile, true) : default;
    }

    private static void SetWeaponSelectionVisibleFromBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        if (basket == null)
        {
            return;
        }
        basket.IsWeaponSelectionVisbile = value;
    }

    private static object WeaponSelectionVisibleBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    private static object WeaponSelectionVisibleBindingBasket(WeaponsHandoutControl control)
    {
        return control.GunCageShoppingBasket;
    }

    /// <summary>
    /// An identical getter for a second binding to the same basket flag; each binding has its own
    /// set of helpers.
    /// </summary>
    private static (bool, bool) GetWeaponSelectionVisibleForSecondBinding(WeaponsHandoutControl control)
    {
        if (control == null)
        {
            return default;
        }
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        return basket != null ? (basket.IsWeaponSelectionVisbile, true) : default;
    }

    /// <summary>
    /// Writes the flag only when both the control and its basket exist.
    /// </summary>
    private static void SetWeaponSelectionVisibleFromSecondBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        GunCageShoppingBasketModel basket = control.GunCageShoppingBasket;
        if (basket == null)
        {
            return;
        }
        basket.IsWeaponSelectionVisbile = value;
    }

    private static object WeaponSelectionVisibleSecondBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    private static object WeaponSelectionVisibleSecondBindingBasket(WeaponsHandoutControl control)
    {
        return control.GunCageShoppingBasket;
    }

    /// <summary>
    /// Returns the selected weapon with true when the control exists, including when SelectedWeapon
    /// itself is null.
    /// </summary>
    private static (WeaponsModel, bool) GetSelectedWeaponForBinding(WeaponsHandoutControl control)
    {
        if (control != null)
        {
            return (control.SelectedWeapon, true);
        }
        return default;
    }

    private static void SetSelectedWeaponFromBinding(WeaponsHandoutControl control, WeaponsModel value)
    {
        if (control == null)
        {
            return;
        }
        // A value from the binding, null included, replaces SelectedWeapon directly.
        control.SelectedWeapon = value;
    }

    private static object SelectedWeaponBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// This and the next four helper sets all read and write ButtonHandoutWeaponIsVisible, one set
    /// for each binding to that property.
    /// </summary>
    private static (bool, bool) GetHandoutButtonVisibleForFirstBinding(WeaponsHandoutControl control)
    {
        if (control != null)
        {
            return (control.ButtonHandoutWeaponIsVisible, true);
        }
        return default;
    }

    private static void SetHandoutButtonVisibleFromFirstBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        control.ButtonHandoutWeaponIsVisible = value;
    }

    private static object HandoutButtonVisibleFirstBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// Same read as the first set, written as a single conditional expression.
    /// </summary>
    private static (bool, bool) GetHandoutButtonVisibleForSecondBinding(WeaponsHandoutControl control)
    {
        return (control != null) ? (control.ButtonHandoutWeaponIsVisible, true) : default;
    }

    private static void SetHandoutButtonVisibleFromSecondBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        // A write from any of these bindings changes the one shared property, so all five bound
        // views follow it.
        control.ButtonHandoutWeaponIsVisible = value;
    }

    private static object HandoutButtonVisibleSecondBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// Third binding to the handout button flag; its behaviour matches the first two.
    /// </summary>
    private static (bool, bool) GetHandoutButtonVisibleForThirdBinding(WeaponsHandoutControl control)
    {
        if (control != null)
        {
            return (control.ButtonHandoutWeaponIsVisible, true);
        }
        return default;
    }

    private static void SetHandoutButtonVisibleFromThirdBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        control.ButtonHandoutWeaponIsVisible = value;
    }

    private static object HandoutButtonVisibleThirdBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// Fourth binding to the same flag.
    /// </summary>
    private static (bool, bool) GetHandoutButtonVisibleForFourthBinding(WeaponsHandoutControl control)
    {
        return (control != null) ? (control.ButtonHandoutWeaponIsVisible, true) : default;
    }

    private static void SetHandoutButtonVisibleFromFourthBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        control.ButtonHandoutWeaponIsVisible = value;
    }

    private static object HandoutButtonVisibleFourthBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// The Sytarex card button gets its own getter, setter and source, following the same null-safe
    /// pattern.
    /// </summary>
    private static (bool, bool) GetSytarexCardButtonVisibleForBinding(WeaponsHandoutControl control)
    {
        return (control != null) ? (control.ButtonSytarexCardIsVisible, true) : default;
    }

    private static void SetSytarexCardButtonVisibleFromBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        // Writes ButtonSytarexCardIsVisible, the property that SetButtonSytarexCardIsVisibleValue
        // stores through SetValue.
        control.ButtonSytarexCardIsVisible = value;
    }

    private static object SytarexCardButtonVisibleBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }

    /// <summary>
    /// Fifth binding to the handout button flag, with the same null handling as the others.
    /// </summary>
    private static (bool, bool) GetHandoutButtonVisibleForFifthBinding(WeaponsHandoutControl control)
    {
        if (control != null)
        {
            return (control.ButtonHandoutWeaponIsVisible, true);
        }
        return default;
    }

    private static void SetHandoutButtonVisibleFromFifthBinding(WeaponsHandoutControl control, bool value)
    {
        if (control == null)
        {
            return;
        }
        control.ButtonHandoutWeaponIsVisible = value;
    }

    /// <summary>
    /// Like every source helper here, it returns the control itself as the object to watch.
    /// </summary>
    private static object HandoutButtonVisibleFifthBindingSource(WeaponsHandoutControl control)
    {
        return control;
    }
}
