using PrinoVex.Database;
using PrinoVex.Helpers;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
 
namespace PrinoVex.TrainingRegister.Controls
{
 public partial class MenuControl : ContentView
 {
  private readonly ILogger<MenuControl> _Log;
  
  public static readonly BindableProperty WaeponsRegisteredProperty;
  
  public static readonly BindableProperty MembersRegisteredProperty;
  
  public static readonly BindableProperty WeaponsRegisteredProperty;
  
  public static readonly BindableProperty TotalMembersRegisteredProperty;
  
  public static readonly BindableProperty FullMenuProperty;
  
  public static readonly BindableProperty WeaponsManagerProperty;
  
  public static readonly BindableProperty IsMatchDayProperty;
  
  public static readonly BindableProperty EOD_ReportPrintedProperty;
  
  public static readonly BindableProperty MenuItemHighlightProperty;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private ContentView MenuCtrl;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Grid GridBase;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonMemberLogin;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonHandoutWeapon;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonHandoutMunition;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonHandoutTargets;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonTopUpBalance;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonSubmit;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonSalesOverview;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonCashManagement;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonAddAmmo;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonPrintReports;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonEndOfDay;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonSytarexScores;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonIntroduceeRegistration;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonOneDayPermit;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private PrinoVex.Controls.NumericControl NumericCtrl;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Button ButtonForms;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Label LabelMembersRegistered;
  [GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
  private Label LabelWaeponsRegistered;
  
  private static void OnWaeponsRegisteredChanged(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   BindableObject bindable, 
   object newValue)
  {
   control.LabelWaeponsRegistered.Text = newValue as string ?? string.Empty;
   exitCode = 0;
  }
  
  private static nint[] _dispatchTable;
  
  private static void SetWaeponsRegistered(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   string value)
  {
   control.SetValue(MenuControl.WaeponsRegisteredProperty, value);
   exitCode = 0;
  }
  
  private static void IgnoreMenuItemHighlight(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   ref EnumTrainingMenuItems menuItem, 
   BindableObject bindable, 
   object newValue)
  {
  	exitCode = 0;
  }
  
  private OnMenuClickedHandler _menuClicked;
  
  private static void RaiseAmmoManagementClicked(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   OnMenuClickedHandler handler = control._menuClicked;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, EnumTrainingMenuItems.ammo_management);
   exitCode = 0;
  }
  
  private static bool GetEodReportPrinted(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   bool value = (bool) control.GetValue(MenuControl.EOD_ReportPrintedProperty);
   exitCode = 0;
   return value;
  }
  
  private static string GetTotalMembersRegistered(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   string value = (string) control.GetValue(MenuControl.TotalMembersRegisteredProperty);
   exitCode = 0;
   return value;
  }
  
  private static void RemoveStartBusyIndicatorHandlerStep(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStartBusyIndicatorHandler current, 
   ref OnStartBusyIndicatorHandler original, 
   ref OnStartBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStartBusyIndicatorHandler handler)
  {
   OnStartBusyIndicatorHandler snapshot = current;
   original = snapshot;
   
   OnStartBusyIndicatorHandler removed = (OnStartBusyIndicatorHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   OnStartBusyIndicatorHandler exchanged = Interlocked.CompareExchange<OnStartBusyIndicatorHandler>(
    ref control._startBusyIndicator, 
    updated, 
    original);
   current = exchanged;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 11;
  }
  
  private OnStartBusyIndicatorHandler _startBusyIndicator;
  
  private static void RaiseKeyPressed(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   int key)
  {
   OnKeyPressedHandler handler = control._keyPressed;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, key);
   exitCode = 0;
  }
  
  private static void RemoveMenuClickedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
   OnMenuClickedHandler snapshot = control._menuClicked;
   current = snapshot;
   
   OnMenuClickedHandler expected = current;
   original = expected;
   
