namespace PrinoVex.Services;

/// <summary>
/// Writes a file the program made and opens it in the app the device has for its type.
/// </summary>
public class SaveService
{
    public void SaveAndView(string filename, string contentType, MemoryStream stream)
    {
        File.WriteAllBytes(filename, stream.ToArray());
        // Opening is left to the device; where it has no app for the file, the file stays saved.
        _ = Launcher.OpenAsync(new OpenFileRequest(Path.GetFileName(filename), new ReadOnlyFile(filename, contentType)));
    }
}
