/*
 * Pulls reference and history tables from a server over HTTP and pushes some local records back,
 * one table per method. Each method builds its own HttpClient from
 * mGlobalData.Settings.ServerAddressWithPort, posts JSON to an api/Builder endpoint, deserializes
 * the reply into an ApiCall and passes data.Response.Data to data.Action.InvokeInstruction with
 * LocalDatabase, so the reply itself carries the action that is run locally. Most pull methods
 * first call IsNewerRecord on both mGlobalData.OfflineDb and mGlobalData.DbConnection and send the
 * request only when the DbConnection result reports CanDelta. The methods share state through
 * mGlobalData, whose LocalSyncCount and ServerSyncCount grow with each call that touches them, and
 * through stateApplicationManager.UpdateSyncProgress, which receives fixed percentages. Nearly
 * every Task<bool> method prints and swallows exceptions and still returns true, so a caller sees
 * false only from DeltaSyncMemberChangedDate and from the handout upload path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;

using PrinoVex.Communication.Models;
using PrinoVex.Communication.Enums;
using PrinoVex.Database.Models;
using Microsoft.Maui.Controls;
using System.Security.Cryptography;

namespace PrinoVex.Communication
{
    /// <summary>
    /// The class declares no fields of its own. Each method creates and disposes its own
    /// HttpClient, and nothing in the class forces a call order. The only effects that carry from
    /// one call to the next are the counters on mGlobalData and the progress values sent to
    /// stateApplicationManager.
    /// </summary>
    class DeltaSyncClient : SyncClient, IClient
    {
        /// <summary>
        /// Pulls ammunition categories when the delta check allows it. It returns true on every
        /// path: a skipped check, a non-success status and a caught exception all end in true, so
        /// the result does not tell the caller whether any data was applied.
        /// </summary>
        public async Task<bool> DeltaSyncAmmunitionCategory(ProgressBar progBar, Label titleLbl)
        {
            // The title is set and a layout is forced before any network work, so the label is
            // current while the request runs. This line is outside the try, so a null titleLbl
            // throws straight to the caller.
            titleLbl.Text = "Delta-synchroniseren soorten munitie..."; titleLbl.ForceLayout();

            // A new client is made for each call and released in finally. The Uri is built outside
            // the try, so an empty or malformed ServerAddressWithPort throws to the caller instead
            // of being logged.
            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            // TimeSpan(1, 0, 0) is one hour. A server that does not answer holds this call for up
            // to an hour before HttpClient cancels it and the catch logs the timeout.
            client.Timeout = new TimeSpan(1, 0, 0);
            // The listener is created with MaxValue 2 and SetRange false. This method calls
            // NextStep only once, after a successful apply.
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                // Both stores are asked the same IsNewerRecord question, with the same type and
                // arguments in every method here that makes this check. Only the DbConnection
                // answer, res1, decides whether the request is sent.
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                // When CanDelta is false no request is made, the label keeps its text and the
                // method returns true.
                if (res1.CanDelta)
                {
                    // The body is an empty JSON object with no filter. Only the endpoint path
                    // differs between these pull methods.
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetAmmunitionCategories", httpContent);
                    // A non-success status is skipped without a log line or a progress step, and
                    // the method returns true.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        // If the reply has no Action or no Response, the member access on the next
                        // line throws a NullReferenceException, and the catch only prints it.
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        // What happens locally depends on the reply. The method runs data.Action
                        // against LocalDatabase with the received data and with this method's
                        // progress listener.
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        // This single explicit step runs only when the status was a success and
                        // InvokeInstruction returned without throwing.
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Only the message is printed, not the exception type or the stack trace. Control
                // then reaches the final return true.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // The client is disposed here on every path through the try: success, skip, or a
                // logged exception.
                client.Dispose();
            }

            // This line is reached only after the catch, so an exception gives the same true as a
            // success.
            return true;
        }
        /// <summary>
        /// Follows the same check, post and apply steps as DeltaSyncAmmunitionCategory, but posts
        /// to GetAmmunition. The gate is the same AmmunitionCategories check. The method returns
        /// true whatever happens.
        /// </summary>
        public async Task<bool> DeltaSyncAmmunition(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren munitie..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            // A new listener is made on the same progBar for each call. A bar shared by several of
            // these methods is therefore driven by a separate listener each time.
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The reply from GetAmmunition goes through the same ApiCall shape, so the
                    // server decides through Action which local tables are written.
                    var response = await client.PostAsync("api/Builder/GetAmmunition", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls attendances from GetAttendances. The gate, the empty body and the single progress
        /// step are the same as in the ammunition methods, and the method returns true on all
        /// paths.
        /// </summary>
        public async Task<bool> DeltaSyncAttendances(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren aanwezigheden..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                // The gate still reads AmmunitionCategories. Whether attendances are fetched
                // therefore depends only on that check's CanDelta value.
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // A timeout here can last up to the one-hour limit set above, and the timeout
                    // is then only printed by the catch.
                    var response = await client.PostAsync("api/Builder/GetAttendances", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls attendance status types from GetAttendanceStatusTypes, using the same gated pull
        /// as the methods above. The method returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncAttendanceStatusTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren status aanwezigheden..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetAttendanceStatusTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        // The progress listener is passed to InvokeInstruction before this method
                        // takes its own step. The apply call can therefore report progress on the
                        // same bar.
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from the IsNewerRecord awaits, from the request, from deserialization
                // and from the apply are all handled here alike.
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls calibers from GetCalibers with the shared gate, the empty request body and one
        /// progress step. The method returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncCalibers(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren kalibers..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The relative path is resolved against BaseAddress. The result is the
                    // configured server address followed by api/Builder/GetCalibers.
                    var response = await client.PostAsync("api/Builder/GetCalibers", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls caliber types from GetCaliberTypes and follows the same pattern as
        /// DeltaSyncCalibers. The method returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncCaliberTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren kaliber-typen..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetCaliberTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        // The step is taken after the apply, so the bar moves only when a reply
                        // was applied successfully.
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls canteen items from GetCanteenItems with the shared gate and flow. The method
        /// returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncCanteenItems(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren kantine-artikelen..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The request uses POST with an empty object even though it only fetches.
                    // Every Get endpoint in this class is called this way.
                    var response = await client.PostAsync("api/Builder/GetCanteenItems", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Same flow, posting to GetSytarexCards. It returns true whether or not anything was applied.
        /// </summary>
        public async Task<bool> DeltaSyncSytarexCards(ProgressBar progBar, Label titleLbl)
        {
            // Like the other gated pulls, this label update runs before the gate. The title
            // therefore changes even when no request is sent.
            titleLbl.Text = "Delta-synchroniseren pasjes..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The only difference from the methods above is the endpoint path.
                    var response = await client.PostAsync("api/Builder/GetSytarexCards", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Same flow, posting to GetSytarexResults. It returns true whether or not anything was
        /// applied.
        /// </summary>
        public async Task<bool> DeltaSyncSytarexResults(ProgressBar progBar, Label titleLbl)
        {
            // The title refers to scores, while the endpoint is GetSytarexResults. The label text
            // and the endpoint are set independently in each method.
            titleLbl.Text = "Delta-synchroniseren scores..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetSytarexResults", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        // After this step, a successful call has taken one of the listener's two
                        // steps.
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Same flow, posting to GetSytarexTypes. It returns true whether or not anything was applied.
        /// </summary>
        public async Task<bool> DeltaSyncSytarexTypes(ProgressBar progBar, Label titleLbl)
        {
            // The title set here is the same text that DeltaSyncMemberCategories sets.
            titleLbl.Text = "Delta-synchroniseren SYTAREX soorten..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The request and the apply follow the same steps as the other gated pulls,
                    // and only the endpoint path differs.
                    var response = await client.PostAsync("api/Builder/GetSytarexTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls the introducee register from GetIntroduceeRegister using the shared gated pull.
        /// The method returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncIntroduceeRegister(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren introducé-register..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // Both stores are queried before this line on every call, even when the gate
                    // then blocks the request.
                    var response = await client.PostAsync("api/Builder/GetIntroduceeRegister", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls member categories from GetMemberCategories with the same gated flow. The method
        /// returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncMemberCategories(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren SYTAREX soorten..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // Failures past this point are printed by the catch and reported as true.
                    var response = await client.PostAsync("api/Builder/GetMemberCategories", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls member changed-date rows and then compares the two stores by id. Unlike the
        /// methods above, it takes no progress bar or label, skips the CanDelta gate, and returns
        /// false on a non-success status or on any exception.
        /// </summary>
        public async Task<bool> DeltaSyncMemberChangedDate()
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);

            // Both lists are read before the try. A failing GetAll therefore propagates to the
            // caller instead of returning false. The lists are also snapshots taken before the
            // reply is applied, so the comparison below sees the rows as they were before
            // InvokeInstruction ran.
            var local_mcds = mGlobalData.OfflineDb.GetAll<MemberChangedDate>();
            var mcds = mGlobalData.DbConnection.GetAll<MemberChangedDate>();
            // These counters accumulate on mGlobalData across several sync methods and are never
            // reset here. DeltaSyncTransactions compares its own table counts instead.
            mGlobalData.LocalSyncCount += local_mcds.Count;
            mGlobalData.ServerSyncCount += mcds.Count;

            try
            {
                StringContent httpContent = new StringContent("{}");
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync("api/Builder/GetMemberChangedDate", httpContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                    // No listener is passed here, unlike the gated pulls, so this apply reports no
                    // progress of its own.
                    var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data);
                    // fremc holds the OfflineDb rows whose id is absent from the DbConnection
                    // snapshot. For example, local ids {1, 2, 5} against DbConnection ids {1, 2}
                    // give fremc = [5]. The Any scan visits each DbConnection row once for every
                    // local row.
                    var fremc = local_mcds.Where(x => !mcds.Any(p => p.id == x.id)).ToList();

                    List<MemberChangedDateResponse> resp = new List<MemberChangedDateResponse>();
                    if (fremc.Count > 0)
                    {
                        MemberChangedDate mcd;
                        MemberChangedDateResponse mcdr;
                        foreach (MemberChangedDate m in fremc)
                        {
                            // Each local-only id is queried again in DbConnection. Because fremc
                            // was built from ids that were missing there, a row is found only if
                            // DbConnection gained that id after the mcds snapshot was taken.
                            mcd = mGlobalData.DbConnection.Query<MemberChangedDate>("Id = ?", m.id).FirstOrDefault();
                            if (mcd != null)
                            {
                                // The response pairs the DbConnection row with UserName from the
                                // matching OfflineDb member and Title from the matching OfflineDb
                                // requirement type. If either lookup finds no row, FirstOrDefault
                                // yields null, the property access throws, and the method returns
                                // false through the catch.
                                mcdr = new MemberChangedDateResponse(mcd) { UserName = mGlobalData.OfflineDb.Query<Members>("Id = ?", m.member_id).FirstOrDefault().UserName, ContentRequirementsTitle = mGlobalData.OfflineDb.Query<RequirementTypes>("Id = ?", m.requirement_type_id).FirstOrDefault().Title, MemberStatuslast = "", Status = "OK" };
                                resp.Add(mcdr);
                            }
                        }
                    }
                    // The value 20 is reported only after a successful request. The failure paths
                    // return without changing progress.
                    stateApplicationManager.UpdateSyncProgress(20);
                    return true;
                }
                // A non-success status gives false here, while the gated pulls above return true
                // in that case.
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // This method is one of the few that surfaces an exception to its caller as false.
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }
        /// <summary>
        /// Posts to GetWalletsTransactionHistory, the same endpoint as
        /// DeltaSyncWalletTransactionHistory. Here the request is gated by the CanDelta check and
        /// followed by one NextStep, and the sync counters are left untouched. The method returns
        /// true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncSalesDataHistories(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren items verkopen..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The label text says item sales, while the endpoint is the wallet transaction
                    // history.
                    var response = await client.PostAsync("api/Builder/GetWalletsTransactionHistory", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls target types from GetTargetTypes with the shared gated flow. The method returns
        /// true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncTargetTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren doeltypes..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The reply is applied through InvokeInstruction in the same way as in every
                    // gated pull.
                    var response = await client.PostAsync("api/Builder/GetTargetTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls user roles from GetUserRoles with the shared gated flow. The method returns true
        /// on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncUserRoles(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren rol mogelijkheden..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // A reply whose Response or Data is null reaches InvokeInstruction as is, or
                    // throws on the access and is printed.
                    var response = await client.PostAsync("api/Builder/GetUserRoles", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls user settings from GetUserSettings with the shared gated flow. The method returns
        /// true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncUserSettings(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren lid instellingen..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // As in the other gated pulls, a non-success status from GetUserSettings
                    // leaves the progress bar untouched.
                    var response = await client.PostAsync("api/Builder/GetUserSettings", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls user tag types from GetUserTagTypes with the shared gated flow. The method returns
        /// true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncUserTagTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren tag soorten..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // As in every gated pull, nothing is sent unless res1.CanDelta is true.
                    var response = await client.PostAsync("api/Builder/GetUserTagTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls user tags from GetUserTags with the shared gated flow. The method returns true on
        /// all paths.
        /// </summary>
        public async Task<bool> DeltaSyncUserTags(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren tags..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The same apply and single progress step follow a successful status.
                    var response = await client.PostAsync("api/Builder/GetUserTags", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Works in two modes chosen by req. A non-empty list is uploaded to SaveWeapons, and the
        /// server's SaveWeaponResponse is returned. A null or empty list instead serializes ret,
        /// posts it to GetWeaponHandoutHistory and applies the reply locally. progBar may be null
        /// here, but titleLbl may not.
        /// </summary>
        public async Task<SaveWeaponResponse> DeltaSyncWeapons(ProgressBar progBar, Label titleLbl, List<Weapons> req, Weapons ret)
        {
            titleLbl.Text = "Delta-synchroniseren wapens..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            // The listener stays null when there is no progress bar and is then passed as null to
            // InvokeInstruction. This method never calls NextStep.
            DatabaseProgressListener pr = null;
            if (progBar != null) {
                pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };
            }

            try
            {
                // Error = true is returned when a request gets a non-success status or throws.
                // Only a successful request reports Error = false.
                if (req != null && req.Count > 0)
                {
                    // The list is serialized as a JSON array in UTF-8. The ContentType assignment
                    // on the next line replaces the header set by this constructor, leaving
                    // application/json without a charset parameter.
                    StringContent httpContent = new StringContent(JsonConvert.SerializeObject(req), System.Text.Encoding.UTF8, "application/json");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // There is no CanDelta gate in either mode, so the upload is sent whenever req
                    // has at least one element.
                    var response = await client.PostAsync("api/Builder/SaveWeapons", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        // The cast assumes the server put a SaveWeaponResponse in Response. A
                        // different type throws and ends in the catch, which yields Error = true.
                        return (SaveWeaponResponse)data.Response;
                    }
                    // A non-success status on the save returns this fixed message with Error =
                    // true.
                    return new SaveWeaponResponse { Error = true, Msg = "Er is iets fout gegaan" };
                }
                else
                {
                    // The title changes because this branch fetches handout history rather than
                    // saving weapons.
                    titleLbl.Text = "Delta-synchronisatie nuttigen geschiedenis..."; titleLbl.ForceLayout();
                    // ret may be null, and JsonConvert then writes the literal null as the body.
                    StringContent httpContent = new StringContent(JsonConvert.SerializeObject(ret), System.Text.Encoding.UTF8, "application/json");;
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetWeaponHandoutHistory", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        // Error = false here reflects only a success status and an apply call that
                        // returned without throwing.
                        return new SaveWeaponResponse { Error = false, Msg = "Oké!" };
                    }
                    return new SaveWeaponResponse { Error = true, Msg = "Er is iets fout gegaan" };
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            // This line is reached only after a logged exception, which includes a failed cast in
            // the save branch.
            return new SaveWeaponResponse { Error = true, Msg = "Er is iets fout gegaan" };
        }
        /// <summary>
        /// With a handout, uploads it to SaveMiscellaneousData and returns the server's ok flag.
        /// Without one, fetches GetWeaponHandoutHistory and applies the reply, returning true
        /// whether or not the status was a success.
        /// </summary>
        public async Task<bool> DeltaSyncWeaponsHandoutHistory(ProgressBar progBar, Label titleLbl, WeaponsHandoutHistory handout = null)
        {
            titleLbl.Text = "Delta-synchroniseren wapens uitgifte geschiedenis..."; titleLbl.ForceLayout();
            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            DatabaseProgressListener pr = null;

            // As in DeltaSyncWeapons, a null progBar leaves pr null, while titleLbl is still
            // dereferenced above.
            if (progBar != null) {
                pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };
            }
            try
            {
                if (handout != null) {
                    // The using block disposes the content after the request, on both return paths
                    // and when an exception occurs.
                    using (var content = new StringContent(JsonConvert.SerializeObject(handout), System.Text.Encoding.UTF8, "application/json"))
                    {
                        var response = await client.PostAsync("api/Builder/SaveMiscellaneousData", content);
                        if (response.IsSuccessStatusCode)
                        {
                            var responseBody = await response.Content.ReadAsStringAsync();
                            var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                            // The cast requires Response to be a SaveWeaponHandoutHistoryResponse.
                            // Any other type throws, and the method then returns false through the
                            // fallback below.
                            var result = (SaveWeaponHandoutHistoryResponse)data.Response;
                            return result.ok;
                        }
                        // A non-success status on the upload is reported as a failure.
                        return false;
                    }
                } else {
                    // The fetch has no CanDelta gate. A non-success status is ignored, and
                    // execution goes on to the return true below.
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetWeaponHandoutHistory", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        // pr may be null here when the caller passed no progress bar.
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            // A failed upload reports false; a failed history fetch still returns true.
            return handout == null;
        }
        /// <summary>
        /// Pulls weapon categories from GetWeaponCategories with the shared gated flow. The method
        /// returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncWeaponCategories(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren wapen types..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            // Unlike the two weapon methods above, this one builds the listener unconditionally
            // from progBar.
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    var response = await client.PostAsync("api/Builder/GetWeaponCategories", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls weapon types from GetWeaponTypes with the shared gated flow. The method returns
        /// true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncWeaponTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren wapen soorten..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                var res = await mGlobalData.OfflineDb.IsNewerRecord<AmmunitionCategories>(3016, 851);
                var res1 = await mGlobalData.DbConnection.IsNewerRecord<AmmunitionCategories>(3016, 851);
                if (res1.CanDelta)
                {
                    StringContent httpContent = new StringContent("{}");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // As elsewhere, only the path separates this request from the other gated
                    // pulls.
                    var response = await client.PostAsync("api/Builder/GetWeaponTypes", httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                        var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                        pr.NextStep();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls wallet transaction history without the CanDelta gate. It first adds the row counts
        /// of both WalletTransactionHistory tables to the counters on mGlobalData, so each call
        /// raises those totals even if the request later fails.
        /// </summary>
        public async Task<bool> DeltaSyncWalletTransactionHistory(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta synchroniseren wallet transactie geschiedenis..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            var pr = new DatabaseProgressListener(progBar) { SetRange = false, MaxValue = 2, Msg = "" };

            try
            {
                // These reads are inside the try, unlike in DeltaSyncMemberChangedDate, so a
                // GetAll failure is printed and reported as true.
                var local_wths = mGlobalData.OfflineDb.GetAll<WalletTransactionHistory>();
                var wths = mGlobalData.DbConnection.GetAll<WalletTransactionHistory>();
                mGlobalData.LocalSyncCount += local_wths.Count;
                mGlobalData.ServerSyncCount += wths.Count;

                StringContent httpContent = new StringContent("{}");
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync("api/Builder/GetWalletsTransactionHistory", httpContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                    // This method calls no NextStep of its own after the apply.
                    var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data, pr);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls requirement types from the GetBuyRequirementTypes endpoint. The counters are
        /// raised first; after a successful apply the label switches and progress is set to 73. The
        /// method returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncRequirementTypes(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Delta-synchroniseren verplichting type..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);

            try
            {
                var local_mcds = mGlobalData.OfflineDb.GetAll<RequirementTypes>();
                var mcds = mGlobalData.DbConnection.GetAll<RequirementTypes>();
                // The counters are raised before the request, so a failed request still adds these
                // counts to the running totals.
                mGlobalData.LocalSyncCount += local_mcds.Count;
                mGlobalData.ServerSyncCount += mcds.Count;

                StringContent httpContent = new StringContent("{}");
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync("api/Builder/GetBuyRequirementTypes", httpContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                    // No listener is passed, so progress for this step comes only from
                    // UpdateSyncProgress.
                    var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data);

                    // The label changes only after a successful apply. A failed request leaves the
                    // earlier delta text showing.
                    titleLbl.Text = "Synchroniseren verplichting type..."; titleLbl.ForceLayout();
                    stateApplicationManager.UpdateSyncProgress(73);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Reconciles transactions by comparing the row counts of this table only, so totals left
        /// by earlier calls do not affect which branch runs.
        /// </summary>
        public async Task<bool> DeltaSyncTransactions(ProgressBar progBar, Label titleLbl)
        {
            // The counters are raised on every call, but the branch below compares only
            // local_trans.Count with trans.Count.
            titleLbl.Text = "Synchroniseren transacties..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);
            try
            {
                // Both full tables are loaded into memory. The id comparisons below scan one list
                // once for each element of the other.
                var local_trans = mGlobalData.OfflineDb.GetAll<Transactions>();
                var trans = mGlobalData.DbConnection.GetAll<Transactions>();
                mGlobalData.LocalSyncCount += local_trans.Count;
                mGlobalData.ServerSyncCount += trans.Count;

                // This branch runs when the server-side count is larger. It posts local-only
                // transactions, then server-only ones, both to SaveTransaction.
                if (local_trans.Count < trans.Count)
                {
                    // Example: OfflineDb ids {1, 2, 3, 4, 5} and DbConnection ids {1, 2, 3, 6, 7,
                    // 8, 9} give counts 5 < 7. deltrans = [4, 5] is posted, then fremc = [6, 7, 8,
                    // 9] is posted too. deltrans is posted even when it is empty, as a JSON [].
                    var deltrans = local_trans.Where(x => !trans.Any(p => p.Id == x.Id)).ToList();
                    StringContent httpContent = new StringContent(JsonConvert.SerializeObject(deltrans), System.Text.Encoding.UTF8, "application/json");
                    httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    // The HTTP status of each post is ignored. Only an exception stops the method,
                    // and the catch then prints it.
                    await client.PostAsync("api/Builder/SaveTransaction", httpContent);

                    var fremc = trans.Where(x => !local_trans.Any(p => p.Id == x.Id)).ToList();
                    if (fremc.Count > 0)
                    {
                        StringContent httpContent1 = new StringContent(JsonConvert.SerializeObject(fremc), System.Text.Encoding.UTF8, "application/json");
                        httpContent1.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        await client.PostAsync("api/Builder/SaveTransaction", httpContent1);
                    }
                    // The value 84 is reported only in this branch. The other branch and equal
                    // counts leave progress unchanged.
                    stateApplicationManager.UpdateSyncProgress(84);
                }
                else if (local_trans.Count > trans.Count)
                {
                    // Only local-only rows are sent in this branch. For example, local ids {1, 2,
                    // 3} against DbConnection ids {1, 2} send [3]. Equal counts skip both branches
                    // even when the ids differ, so {1, 2} against {1, 3} posts nothing.
                    var fremc = local_trans.Where(x => !trans.Any(p => p.Id == x.Id)).ToList();
                    if (fremc.Count > 0)
                    {
                        StringContent httpContent = new StringContent(JsonConvert.SerializeObject(fremc), System.Text.Encoding.UTF8, "application/json");
                        httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                        await client.PostAsync("api/Builder/SaveTransaction", httpContent);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
        /// <summary>
        /// Pulls transaction history from GetTransactionHistory without the CanDelta gate and
        /// raises both counters. After a successful apply it sets progress to 99. The method
        /// returns true on all paths.
        /// </summary>
        public async Task<bool> DeltaSyncTransactionHistory(ProgressBar progBar, Label titleLbl)
        {
            titleLbl.Text = "Synchroniserend transactie geschiedenis..."; titleLbl.ForceLayout();

            var client = new HttpClient();
            client.BaseAddress = new Uri(mGlobalData.Settings.ServerAddressWithPort);
            client.Timeout = new TimeSpan(1, 0, 0);

            try
            {
                var local_his = mGlobalData.OfflineDb.GetAll<TransactionHistory>();
                var his = mGlobalData.DbConnection.GetAll<TransactionHistory>();
                mGlobalData.LocalSyncCount += local_his.Count;
                mGlobalData.ServerSyncCount += his.Count;

                StringContent httpContent = new StringContent("{}");
                httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var response = await client.PostAsync("api/Builder/GetTransactionHistory", httpContent);
                if (response.IsSuccessStatusCode)
                {
                    var responseBody = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<ApiCall>(responseBody);
                    // No listener is passed, so the only progress report is the UpdateSyncProgress
                    // call that follows.
                    var result = data.Action.InvokeInstruction(LocalDatabase, data.Response.Data);

                    // The value 99 is sent only after a success status and an apply that returned.
                    // A failure leaves progress wherever earlier calls set it.
                    stateApplicationManager.UpdateSyncProgress(99);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                client.Dispose();
            }

            return true;
        }
    }
}
