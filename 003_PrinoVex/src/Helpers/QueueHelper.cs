/*
 * Reads mail messages from a named database queue, where each row holds them encrypted, and
 * unpacks them into a response object. GetFirstFromQueue and GetNextFromQueue fetch a row, treat
 * an ID of 0 as nothing found, and pass found rows to ProcessResponse. ProcessResponse parses the
 * row's Data as an encrypted payload and decrypts it. It then parses the result as a MailboxQueue,
 * and that queue's Data as a QueueEmailMessageModel. It sets success only when every step yields a
 * value. PurgeAllFromQueue passes straight through to the database and returns its integer result.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Send.Models;
using Microsoft.Extensions.Logging;
using Mollie.Api.Client;
using Newtonsoft.Json;

namespace PrinoVex.Helpers;

internal class QueueHelper
{
    public static async Task<GetFirstFromQueueResponse> GetFirstFromQueue(string queueName)
    {
        GetFirstFromQueueResponse response = new GetFirstFromQueueResponse();
        Database.Models.Queue queue = await App.Engine.Database.GetFirstFromQueue(queueName);
        response.source = queue;
        // An ID of 0 means the database returned no row, so only the debug log and a false success
        // follow.
        if (response.source.ID != 0)
        {
            return await ProcessResponse(response);
        }

        ILogger<QueueHelper> logger = App.Engine.LogFactory.CreateLogger<QueueHelper>();
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Nothing was available in the queue when requesting for GetFirstFromQueue from " + queueName);
        }

        response.success = false;
        return response;
    }

    public static async Task<int> PurgeAllFromQueue(string queueName)
    {
        return await App.Engine.Database.PurgeAllFromQueue(queueName);
    }

    /// <summary>
    /// Same flow as GetFirstFromQueue, except the database picks the row from both queueName and
    /// id, and nothing is logged when no row is found.
    /// </summary>
    public static async Task<GetFirstFromQueueResponse> GetNextFromQueue(string queueName, int id)
    {
        GetFirstFromQueueResponse response = new GetFirstFromQueueResponse();
        Database.Models.Queue queue = await App.Engine.Database.GetNextFromQueue(queueName, id);
        response.source = queue;
        if (response.source.ID != 0)
        {
            return await ProcessResponse(response);
        }

        response.success = false;
        return response;
    }

    public static async Task<GetFirstFromQueueResponse> ProcessResponse(GetFirstFromQueueResponse response)
    {
        ILogger<QueueHelper> logger = App.Engine.LogFactory.CreateLogger<QueueHelper>();
        // A null parse result, such as from the JSON text "null", returns failure and leaves the
        // row in the queue.
        EncryptionResponse encryptedData = JsonConvert.DeserializeObject<EncryptionResponse>(response.source.Data);
        if (encryptedData == null)
        {
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Failed to ProcessResponse. Encrypted data is null.");
            }

            response.success = false;
            return response;
        }

        DecryptionResponse decrypted = await App.Engine.DbSecurity.Decrypt(encryptedData, "<queue-encryption-key>");
        if (decrypted.Completed)
        {
            string data = decrypted.Data;
            // Falling back to an empty MailboxQueue sends a null parse into the blank-Data check
            // below, which removes the row.
            response.MailboxQueue = JsonConvert.DeserializeObject<MailboxQueue>(data) ?? new MailboxQueue();
            if (string.IsNullOrWhiteSpace(response.MailboxQueue.Data))
            {
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("No data in the mailboxqueue.");
                }

                await App.Engine.Database.RemoveFromQueue(response.source);
                response.success = false;
                return response;
            }

            QueueEmailMessageModel model = JsonConvert.DeserializeObject<QueueEmailMessageModel>(response.MailboxQueue.Data);
            // Unlike blank data or failed decryption, a null message model returns failure without
            // deleting the row.
            if (model == null)
            {
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("No message data (null)");
                }

                response.success = false;
                return response;
            }

            response.Message = model;
            response.success = true;
            return response;
        }

        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Failed to ProcessResponse. Decrypting failed.");
        }

        // A failed decryption also deletes the row before reporting failure.
        await App.Engine.Database.RemoveFromQueue(response.source);
        response.success = false;
        return response;
    }
}
