using System.Globalization;
using PrinoVex.Converters;

namespace PrinoVex.Tests;

public class ConverterTests
{
    [Fact]
    public void BoolToYesNo_ShowsDutchLabels_AndNaForOtherValues()
    {
        var converter = new BoolToYesNoConverter();
        Assert.Equal("Ja", converter.Convert(true, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("Nee", converter.Convert(false, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("n/a", converter.Convert("x", typeof(string), null, CultureInfo.InvariantCulture));
    }
}
