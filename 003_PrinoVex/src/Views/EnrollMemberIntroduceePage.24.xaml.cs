/*
 * Reads the text that Azure image analysis recognised in an identity document image and traces
 * each line and word with its polygon and confidence. It then passes the long words to FillLabels.
 * If the text lacks "identiteitskaart", it first sets IdType to passport.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Enums;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Views
{
    public partial class EnrollMemberIntroduceePage : ContentPage
    {
        async Task OcrIdentiteitskaart(byte[] imageSource)
        {
            try
            {
                Trace.WriteLine($" Read:");
                foreach (var line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                    foreach (var word in line.Words)
                    {
                        Trace.WriteLine($"     Word: '{word.Text}', Bounding Polygon: [{string.Join(" ", word.BoundingPolygon)}], Confidence: {word.Confidence:#.####}");
                    }
                }

                // All line texts are joined and "<<" is collapsed to "<", then lowercased, for the
                // document-type check only.
                string values = string.Join(" ", result.Value.Read.Blocks.SelectMany(b => b.Lines.Select(c => c.Text))).Replace("<<", "<");
                values = values.ToLower();

                if (!values.Contains("identiteitskaart"))
                {
                    _PageViewModel.IdType = GlobalDefaults.eIdTypes.pasport;
                    // Words over 16 characters are kept unless characters 4 to 6 read "nld", and
                    // the length check keeps Substring in range. Words of equal length are ordered
                    // left to right by their first polygon point's X.
                    var words = result.Value.Read.Blocks.SelectMany(b => b.Lines.SelectMany(c => c.Words)).Where(a => a.Text.Length > 16 && a.Text.ToLower().Substring(4, 3) != "nld").OrderByDescending(c => c.Text.Length).ThenBy(d => d.BoundingPolygon.First().X);

                    await FillLabels(words);
                    return;
                }

                else
                {
                    // IdType stays unchanged here, and the word selection matches the passport
                    // branch.
                    var words = result.Value.Read.Blocks.SelectMany(b => b.Lines.SelectMany(c => c.Words)).Where(a => a.Text.Length > 16 && a.Text.ToLower().Substring(4, 3) != "nld").OrderByDescending(c => c.Text.Length).ThenBy(d => d.BoundingPolygon.First().X);

                    await FillLabels(words);
                }
            }
            catch (Exception x)
            {
            }
        }
    }
}
