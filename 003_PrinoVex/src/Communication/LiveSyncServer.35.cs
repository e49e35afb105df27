/*
 * Handles command requests that reach the sync server, acting on them by their action name.
 * processCommandRequest first asks ProcessRequest for a pipe-delimited echo string, then runs
 * hub-side handling for the same action. Two of its branches build a ClientServerRequestResponse
 * and pass it to Send. In those branches, only a node whose App.Engine.IsHubProcessor is true
 * sends the reply, keyed by "Response_" plus the request's Request value. Whatever the switch
 * does, the caller gets the string from ProcessRequest.
 */
using System.Net.Sockets;
using System.Net.WebSockets;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repository;
using PrinoVex.Helpers;
using Newtonsoft.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Concurrent;
using System.Net.Http.Headers;

using PrinoVex.Communication.Models;
using Plugin.Maui.Biometric;
using System.Buffers;
using Microsoft.Maui.Controls;
using PrinoVex.Models;
using PdfResult = PrinoVex.Models.PdfResult;

namespace PrinoVex.Communication
{
	internal partial class LiveSyncServer
	{
		/// <summary>
		/// Takes a decoded ClientServerRequest and returns the string from ProcessRequest. Replies
		/// sent through Send from the switch below are a separate path from this return value.
		/// </summary>
		private async Task<string> processCommandRequest(ClientServerRequest CSRequest)
		{
			// This runs outside the try, so an exception from ProcessRequest reaches the caller
			// instead of being swallowed by the catch below. It also runs before the switch, so
			// the return value is fixed before any hub reply is sent.
			var value = await ProcessRequest(CSRequest.Action, CSRequest.Data, CSRequest.XMLData, CSRequest.Id);
            try
            {
                //Check for Hub specific incoming operation
                switch (CSRequest.Action)
				{

					/// Request Attendance status & attendance settings
					/// Used at login for other workstations/mobile devices, only Hub can do the work
					case "RequestAttendanceSettingsAndStatus":
						
						break;


					/// Try set Attendance status from form e.g. attendance view, only Hub can do the work
					case "TrySetAttendanceStatus":
						
						break;

					
					/// Add handout-record to Hub database
					case "WeaponRecordhandoutAdd":
						{
							
						}
						break;

                    /// Ask for the setting that has been requested.
                    case "RequestSettingValue":
						{
                            

						}
						break;

					/// Ask for the user settings that have been requested. ( including POS settings )
					case "RequestUserSettingValue":
						{
							
						}
						break;

					/// Ask for the wallet that has been requested.
					case "RequestWalletValue":
						{
							
						}
						break;

					/// Introducee Register
					case "IntroduceeRegister":
						{
							
						}
						break;

					/// Try to make a ( sales ) wallet asset transaction 
					case "TryWalletAssetListTransaction":
						{
							
						}
						break;


					/// Pin sent to the client workstation 
					case "SendMemberPinCode":
						{
							
						}
						break;



                    /// Add/Update Weapon
                    case "SaveWeapon":
                        {

                        }
                        break;

                    /// Request Datalogic
                    case "RequestDatalogic":
                        {

                        }
                        break;

                    /// Delete Weapon
                    case "DeleteWeapon":
                        {

                        }
                        break;



                    /// Add/Update WeaponCategory
                    case "SaveWeaponCategory":
                        {

                        }
                        break;

                    /// Add/Update Caliber
                    case "SaveCaliber":
                        {

                        }
                        break;


                    /// Add/Update AmmoCategory
                    case "SaveAmmoCategory":
                        {
                            // Data must hold an AmmunitionCategories object as JSON. If it is the
                            // JSON literal null, ammoCategory is null and the next line throws.
                            // The catch below swallows that exception, and ProcessRequest's string
                            // is still returned.
                            var ammoCategory = JsonConvert.DeserializeObject<AmmunitionCategories>(CSRequest.Data);
                            // LastChangeDate is written as "yyyyMMdd", a four-digit year,
                            // two-digit month and two-digit day with no separators. The message is
                            // built on every node, but only the hub sends it.
                            var message = "Succesfully updated / added: " + ammoCategory.RowGuid.ToString() + " ( change date: " + ammoCategory.LastChangeDate.ToString("yyyyMMdd") + ")";
                            // A node that is not the hub sends nothing here and only returns the
                            // value from ProcessRequest.
                            if (App.Engine.IsHubProcessor)
                            {
                                // The response is built with App.Engine.CommunicationsPassword.
                                // RequestID and Send's second argument are both "Response_" plus
                                // CSRequest.Request, so a request whose Request is "42" is
                                // answered under "Response_42". This key uses CSRequest.Request,
                                // while the string from ProcessRequest carries CSRequest.Id.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + CSRequest.Request,
                                    Data = message
                                }), "Response_" + CSRequest.Request);
                            }
                        }
                        break;




                    /// Add/Update Ammunition
                    case "SaveAmmunition":
                        {

                        }
                        break;

                    /// Save Target
                    case "SaveTarget":
                    {

                    }
                    break;


                    /// Ask for WeaponTypes
                    case "GetWeaponTypes":
                        {
							
                        }
                        break;

                    /// Ask for System users
                    case "GetSystemUsers":
                        {

                        }
                        break;


