using UnityEngine;

public class ServerInfo {

    public int serverId;
    public string serverName;
    public string playerName;
    public int sex;
    public ServerState state;

    /// <summary>
    /// 设置区服信息
    /// </summary>
    /// <param name="_serverId"></param>
    /// <param name="_serverName"></param>
    /// <param name="_state"></param>
    public void SetServerInfo(int _serverId, string _serverName, ServerState _state)
    {
        serverId = _serverId;
        serverName = _serverName;
        state = _state;
        // Setting server info clears the player name but leaves sex unchanged.
        playerName = string.Empty;
    }

    /// <summary>
    /// 设置角色名称
    /// </summary>
    /// <param name="_playerName"></param>
    public void SetPlayerName(string _playerName)
    {
        playerName = _playerName;
    }

    /// <summary>
    /// 设置角色性别
    /// </summary>
    /// <param name="_sex"></param>
    public void SetPlayerSex(int _sex)
    {
        // Stored as given, with no range check.
        sex = _sex;
    }
}