   OnMenuClickedHandler removed = (OnMenuClickedHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   snapshot = Interlocked.CompareExchange<OnMenuClickedHandler>(
    ref control._menuClicked, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 5;
  }
  
  private OnKeyPressedHandler _keyPressed;
  
  private OnBackSpaceHandler _backSpace;
  
  private static void RemoveKeyPressedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnKeyPressedHandler current, 
   ref OnKeyPressedHandler original, 
   ref OnKeyPressedHandler updated, 
   MenuControl control, 
   OnKeyPressedHandler handler)
  {
   OnKeyPressedHandler snapshot = control._keyPressed;
   current = snapshot;
   
   OnKeyPressedHandler expected = current;
   original = expected;
   
   OnKeyPressedHandler removed = (OnKeyPressedHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   snapshot = Interlocked.CompareExchange<OnKeyPressedHandler>(
    ref control._keyPressed, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 23;
  }
  
  private static string GetWeaponsRegistered(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   string value = (string) control.GetValue(MenuControl.WeaponsRegisteredProperty);
   exitCode = 0;
   return value;
  }
  
  private static void InvokeRefreshOnMainThread(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(control.gyj);
   exitCode = 0;
  }
  
  private static void IgnorePropertyChanged(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   BindableObject bindable, 
   object newValue)
  {
  	exitCode = 0;
  }
  
  private static void StartDetachedOperation1(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qg stateMachine)
  {
   stateMachine.hby = AsyncVoidMethodBuilder.Create();
   stateMachine.hbx = -1;
   stateMachine.hby.Start<qg>(ref stateMachine);
   exitCode = 0;
  }
  
  private static void CombineMenuClickedHandlerStep(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
   OnMenuClickedHandler snapshot = current;
   original = snapshot;
   
   OnMenuClickedHandler combined = (OnMenuClickedHandler) Delegate.Combine((Delegate) original, (Delegate) handler);
   updated = combined;
   
   OnMenuClickedHandler exchanged = Interlocked.CompareExchange<OnMenuClickedHandler>(
    ref control._menuClicked, 
    updated, 
    original);
   current = exchanged;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 2;
  }
  
  private static void SkipMenuClickedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
  	exitCode = 0;
  }
  
  private static void SkipStartBusyIndicatorHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStartBusyIndicatorHandler current, 
   ref OnStartBusyIndicatorHandler original, 
   ref OnStartBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStartBusyIndicatorHandler handler)
  {
  	exitCode = 0;
  }
  
  private static void SetFullMenu(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   bool value)
  {
   control.SetValue(MenuControl.FullMenuProperty, value);
   exitCode = 0;
  }
  
  private static void AddKeyPressedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnKeyPressedHandler current, 
   ref OnKeyPressedHandler original, 
   ref OnKeyPressedHandler updated, 
   MenuControl control, 
   OnKeyPressedHandler handler)
  {
   OnKeyPressedHandler snapshot = control._keyPressed;
   current = snapshot;
   
   OnKeyPressedHandler expected = current;
   original = expected;
   
   OnKeyPressedHandler combined = (OnKeyPressedHandler) Delegate.Combine((Delegate) original, (Delegate) handler);
   updated = combined;
   
   snapshot = Interlocked.CompareExchange<OnKeyPressedHandler>(
    ref control._keyPressed, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 20;
  }
  
  private static void SkipStopBusyIndicatorHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStopBusyIndicatorHandler current, 
   ref OnStopBusyIndicatorHandler original, 
   ref OnStopBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStopBusyIndicatorHandler handler)
  {
  	exitCode = 0;
  }
  
  private OnStopBusyIndicatorHandler _stopBusyIndicator;
  
  private static void StartDetachedOperation2(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qh stateMachine, 
   MenuControl control)
  {
   stateMachine.hcb = AsyncVoidMethodBuilder.Create();
   stateMachine.hcc = control;
   stateMachine.hca = -1;
   stateMachine.hcb.Start<qh>(ref stateMachine);
   exitCode = 0;
  }
  
