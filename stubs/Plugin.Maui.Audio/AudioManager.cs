// Device stand-in for Plugin.Maui.Audio: there is no sound device here, so a player plays nothing;
// it keeps the sound it was given and counts how often it was asked to play it.
namespace Plugin.Maui.Audio;

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(Stream audioStream);
}

public interface IAudioPlayer : IDisposable
{
    void Play();
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    /// <summary>Every player this manager made, in order.</summary>
    public List<AudioPlayer> Players { get; } = new();

    public IAudioPlayer CreatePlayer(Stream audioStream)
    {
        var player = new AudioPlayer(audioStream);
        lock (Players)
            Players.Add(player);
        return player;
    }
}

public class AudioPlayer : IAudioPlayer
{
    internal AudioPlayer(Stream audioStream)
    {
        using var copy = new MemoryStream();
        audioStream.CopyTo(copy);
        Sound = copy.ToArray();
    }

    /// <summary>The sound the player was given.</summary>
    public byte[] Sound { get; }

    /// <summary>How often Play was called.</summary>
    public int PlayCount { get; private set; }

    public void Play() => PlayCount++;

    public void Dispose()
    {
    }
}
