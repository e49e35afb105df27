using Microsoft.Extensions.Logging;
namespace PrinoVex.Database.Models.LabelPrinter;
