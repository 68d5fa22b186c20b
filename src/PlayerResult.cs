/// <summary>
/// Holds one player's race outcome, passed from SonicManager's result list to each UIPlayerResult
/// row.
/// </summary>
public struct PlayerResult
{
    public string name;
    public float time;
    public bool hasFinished;
    public bool isLocalPlayer;

    public PlayerResult(string pName, float pTime, bool pHasFinished, bool pIsLocalPlayer)
    {
        name = pName;
        time = pTime;
        hasFinished = pHasFinished;
        isLocalPlayer = pIsLocalPlayer;
    }
}
