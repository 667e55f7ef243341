/*
 * Declares plain data holders for server replies and user records, with public fields and no
 * logic. PushRespondData nests a UserInfo, and GetUserSaveGamesRespond extends BaseRespondData
 * with a list of UserSaveGameData entries.
 */
using common.Network;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
internal class QRcodeUrlRespondData
{
    public string ticket;
    public int expire_seconds;
    public string url;
}
internal class PushRespondData
{
    public string state;
    public int saveTime;
    public UserInfo user;
}
public class BuyTimeRespondData
{
    public int errorCode;
    public string machineId;
    public string openId;
    public int gameTime;
}
public class CostTimeRespondData
{
    public int errorCode;
    public int remainsTime;
}
public class UserInfo
{
    public string headimgurl;
    public string nickname;
    public string openid;
    public int saveTime;
}
public class AdultVerifyRespondData
{
    public int state;
    public string isOpen;
}
public class BaseRespondData
{
    public int status;
    public string msg;
    public string ok;
}
/// <summary>
/// Inherits status, msg and ok from BaseRespondData; data stays null unless it is assigned.
/// </summary>
public class GetUserSaveGamesRespond : BaseRespondData
{
    /// <summary>
    /// 返回的云存档数据
    /// </summary>
    public List<UserSaveGameData> data;
}
/// <summary>
/// 云存档数据
/// </summary>
public class UserSaveGameData
{
    public string openId;
    public string gameId;
    public string saveName;
}