  private static Task StartTrackedOperation1(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref py stateMachine, 
   MenuControl control)
  {
   stateMachine.har = AsyncTaskMethodBuilder.Create();
   stateMachine.has = control;
   stateMachine.haq = -1;
   stateMachine.har.Start<py>(ref stateMachine);
   Task task = stateMachine.har.Task;
   exitCode = 0;
   return task;
  }
  
  private static void RaiseBackSpace(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   EventArgs args)
  {
   OnBackSpaceHandler handler = control._backSpace;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   
   handler((object) control, args);
   exitCode = 0;
  }
  
  private static void HighlightSytarexScores(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   ref EnumTrainingMenuItems menuItem, 
   BindableObject bindable, 
   object newValue)
  {
   ColorHelper.SetHighlightButtonColor(control.ButtonSytarexScores);
   exitCode = 0;
  }
  
  private static void RaiseKeyPressedFromUnsigned(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   uint key)
  {
   OnKeyPressedHandler handler = control._keyPressed;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, Convert.ToInt32(key));
   exitCode = 0;
  }
  
  private static Task<bool> StartBooleanOperation(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qo stateMachine)
  {
   stateMachine.hdn = AsyncTaskMethodBuilder<bool>.Create();
   stateMachine.hdm = -1;
   stateMachine.hdn.Start<qo>(ref stateMachine);
   Task<bool> task = stateMachine.hdn.Task;
   exitCode = 0;
   return task;
  }
  
  private static void SkipBackSpaceHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnBackSpaceHandler current, 
   ref OnBackSpaceHandler original, 
   ref OnBackSpaceHandler updated, 
   MenuControl control, 
   OnBackSpaceHandler handler)
  {
  	exitCode = 0;
  }
  
  private static void HighlightHandoutWeapon(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   ref EnumTrainingMenuItems menuItem, 
   BindableObject bindable, 
   object newValue)
  {
   ColorHelper.SetHighlightButtonColor(control.ButtonHandoutWeapon);
   exitCode = 0;
  }
  
  private static void HighlightHandoutTargets(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref MenuControl control, 
   ref EnumTrainingMenuItems menuItem, 
   BindableObject bindable, 
   object newValue)
  {
   ColorHelper.SetHighlightButtonColor(control.ButtonHandoutTargets);
   exitCode = 0;
  }
  
  private static bool GetIsMatchDay(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   bool value = (bool) control.GetValue(MenuControl.IsMatchDayProperty);
   exitCode = 0;
   return value;
  }
  
  private static void BeginUpdateOnMainThread(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(control.gyf);
   exitCode = 0;
  }
  
  private static void RaiseTopUpBalanceClicked(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   OnMenuClickedHandler handler = control._menuClicked;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, EnumTrainingMenuItems.top_up_balance);
   exitCode = 0;
  }
  
  private static bool GetWeaponsManager(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   bool value = (bool) control.GetValue(MenuControl.WeaponsManagerProperty);
   exitCode = 0;
   return value;
  }
  
  private static Task StartTrackedOperation2(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qa stateMachine, 
   MenuControl control)
  {
   stateMachine.hba = AsyncTaskMethodBuilder.Create();
   stateMachine.hbb = control;
   stateMachine.haz = -1;
   stateMachine.hba.Start<qa>(ref stateMachine);
   Task task = stateMachine.hba.Task;
   exitCode = 0;
   return task;
  }
  
  private static void StartDetachedOperation3(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref px stateMachine, 
   MenuControl control)
  {
   stateMachine.han = AsyncVoidMethodBuilder.Create();
   stateMachine.hao = control;
   stateMachine.ham = -1;
   stateMachine.han.Start<px>(ref stateMachine);
   exitCode = 0;
  }
  
  private static void CombineKeyPressedHandlerStep(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnKeyPressedHandler current, 
   ref OnKeyPressedHandler original, 
   ref OnKeyPressedHandler updated, 
   MenuControl control, 
   OnKeyPressedHandler handler)
  {
   OnKeyPressedHandler snapshot = current;
   original = snapshot;
   
   OnKeyPressedHandler combined = (OnKeyPressedHandler) Delegate.Combine((Delegate) original, (Delegate) handler);
   updated = combined;
   
   OnKeyPressedHandler exchanged = Interlocked.CompareExchange<OnKeyPressedHandler>(
    ref control._keyPressed, 
    updated, 
    original);
   current = exchanged;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 20;
  }
  
  private static void StartDetachedOperation4(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qj stateMachine, 
   MenuControl control)
  {
   stateMachine.hcp = AsyncVoidMethodBuilder.Create();
   stateMachine.hcq = control;
   stateMachine.hco = -1;
   stateMachine.hcp.Start<qj>(ref stateMachine);
   exitCode = 0;
  }
  
  private static void DetachFromDatabase(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   DatabaseEngine engine, 
   MenuControl control)
  {
   engine.OnAttendanceChanged -= control.Database_OnAttendanceChanged;
   engine.OnWeaponsChanged -= control.Database_OnWeaponsChanged;
   engine.OnDatabaseShutdown -= control.Engine_OnDatabaseShutdown;
   Task.Run(control.gye).Forget();
   exitCode = 0;
  }
  
  private static Task StartTrackedOperation3(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref qn stateMachine, 
   MenuControl control)
  {
   stateMachine.hdj = AsyncTaskMethodBuilder.Create();
   stateMachine.hdk = control;
   stateMachine.hdi = -1;
   stateMachine.hdj.Start<qn>(ref stateMachine);
   Task task = stateMachine.hdj.Task;
   exitCode = 0;
   return task;
  }
  
  private static void SkipKeyPressedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnKeyPressedHandler current, 
   ref OnKeyPressedHandler original, 
   ref OnKeyPressedHandler updated, 
   MenuControl control, 
   OnKeyPressedHandler handler)
  {
  	exitCode = 0;
  }
  
  private static void InvokeUpdateOnMainThread(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(control.gyd);
   exitCode = 0;
  }
  
  private static void RemoveBackSpaceHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnBackSpaceHandler current, 
   ref OnBackSpaceHandler original, 
   ref OnBackSpaceHandler updated, 
   MenuControl control, 
   OnBackSpaceHandler handler)
  {
   OnBackSpaceHandler snapshot = control._backSpace;
   current = snapshot;
   
   OnBackSpaceHandler expected = current;
   original = expected;
   
   OnBackSpaceHandler removed = (OnBackSpaceHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   snapshot = Interlocked.CompareExchange<OnBackSpaceHandler>(
    ref control._backSpace, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 29;
  }
  
  private static void SetMembersRegistered(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   string value)
  {
   control.SetValue(MenuControl.MembersRegisteredProperty, value);
   exitCode = 0;
  }
  
  private static void RemoveMenuClickedHandlerStep(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
   OnMenuClickedHandler snapshot = current;
   original = snapshot;
   
   OnMenuClickedHandler removed = (OnMenuClickedHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   OnMenuClickedHandler exchanged = Interlocked.CompareExchange<OnMenuClickedHandler>(
    ref control._menuClicked, 
    updated, 
    original);
   current = exchanged;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 5;
  }
  
  private static void SetWeaponsManager(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   bool value)
  {
   control.SetValue(MenuControl.WeaponsManagerProperty, value);
   exitCode = 0;
  }
  
  private static void RemoveStopBusyIndicatorHandlerStep(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStopBusyIndicatorHandler current, 
   ref OnStopBusyIndicatorHandler original, 
   ref OnStopBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStopBusyIndicatorHandler handler)
  {
   OnStopBusyIndicatorHandler snapshot = current;
   original = snapshot;
   
   OnStopBusyIndicatorHandler removed = (OnStopBusyIndicatorHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   OnStopBusyIndicatorHandler exchanged = Interlocked.CompareExchange<OnStopBusyIndicatorHandler>(
    ref control._stopBusyIndicator, 
    updated, 
    original);
   current = exchanged;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 17;
  }
  
  private static void SetTotalMembersRegistered(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control, 
   string value)
  {
   control.SetValue(MenuControl.TotalMembersRegisteredProperty, value);
   exitCode = 0;
  }
  
  private static void SkipStopBusyIndicatorHandlerRemoval(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStopBusyIndicatorHandler current, 
   ref OnStopBusyIndicatorHandler original, 
   ref OnStopBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStopBusyIndicatorHandler handler)
  {
  	exitCode = 0;
  }
  
  private static void AddStartBusyIndicatorHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStartBusyIndicatorHandler current, 
   ref OnStartBusyIndicatorHandler original, 
   ref OnStartBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStartBusyIndicatorHandler handler)
  {
   OnStartBusyIndicatorHandler snapshot = control._startBusyIndicator;
   current = snapshot;
   
   OnStartBusyIndicatorHandler expected = current;
   original = expected;
   
   OnStartBusyIndicatorHandler combined = (OnStartBusyIndicatorHandler) Delegate.Combine((Delegate) original, (Delegate) handler);
   updated = combined;
   
   snapshot = Interlocked.CompareExchange<OnStartBusyIndicatorHandler>(
    ref control._startBusyIndicator, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 8;
  }
  
  private static void RemoveStartBusyIndicatorHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnStartBusyIndicatorHandler current, 
   ref OnStartBusyIndicatorHandler original, 
   ref OnStartBusyIndicatorHandler updated, 
   MenuControl control, 
   OnStartBusyIndicatorHandler handler)
  {
   OnStartBusyIndicatorHandler snapshot = control._startBusyIndicator;
   current = snapshot;
   
   OnStartBusyIndicatorHandler expected = current;
   original = expected;
   
   OnStartBusyIndicatorHandler removed = (OnStartBusyIndicatorHandler) Delegate.Remove((Delegate) original, (Delegate) handler);
   updated = removed;
   
   snapshot = Interlocked.CompareExchange<OnStartBusyIndicatorHandler>(
    ref control._startBusyIndicator, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 11;
  }
  
  private static void InvokeMemberLogin(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   control.MemberLogin();
   exitCode = 0;
  }
  
  private static void LeaveMenuClickedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
   exitCode = 3;
  }
  
  private static void RaiseHandoutWeaponClicked(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   OnMenuClickedHandler handler = control._menuClicked;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, EnumTrainingMenuItems.handout_weapon);
   exitCode = 0;
  }
  
  private static void RaiseSubmitClicked(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   OnMenuClickedHandler handler = control._menuClicked;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, EnumTrainingMenuItems.submit);
   exitCode = 0;
  }
  
  private static void AddMenuClickedHandler(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   ref OnMenuClickedHandler current, 
   ref OnMenuClickedHandler original, 
   ref OnMenuClickedHandler updated, 
   MenuControl control, 
   OnMenuClickedHandler handler)
  {
   OnMenuClickedHandler snapshot = control._menuClicked;
   current = snapshot;
   
   OnMenuClickedHandler expected = current;
   original = expected;
   
   OnMenuClickedHandler combined = (OnMenuClickedHandler) Delegate.Combine((Delegate) original, (Delegate) handler);
   updated = combined;
   
   snapshot = Interlocked.CompareExchange<OnMenuClickedHandler>(
    ref control._menuClicked, 
    updated, 
    original);
   current = snapshot;
   nextBlock = (((((object) current == (object) original) ? 1 : 0) + -1) * -1 * -1) + 2;
  }
  
  private static void RaiseSytarexScoresClicked(
   ref int nextBlock, 
   ref int exitCode, 
   ref int reserved, 
   MenuControl control)
  {
   OnMenuClickedHandler handler = control._menuClicked;
   if (handler == null) 
   {
    exitCode = 0;
    return;
   }
   handler((object) control, EnumTrainingMenuItems.sytarex_scores);
   exitCode = 0;
  }
 }
}
