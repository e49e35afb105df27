/*
 * Declares an internal, non-partial class that has no fields, constructors or methods.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Shared.Helpers;
using PrinoVex.Utils;
using PrinoVex.Database.Models;
using PrinoVex.Database.Repositories.Interfaces;
using Microsoft.Extensions.Options;

namespace PrinoVex.Communication;

internal class DeltaSyncServer
{
}
