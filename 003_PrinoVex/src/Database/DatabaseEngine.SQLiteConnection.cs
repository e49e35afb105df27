using System;
using System.Net.Mail;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable {

	/* Public */

	/* Private */

}
