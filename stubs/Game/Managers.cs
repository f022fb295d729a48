// Stand-in for the game's managers (global namespace, as the game names them): each sets its
// _current in Awake. Game is what the host calls: it starts the game and lets players join.
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager _current;
    public bool _isOpen;

    private void Awake() => _current = this;
}

public class HostConsole : MonoBehaviour
{
    public static HostConsole _current;
    public bool _isOpen;

    private void Awake() => _current = this;
}

public class TabMenu : MonoBehaviour
{
    public static TabMenu _current;
    public bool _isOpen;

    private void Awake() => _current = this;
}

public class CameraFunction : MonoBehaviour
{
    public static CameraFunction _current;
    public bool _unlockedCamera;

    private void Awake() => _current = this;
}

public class ProfileDataManager : MonoBehaviour
{
    public static ProfileDataManager _current;
    public int SelectedFileIndex;

    private void Awake() => _current = this;
}

public class GalmenixNetworkManager : MonoBehaviour
{
    public static GalmenixNetworkManager _current;
    public bool _soloMode;

    private void Awake() => _current = this;
}

public static class Game
{
    /// <summary>
    /// Makes the game's managers, with the selected save slot and whether the game is solo.
    /// </summary>
    public static void Start(int saveSlot, bool soloMode)
    {
        var managers = new GameObject("Managers");
        managers.AddComponent<SettingsManager>();
        managers.AddComponent<HostConsole>();
        managers.AddComponent<TabMenu>();
        managers.AddComponent<CameraFunction>();
        managers.AddComponent<ProfileDataManager>().SelectedFileIndex = saveSlot;
        managers.AddComponent<GalmenixNetworkManager>()._soloMode = soloMode;
    }

    /// <summary>
    /// A player joins: the local one becomes Player._mainPlayer. Leaving is Object.Destroy of its GameObject.
    /// </summary>
    public static Player Join(string nickname, string steamID, bool hasTail, bool local)
    {
        var gameObject = new GameObject(nickname);
        Player player = gameObject.AddComponent<Player>();
        player._nickname = nickname;
        player._steamID = steamID;
        if (local)
        {
            Player._mainPlayer = player;
        }
        player._pVisual = gameObject.AddComponent<PlayerVisual>();
        player._pVisual.hasTail = hasTail;
        return player;
    }
}
