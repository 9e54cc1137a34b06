// Stands in for the remote-config (LiveTune) service: experiments start at once and carry no remote settings.
public class UnityServiceLiveTuneManager
{
    public static UnityServiceLiveTuneManager Instance { get; } = new UnityServiceLiveTuneManager();

    /// <summary>True from StartExperiment until EndExperiment.</summary>
    public bool IsReady { get; private set; }

    public void StartExperiment(string name)
    {
        IsReady = true;
    }

    /// <summary>There are no remote settings, so the game keeps its own values.</summary>
    public void ApplySettings()
    {
    }

    public void EndExperiment()
    {
        IsReady = false;
    }
}
