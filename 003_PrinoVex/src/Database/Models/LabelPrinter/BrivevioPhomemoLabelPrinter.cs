using System.Printing;
using Interop.bpac;
using Microsoft.Extensions.Logging;
namespace PrinoVex.Database.Models.LabelPrinter;
