using PrinoVex.Database.Models;
using System;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
    }
}
