namespace PrinoVex.Helpers;

/// <summary>
/// Prints a PDF file by handing it to the device's own viewer, whose print command prints it.
/// </summary>
public class PrintHelper
{
    public async Task Print(Stream? stream, string filePath, object? window)
    {
        await Launcher.Default.OpenAsync(new OpenFileRequest(Path.GetFileName(filePath), new ReadOnlyFile(filePath, "application/pdf")));
    }
}
