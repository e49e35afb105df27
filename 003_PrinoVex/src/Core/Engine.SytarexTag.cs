/*
 * Assembles a label print job for one tag result by loading its member record and tag type through
 * the engine's database, converting each to its print model, and passing the result to the label
 * printer with the cached printer details.
 */
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.SYTAREX;
using PrinoVex.SYTAREX.Models;
using PrinoVex.Models;
using PrinoVex.Printers;
using PrinoVex.Printers.Models;
using NewRelic.MAUI.Plugin;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace PrinoVex.Core
{
    internal partial class Engine
    {
        public async Task PrintSytarexTag(SytarexResults sytarexResult)
        {
            PrintLabelData data = new PrintLabelData();
            data.SytarexResult = sytarexResult;

            ShooterDataModel shooterModel = await App.Engine.Database.GetMemberDataByMemberGuid(sytarexResult.MemberRowGuid);
            MemberData memberModel = await MemberData.Create(shooterModel);
            data.MemberData = memberModel;

            SytarexTypeModel sytarexType = await SytarexTypeModel.FromSytarexTypeAsync(await App.Engine.Database.GetSytarexTypesByRowGuid(sytarexResult.SytarexTypeRowGuid));
            data.SytarexType = sytarexType;

            // Without a label printer, the database lookups still run, but the method returns
            // silently without printing or raising an error.
            if (_LabelPrinter != null)
                await _LabelPrinter.Print(data, _CachedPrinterDetails);
        }
    }
}
