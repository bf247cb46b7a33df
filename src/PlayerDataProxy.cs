/*
 * Holds the player's game count and reward total in a PureMVC proxy and broadcasts each change.
 */
using UnityEngine;
using PureMVC.Patterns;

/// <summary>
/// 玩家相关数据（认证与积分）的代理.
/// </summary>
public class PlayerDataProxy : Proxy {
    public new static string NAME = "PlayerData";
    
    /// <summary>
    /// 玩家数据.
    /// </summary>
    public PlayerDataModel PlayerData;

    public PlayerDataProxy(string name) : base(name, null)
    {
        PlayerData = new PlayerDataModel();
    }
    
    public void GetReward(int reward, string info)
    {
        PlayerData.PlayGameCount++;
        PlayerData.RewardTotal += reward;

        // The body is info with the reward appended as text: info "Score " and reward 5 give
        // "Score 5".
        SendNotification("update_player_data", info + reward);
    }

    public override void OnRegister()
    {
        Debug.Log("PlayerDataProxy OnRegister");
    }

    public override void OnRemove()
    {
        Debug.Log("PlayerDataProxy OnRemove");
    }
}
