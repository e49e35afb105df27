using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Dapper;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Pdf;
using PrinoVex.Resources.Models;
using PrinoVex.Resources.ViewModels;
using PrinoVex.Resources.Views;
using PrinoVex.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace PrinoVex.Communication;

internal partial class LiveSyncServer
{
	public async Task<LiveSyncServerState> DoLiveSync(RequestLiveSyncClientConnect Parameter)
	{
		string route = Parameter.Route.ToLower().Trim();
		string module = Parameter.Module.ToLower().Trim();

		if (route.Contains(LiveSyncServerState.ClaimsRoute))
		{
			IConnectivity connectivity = Application.Current.Handler.MauiContext.Services.GetService<IConnectivity>();

			if (connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await Shell.Current.DisplayAlert("Geen data", Resources.Languages.Resources._1400029_Error, Resources.Languages.Resources.Cancel);
				return await Task.FromResult(LiveSyncServerState.NoInternet);
			}

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (route.Contains(LiveSyncServerState.Route))
		{
			/* Mapping		Server					Client
             * *************************************************************
             * Name			Server IP Address		Client IP Address
             * Message		Ipv4					Ipv4
             * */

			string address = Parameter.Message;

			if (string.IsNullOrEmpty(address))
			{
				await Shell.Current.DisplayAlert("Sync", Resources.Languages.Resources._1400025_Error, Resources.Languages.Resources.Cancel);
				return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
			}

			App.Engine.SetServer(EnumServer.ServerRemote, new Uri(address));

			IConnectivity connectivity = Application.Current.Handler.MauiContext.Services.GetService<IConnectivity>();

			if (connectivity.NetworkAccess != NetworkAccess.Internet)
			{
				await Shell.Current.DisplayAlert("Geen data", Resources.Languages.Resources._1400029_Error, Resources.Languages.Resources.Cancel);
				return await Task.FromResult(LiveSyncServerState.NoInternet);
			}

			ISecurityConnect<dynamic, RequestTransponderData> securityConnect = new SecurityConnect();
			(bool IsValidated, string Message) result = await securityConnect.Identification();

			if (result.IsValidated)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}
			else
			{
				return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
			}
		}

		if (route.Contains(LiveSyncServerState.ModuleRoute))
		{
			if (string.IsNullOrEmpty(Parameter.ModuleVersion))
			{
				await Shell.Current.DisplayAlert("Sync", Resources.Languages.Resources._1400010_Error, Resources.Languages.Resources.Cancel);
				return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
			}

			string url = $"https://sync.example/syncserver/ModuleVersion/{module}/{Parameter.ModuleVersion}";
			LiveSyncServerService liveSync = new LiveSyncServerService(url);

			if (liveSync != null)
			{
				ResponseLiveSyncServerVersionCheck response = await liveSync.SearchGet<ResponseLiveSyncServerVersionCheck>(Parameter.Message);

				if (response != null)
				{
					if (string.IsNullOrEmpty(response.Error))
					{
						return await Task.FromResult(LiveSyncServerState.Ok);
					}

					await Shell.Current.DisplayAlert("Sync", response.Error, Resources.Languages.Resources.Cancel);
				}
			}
			else
			{
				await Shell.Current.DisplayAlert("Sync", Resources.Languages.Resources._1400049_Error, Resources.Languages.Resources.Cancel);
			}
		}

		if (!(App.Current.MainPage is TabPageView))
		{
			return this.m_CheckNotLoggedIn(route);
		}

		if (module == "SynctimeshootingclockToMaster".ToLower().Trim())
		{
			if (Parameter.Parameters != null && Parameter.Parameters.Length > 0)
			{
				ShooterDataModel snc = (ShooterDataModel)Parameter.Parameters[0];

				if (snc != null)
				{
					TimeOnly shootingClockRemainingTime = (TimeOnly)Parameter.Parameters[1];

					ShooterDataModel? shooter = DataController.Init().GetShooterWithActualScores(snc.Id, snc.ShootingSessions.First().sessionName!);
					if (shooter == null)
					{
						return await Task.FromResult(LiveSyncServerState.Ok); // Niet goed, maar we willen False niet retourneren
					}

					shooter.ShootingClockRemainingTime = shootingClockRemainingTime;
					DataController.Init().SaveShooterForReportCard(shooter, false);/* Hiermee wordt de (snackbar) Meldingen getriggerd*/

					_ = Task.Run(() => { Observable.IsSwitched = true; }).ContinueWith(_ => Observable.IsSwitched = false);
				}
			}
			/* Else: niets mee doen, anders raak je deze module kwijt */

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetServerTime".ToLower().Trim())
		{
			int timeout = 10;
			try
			{
				ILiveSyncServerService service = new LiveSyncServerService();

				// 10 sec; Anders blijft de cirkel draaien als niet kan worden geverifieerd
				(List<string> DateUtcsReceived, int hours, string Error, bool IsValidated) = await service.HttpsDaBaZ1($"{route}/time/{module}?timeout={timeout}", true);

				// Binnen 10 sec
				if (IsValidated)
				{
					DateTime dateUtcReceived = DateTime.ParseExact(DateUtcsReceived[0]!, Program.Date, null, DateTimeStyles.None);

					(string DateUtcInvalid, TimeSpan TimeSpanSeconds) = DataController.Init().GetSetGetAppointedDateTimeInvalid(dateUtcReceived);

					if (!string.IsNullOrEmpty(DateUtcInvalid))
					{
						bool result = await Shell.Current.DisplayAlert("Datum van laptop", $"De datum van deze laptop is onjuist.\rEr zijn al gegevens opgeslagen sinds {DateUtcInvalid} (UTC)\r\rDe datum op deze laptop corrigeren?", Resources.Languages.Resources.Yes, Resources.Languages.Resources.No);

						if (result)
						{
							try
							{
								// Check must be 'Administrator'
								WolHelper currentUser = new WolHelper();
								WindowsIdentity wi = WindowsIdentity.GetCurrent();
								WindowsPrincipal wp = new WindowsPrincipal(wi);
								if (currentUser.HasAdministratorPrivileges(wp))
								{
									if (TimeSpanSeconds < TimeSpan.FromSeconds(1))
									{
										await Shell.Current.DisplayAlert("Instellen datum en tijd", Program.Extension, Resources.Languages.Resources.Cancel);
									}
									else
									{
										await Shell.Current.DisplayPromptAsync(Resources.Languages.Resources._1100031_Strings, Program.Extension, Resources.Languages.Resources._1100051_Strings, "OK", Resources.Languages.Resources.Cancel, placeholder: string.Empty, maxLength: int.MaxValue, keyboard: Keyboard.Text, initialValue: string.Empty);
									}
								}
								else
								{
									await Shell.Current.DisplayAlert(Resources.Languages.Resources._1200046_Error, Resources.Languages.Resources._1400046_Error, Resources.Languages.Resources.Cancel);
								}
							}
							catch (Exception ex)
							{
								await Shell.Current.DisplayAlert(Resources.Languages.Resources._1200046_Error, ex.Message, Resources.Languages.Resources.Cancel);
							}
						}
					}
				}
				else
				{
					// Hier komt de http status NOT_ACCEPTABLE
					await Shell.Current.DisplayAlert("Sync", Error, Resources.Languages.Resources.Cancel);
				}
			}
			catch (Exception ex)
			{
				await Shell.Current.DisplayAlert("Service unavailable", ex.Message, Resources.Languages.Resources.Cancel);
			}

			return await Task.FromResult(LiveSyncServerState.Ok); // alsnog ok, wil niet met bericht afsluiten, eventueel een extra melding aan het bericht toevoegen, maar een datum/tijd hoef je niet te forceren
		}

		if (Parameter.Parameters == null)
		{
			return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
		}

		int count = Parameter.Parameters.Length;
		int len = module.Length;

		// +1 om aan te kunnen geven waar je bent qua schoot +1 = schot index
		if (len > 13 && module[^13..] == "CurrentScores".ToLower())
		{
			ShooterDataModel svsm = (ShooterDataModel)Parameter.Parameters[0];

			DataController.Init().SetCurrentShoot((Guid)svsm.ShootingSessions.First().parcTrackUuid!);
		}

		if (module == "SaveShooterInCloud".ToLower().Trim())
		{
			ShooterDataModel sdm = (ShooterDataModel)Parameter.Parameters[0];

			return await Task.FromResult(DataController.Init().SaveByteofShooterDataModelToCloud(sdm));
		}

		if (module == "GetUserFromCloudByPincode".ToLower().Trim())
		{
			await DataController.Init().GetUserFromCloudByPincode(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetOptimizationSettings".ToLower().Trim())
		{
			List<Setting>? settings = await DataController.Init().GetAllSettings();

			Dictionary<string, Setting>? dictionary = new Dictionary<string, Setting>();

			foreach (Setting? setting in settings)
			{
				if (!dictionary.ContainsKey(setting.Name!))
				{
					dictionary.Add(setting.Name!, setting);
				}
			}

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "CheckWalletTransactionHistory".ToLower().Trim())
		{
			List<WalletTransactionHistory> walletTransactionHistory = DataController.Init().GetWalletTransactionHistory(Parameter.Parameters[0].ToString());
			if (walletTransactionHistory.Count > 0)
			{
				string url = Constants.CurrentApplication.ServerAddress() + "/Administration/Balance/AddWalletTransactionHistory";
				foreach (WalletTransactionHistory transaction in walletTransactionHistory)
				{
					if (transaction.Kind == "Introducee.Balance")
					{
						IntroduceeRegister temp = DataController.Init().GetIntroduceeRegister(transaction.User_UUID);
						temp.Balance = temp.Balance - transaction.Amount;
						temp.LastChangeDate = DateService.Now;
						DataController.Init().SaveIntroduceeRegister(temp);
						transaction.RowGuid = Guid.NewGuid();
					}
					if (transaction.Wallet_UUID == "{06998cc7-a661-504b-a649-e7f1d25fd6e2}")
					{
						transaction.RowGuid = Guid.NewGuid();
					}
					try
					{
						string walletTransaction = JsonConvert.SerializeObject(transaction, Formatting.Indented, new JsonSerializerSettings
						{
							ReferenceLoopHandling = ReferenceLoopHandling.Ignore
						});
						SyncServerService service = new SyncServerService();
						await service.PostObject(url, walletTransaction);
						DataController.Init().SaveWalletTransactionHistoryForSync(transaction);
					}
					catch (Exception)
					{
					}
				}
			}
			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "UpdateSalesDataHistory".ToLower().Trim())
		{
			List<SalesDataHistory> salesDataHistory = DataController.Init().GetSalesDataHistory(Parameter.Parameters[0].ToString());
			if (salesDataHistory.Count > 0)
			{
				string url = Constants.CurrentApplication.ServerAddress() + "/Administration/Sales/AddSalesDataHistory";
				foreach (SalesDataHistory sale in salesDataHistory)
				{
					if (sale.ContributionType == "IntroducerDeduction")
					{
						IntroduceeRegister? contributor = DataController.Init().GetIntroduceeRegister(sale.Contributor!);
						sale.RowGuid = Guid.NewGuid();
					}

					if (sale.SalesDataType == "StockTaking")
					{
						continue;
					}

					try
					{
						string saleDataHistoryS = JsonConvert.SerializeObject(sale, Formatting.Indented, new JsonSerializerSettings
						{
							ReferenceLoopHandling = ReferenceLoopHandling.Ignore
						});
						SyncServerService service = new SyncServerService();
						await service.PostObject(url, saleDataHistoryS);
						DataController.Init().SaveSalesDataForSync(sale);
					}
					catch (Exception)
					{
					}

				}
			}
			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == Program.Modules.AttendanceHistories.ToLower().Trim())
		{
			List<AttendanceHistory> attendanceHistory = DataController.Init().GetAttendanceHistory(Parameter.Parameters[0].ToString());
			if (attendanceHistory.Count > 0)
			{
				string url = Constants.CurrentApplication.ServerAddress() + "/Administration/Attendance/AddAttendanceHistory";
				foreach (AttendanceHistory transaction in attendanceHistory)
				{
					try
					{
						string attendanceHistoryString = JsonConvert.SerializeObject(transaction, Formatting.Indented, new JsonSerializerSettings
						{
							ReferenceLoopHandling = ReferenceLoopHandling.Ignore
						});
						SyncServerService service = new SyncServerService();
						await service.PostObject(url, attendanceHistoryString);
						DataController.Init().SaveAttendanceHistoryForSync(transaction);
					}
					catch (Exception)
					{
					}

				}
			}
			return await Task.FromResult(LiveSyncServerState.Ok);
		}
		
		if (module == Program.Modules.UpdateAttendance.ToLower().Trim())
		{
			Attendance attendance = (Attendance)Parameter.Parameters[0];

			DataController.Init().SaveAttendanceForSync(attendance);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetWeaponCategoriesFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetWeaponCategoriesFromCloud(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetCalibrersFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetCalibrersFromCloud(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveWeaponResponseToWeaponInventory".ToLower().Trim())
		{
			SaveWeaponResponse swr = (SaveWeaponResponse)Parameter.Parameters[0];  // Dit object wordt momenteel niet meegezonden maar wel met null gevuld er naartoe gestuurd

			SaveWeaponResponse? response = await DataController.Init().SaveWeaponResponseToWeaponInventory(swr, Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "GetAmmunitionCategoriesFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetAmmunitionCategoriesFromCloud(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveAmmunitionToAmmunitionInventory".ToLower().Trim())
		{
			Ammunition? response = await DataController.Init().SaveAmmunitionToAmmunitionInventory((Ammunition)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "TransferGeneralSaleToCloudServer".ToLower().Trim())
		{
			return DataController.Init().TransferGeneralSaleToCloudServer((string)Parameter.Parameters[0]);
		}

		if (module == "GetTargetsFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetTargetsFromCloud(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveTarget".ToLower().Trim())
		{
			Target? response = await DataController.Init().SaveTarget((Target)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveWeaponHandOutHistoryResponseToWeaponHandOutHistory".ToLower().Trim())
		{
			SaveWeaponHandoutHistoryResponse? response = await DataController.Init().SaveWeaponHandOutHistoryResponseToWeaponHandOutHistory((SaveWeaponHandoutHistoryResponse)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveWeaponCategoryResponseToWeaponCategory".ToLower().Trim())
		{
			WeaponCategory? response = await DataController.Init().SaveWeaponCategoryResponseToWeaponCategory((WeaponCategory)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveCaliberResponseToCaliber".ToLower().Trim())
		{
			Caliber? response = await DataController.Init().SaveCaliberResponseToCaliber((Caliber)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveWeaponTypeResponseToWeaponType".ToLower().Trim())
		{
			WeaponTypes? response = await DataController.Init().SaveWeaponTypeResponseToWeaponType((WeaponTypes)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveAmmunitionCategoryResponseToAmmunitionCategory".ToLower().Trim())
		{
			AmmunitionCategories? response = await DataController.Init().SaveAmmunitionCategoryResponseToAmmunitionCategory((AmmunitionCategories)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveCaliberTypeResponseToCaliberType".ToLower().Trim())
		{
			CaliberTypes caliberType = (CaliberTypes)Parameter.Parameters[0];

			CaliberTypes? response = await DataController.Init().SaveCaliberTypeResponseToCaliberType(caliberType, Parameter.Message);

			string message = "Succesfully updated / added: " + caliberType.RowGuid.ToString() + " ( change date: " + caliberType.LastChangeDate.ToString("yyyyMMdd") + ")";

			if (App.Engine.IsHubProcessor)
			{
				_Log.LogInformation("{Message}", message);
			}

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveAttendanceStatusTypeResponseToAttendanceStatusType".ToLower().Trim())
		{
			AttendanceStatusType? response = await DataController.Init().SaveAttendanceStatusTypeResponseToAttendanceStatusType((AttendanceStatusType)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "RemoveGeneralSalesFromCloud".ToLower().Trim())
		{
			return await Task.FromResult(DataController.Init().RemoveGeneralSalesFromCloud());
		}

		if (module == "SaveShooterForReportCardInCloud".ToLower().Trim())
		{
			ShooterDataModel shooter = (ShooterDataModel)Parameter.Parameters[0];

			return await Task.FromResult(DataController.Init().SaveShooterForReportCardInCloud(shooter));
		}

		if (module == "SetIntroducees".ToLower().Trim())
		{
			await DataController.Init().SetIntroducees();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetIntroduceesRegisterFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetIntroduceesRegisterFromCloud(Parameter.Message);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveIntroduceeRegister".ToLower().Trim())
		{
			IntroduceeRegister? response = await DataController.Init().SaveIntroduceeRegisterInCloud((IntroduceeRegister)Parameter.Parameters[0], Parameter.Message);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveOrUpdateBrivevioBlObject".ToLower().Trim())
		{
			await DataController.Init().SaveOrUpdateBrivevioBlObject((BrivevioBlObject)Parameter.Parameters[0]);  // Returntype laten want deze remote call zal mislukken indien disconnected

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetWalletFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetWalletFromCloud((Wallet)Parameter.Parameters[0]);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveWalletToCloud".ToLower().Trim())
		{
			DataController.Init().SaveWalletToCloud((Wallet)Parameter.Parameters[0]);

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SetMemberCategories".ToLower().Trim())
		{
			await DataController.Init().SetMemberCategories();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetMemberCategoriesFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetMemberCategoriesFromCloud();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "UpsertCanteenItem".ToLower().Trim())
		{
			CanteenItems? response = await DataController.Init().UpsertCanteenItem((CanteenItems)Parameter.Parameters[0]);

			if (response != null)
			{
				TabPageView currentView = (TabPageView)App.Current.MainPage;
				currentView.ViewMessage("Sync", Resources.Languages.Resources._1400090_Strings, 2500, true);
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "DeleteCanteenItem".ToLower().Trim())
		{
			CanteenItems? response = await DataController.Init().DeleteCanteenItem((CanteenItems)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SetUserRoles".ToLower().Trim())
		{
			await DataController.Init().SetUserRoles();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "SaveSytarexType".ToLower().Trim())
		{
			SytarexTypes? response = await DataController.Init().SaveSytarexType((SytarexTypes)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveSytarexResult".ToLower().Trim())
		{
			SytarexResults? response = await DataController.Init().SaveSytarexResult((SytarexResults)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveSytarexCard".ToLower().Trim())
		{
			SytarexCards? response = await DataController.Init().SaveSytarexCard((SytarexCards)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveUserTagType".ToLower().Trim())
		{
			UserTagTypes? response = await DataController.Init().SaveUserTagType((UserTagTypes)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SaveUserTag".ToLower().Trim())
		{
			UserTags? response = await DataController.Init().SaveUserTag((UserTags)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "UpsertSettingsToCloud".ToLower().Trim())
		{
			Setting? response = await DataController.Init().UpsertSettingsToCloud((Setting)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "SetSettings".ToLower().Trim())
		{
			await DataController.Init().SetSettings();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetSettingsFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetSettingsFromCloud();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetUserSettingsFromCloud".ToLower().Trim())
		{
			UserSettings? response = await DataController.Init().GetUserSettingsFromCloud((UserSettings)Parameter.Parameters[0]);

			if (response != null)
			{
				return await Task.FromResult(LiveSyncServerState.Ok);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		if (module == "GetUserSettingsCollectionFromCloud".ToLower().Trim())
		{
			await DataController.Init().GetUserSettingsCollectionFromCloud();

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetProductArticlesFromWaAndIngestToBasis".ToLower().Trim())
		{
			string responseContent;
	try
	{
		SynchronizationContext? context = SynchronizationContext.Current;

		string baseUrl = Parameter.Message;
		RestClient? client = App.Engine.GetBrivevioHttpClientV3(new Uri(baseUrl));

		(bool ok, bool locked) = await client.LoginAsUser2FactorAuthentication(baseUrl + "/PosApi/Login", "<user>", "<password>");

		if (!ok)
		{
			if (locked)
			{
				TabPageView currentView = (TabPageView)App.Current.MainPage;
				currentView.ViewMessage("Login geblokkeerd", "Login geblokkeerd. Probeer het later opnieuw.", 2500, true);
			}

			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}

		IRestResponse response;

		try
		{
			RestRequest? request = client.Request<dynamic>("/PosApi/GetProductArticles", Method.POST, null);
			response = client.Execute(request);

			if (SynchronizationContext.Current == null)
			{
				SynchronizationContext.SetSynchronizationContext(context);
			}

			if (response.StatusCode == HttpStatusCode.OK)
			{
				responseContent = JsonService.Decompress(response.RawBytes);
			}
			else
			{
				return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
			}
		}
		catch (Exception)
		{
			return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
		}
		finally
		{
			if (SynchronizationContext.Current == null)
			{
				SynchronizationContext.SetSynchronizationContext(context);
			}
		}

		ResponseWebApiV3<List<ProductArticles>> articles = JsonConvert.DeserializeObject<ResponseWebApiV3<List<ProductArticles>>>(responseContent);
		List<ProductArticles> items = articles.Data;

		if (items != null)
		{
			object listLock = new object();
			IEnumerable<Task> tasks = items.Select(async item =>
			{
				ProductArticles? bestaandItem = DataController.Init().GetProductArticleById(item.Id);

				if (bestaandItem is not null)
				{
					return;
				}

				ProductArticles productArticle;
				productArticle = new ProductArticles
				{
					Id = item.Id,
					ProductGroupName = item.ProductGroupName,
					ProductGroupId = item.ProductGroupId,
					ImportCode = item.ImportCode,
					Name = item.Name,
					Price = item.Price,
					BarCode = item.BarCode,
					IsPaymentByIntroducer = item.IsPaymentByIntroducer,
					IsActive = item.IsActive
				};

				lock (listLock)
				{
					DataController.Init().SaveProductArticle(productArticle);
				}
			});

			await Task.WhenAll(tasks);
		}
	}
	catch (Exception ex)
	{
		if (_Log.IsEnabled(LogLevel.Information))
		{
			_Log.LogInformation(ex, "{Message}", ex.Message);
		}
	}

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

		if (module == "GetCanteenReport".ToLower().Trim())
		{
			string connectorApiversion = Environment.GetEnvironmentVariable("ConnectorApiVersion", EnvironmentVariableTarget.User);

			string date = Parameter.Parameters[0].ToString();

			string baseUrl = string.Empty;

			string url = string.Format(UrlGedeeld, date);

			string responseContent;

			if (string.IsNullOrEmpty(connectorApiversion))
			{
				baseUrl = url;
				RestClient client = App.Engine.GetBrivevioHttpClientV2(new Uri(baseUrl));

				IRestResponse response;

				try
				{
					SynchronizationContext context = SynchronizationContext.Current;

					RestRequest request = client.Request<dynamic>($"/WebApi/GetCanteenReport/{date}", Method.GET, null);
					response = client.Execute(request);

					if (SynchronizationContext.Current == null)
					{
						SynchronizationContext.SetSynchronizationContext(context);
					}

					if (response.StatusCode == HttpStatusCode.OK)
					{
						responseContent = PrinoVex.Services.JsonService.Decompress(response.RawBytes);
					}
					else
					{
						return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
					}
				}
				catch (Exception)
				{
					return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
				}
			}
			else
			{
				string localUrl = App.Engine.Setting.ServerAddressCanteenLocal;

				if (int.TryParse(connectorApiversion, out int version))
				{
					if (version == 0)
					{
						baseUrl = $"{localUrl}/api/kiosk/0/deel-taken/{date}";
					}
					else if (version == 1)
					{
						baseUrl = $"{localUrl}/api/kiosk/1/hele-taken/{date}";
					}
				}

				if (string.IsNullOrEmpty(baseUrl))
				{
					return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
				}

				try
				{
					RestClient client = App.Engine.GetBrivevioHttpClientV2(new Uri(baseUrl));
					RestRequest request = client.Request<dynamic>(string.Empty, Method.GET, null);
					IRestResponse response = client.Execute(request);

					if (response.StatusCode != HttpStatusCode.OK)
					{
						return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
					}

					responseContent = PrinoVex.Services.JsonService.Decompress(response.RawBytes);
				}
				catch (Exception)
				{
					return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
				}
			}

			ResponseWebApi<CanteenReport> canteen = JsonConvert.DeserializeObject<ResponseWebApi<CanteenReport>>(responseContent);

			Log log = new Log();

			int successCount = 0, failCount = 0;
			string occurredError = string.Empty;

			List<Balance> balances = new List<Balance>();

			if (canteen != null && canteen.Message == Resources.Languages.Resources._1100014_Strings)
			{
				foreach (Data report in canteen.Data.Kantines)
				{
					Data data = await DataController.Init().GetDataByIdV3(report.Identificatie);

					if (data != null)
					{
						foreach (CanteenItemsWithDateTime itemFromServer in report.ArtikelVerkocht)
						{
							CanteenItems result = DataController.Init().GetCanteenReport(itemFromServer.Id);

							if (result is null)
							{
								result = new CanteenItems
								{
									Id = itemFromServer.Id,
									BarCode = itemFromServer.BarCode,
									DateFrom = itemFromServer.VanDatum,
									DateTill = itemFromServer.TotDatum,
									Name = itemFromServer.Naam,
									Price = itemFromServer.Prijs,
									Quantity = itemFromServer.Aantal
								};
							}
							else
							{
								result.BarCode = itemFromServer.BarCode;
								result.DateFrom = itemFromServer.VanDatum;
								result.DateTill = itemFromServer.TotDatum;
								result.Name = itemFromServer.Naam;
								result.Price = itemFromServer.Prijs;
								result.Quantity = itemFromServer.Aantal;
							}

							result.Response = itemFromServer.Response;

							log.CanteenItems = result;
							log.Data_UUID = data.Contributor;
							log.ImgBytes = null;
							log.LastChangeDateFrom = itemFromServer.VanDatum;
							log.LastChangeDate = itemFromServer.TotDatum;
							log.LogTypeId = (int)LogEnum.InvoicePaid;
							log.Relation_UUID = data.Contributor;

							await DataController.Init().UpsertCanteenReport(result);
						}

						if (balances.Count > 0)
						{
							string line = DataController.Init().SynchronizeBalances(balances);

							if (line == Resources.Languages.Resources._1100014_Strings)
							{
								successCount = successCount + balances.Count;
							}
							else
							{
								failCount = failCount + balances.Count;
								occurredError = line;
							}

							// Do the logging
							data.LastChangeDate = canteen.Data.Datum.Value;

							log.Data_UUID = data.Contributor;
							log.ImgBytes = data.ImgByte;
							log.LastChangeDateFrom = canteen.Data.Datum.Value;
							log.LastChangeDate = canteen.Data.Datum.Value;
							log.LogTypeId = (int)LogEnum.InvoicePaid;
							log.Relation_UUID = data.Contributor;

							await DataController.Init().EnclosesLog(log);

							await DataController.Init().SaveDataV3(data);
						}
					}
				}
			}
			else if (canteen == null || canteen.Message == "NOK" || canteen.Message == "Error while connecting with 1N0TK4")
			{
				return await Task.FromResult(LiveSyncServerState.ServerBadRequest);
			}
			else
			{
				return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
			}

			return await Task.FromResult(LiveSyncServerState.Ok);
		}

#if DEBUG
		await Shell.Current.DisplayAlert("DoLiveSync", "Er is zojuist met LiveSync gecommuniceerd voor een module die niet is weggeschreven in de methode DoLiveSync", Resources.Languages.Resources.Cancel); // Alleen in Debug weergeven, in release veroorzaakt dit laadtijden
#endif

		return await Task.FromResult(LiveSyncServerState.ClientBadRequest);
	}
}
