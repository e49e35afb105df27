using System.Net.Mail;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Input;
using Syncfusion.Maui.Picker;

namespace PrinoVex.Database;

public partial class DatabaseEngine {

	/* Public */

	/* Private */

}
