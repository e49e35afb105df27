/*
 * Declares WeaponsChanged, a parameterless delegate type returning nothing, inside the partial
 * DatabaseEngine class.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    public delegate void WeaponsChanged();

}
