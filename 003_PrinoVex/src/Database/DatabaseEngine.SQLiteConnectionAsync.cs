using System;
using System.Net.Mail;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml.Input;
using Syncfusion.Maui.Picker;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable {

	/* Public */

	/* Private */

}