                    /// Ask for AmmunitionCategories
                    case "GetAmmunitionCategories":
                        {
                            
                        }
                        break;

                    /// Ask for AttendanceStatusType
                    case "GetAttendanceStatusType":
                        {

                        }
                        break;


                    /// Ask for CalibersTypes
                    case "GetCaliberTypes":
                        {

                        }
                        break;

                    /// MemberCategories
                    case "GetMemberCategories":
                        {
                            // Only the hub replies, with the member categories list from its
                            // database.
                            if (App.Engine.IsHubProcessor)
                            {
                                // The database call is awaited inside the object initializer, so
                                // Send runs only after the member categories have been fetched.
                                // The list is serialized into Data first, and then the whole
                                // response is serialized again. A reader therefore has to
                                // deserialize Data a second time to get the list.
                                Send(JsonConvert.SerializeObject(new ClientServerRequestResponse(App.Engine.CommunicationsPassword)
                                {
                                    RequestID = "Response_" + CSRequest.Request,
                                    Data = JsonConvert.SerializeObject(await App.Engine.Database.GetMemberCategories())
                                }), "Response_" + CSRequest.Request);
                            }
                        }
                        break;

                    /// Ask for UserRoles
                    case "GetUserRoles":
                        {

                        }
                        break;

                    /// Ask for Canteen items
                    case "GetCanteenItems":
                        {

                        }
                        break;


                    /// Ask for SYTAREXTypes
                    case "GetSYTAREXTypes":
                        {

                        }
                        break;

                    /// Ask for SYTAREXResults
                    case "GetSYTAREXResults":
                        {

                        }
                        break;


                    /// Ask for SYTAREXCards
                    case "GetSYTAREXCards":
                        {

                        }
                        break;

                    /// Ask for UserTagTypes
                    case "GetUserTagTypes":
                        {

                        }
                        break;

                    /// Ask for UserTags
                    case "GetUserTags":
                        {

                        }
                        break;


                    /// Save User tag
                    case "SaveUserTag":
                        {

                        }
                        break;

                    /// Save SYTAREX result
                    case "SaveSYTAREXResult":
                        {

                        }
                        break;

                    /// Ask to create pdf from html string 
                    case "GetPdfFromHtmlString":
						{
							

						}
						break;

					// Like the cases above, this label is matched against the exact,
					// case-sensitive action string. An action with no matching label leaves the
					// switch without doing anything.
					case "GetGBLRelationReport":
						{
							

						}
						break;

				  	case "GetDRCReport":
						{
							 

						}
						break;


					// Adding a case here does not change the returned string. That string is
					// already fixed by ProcessRequest on the first line of this method.
					case "SaveDRCPoints":
						{
							
						}
						break;
				}

												
			}
			catch
			{
				// Fail
			}
			// Returns the string from ProcessRequest unchanged. The caller gets it whether or not
			// a hub reply was sent and whether or not the switch threw.
			return value;
		}
		
		/// <summary>
		/// Builds a pipe-delimited string that echoes the request back: a result field, "Response_"
		/// plus the action name, then the id, data and XML data passed in. It is public and awaited
		/// by processCommandRequest, which returns its result as is.
		/// </summary>
		public async Task<string> ProcessRequest(string Action, string Data, string XMLData, string Id)
		{
			// Starts empty. No case in the switch below assigns it, so the first field of the
			// result is always empty.
			var returnValue = string.Empty;
			
			// Each listed case breaks straight away. An action that is not listed leaves the
			// switch the same way, so every action reaches the same return statement.
			switch(Action)
			{

                case "SaveWeapon":
					{
                        break;
                    }


                /// Request Datalogic
                case "RequestDatalogic":
					{
						break;
					}


                case "SaveWeaponCategory":
					{
                        break;
                    }

                case "SaveCaliber":
					{
                        break;
                    }

                case "SaveAmmoCategory":
					{
                        break;
                    }

                case "SaveAmmunition":
					{
                        break;
                    }

                case "SaveTarget":
                    {
						break;
                    }

                case "GetWeaponTypes":
					{
                        break;
                    }


                /// Ask for System users
                case "GetSystemUsers":
                    {
						break;
                    }


                case "GetAmmunitionCategories":
					{
                        break;
                    }

                case "GetAttendanceStatusType":
					{
                        break;
                    }

                case "GetCaliberTypes":
					{
                        break;
                    }

                case "GetMemberCategories":
					{
                        break;
                    }
                case "GetUserRoles":
					{
                        break;
                    }

                case "GetCanteenItems":
					{
                        break;
                    }

                case "GetSYTAREXTypes":
					{
                        break;
                    }

                case "GetSYTAREXResults":
					{
                        break;
                    }

                case "GetSYTAREXCards":
					{
                        break;
                    }

                case "SaveUserTag":
					{
                        break;
                    }

                case "SaveSYTAREXResult":
					{
                        break;
                    }

                case "SaveDRCPoints":
					{
                        break;
                    }
            }


            // The fields are joined with '|' in a fixed order. For example, Action
            // "GetCaliberTypes", Id "7", Data "abc" and XMLData "" give
            // "|Response_GetCaliberTypes|7|abc|". A null Data or XMLData is written as an empty
            // field.
            return $"{returnValue}|Response_{Action}|{Id}|{Data}|{XMLData}";
		}
	}
}
