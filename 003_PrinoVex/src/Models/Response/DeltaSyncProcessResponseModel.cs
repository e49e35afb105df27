/*
 * Pairs a message tuple, flagged for whether it goes to the user, with a request.
 */
using PrinoVex.Communication.Models;

namespace PrinoVex.Models.Response;

internal class DeltaSyncProcessResponseModel
{
    public (string Message, bool ToUser) TulpWaarde { get; set; }

    public ClientServerRequest ClientServerRequest { get; set; }
}
