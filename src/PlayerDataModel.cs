/// <summary>
/// Counters for one player. PlayerDataProxy.GetReward raises both.
/// </summary>
public class PlayerDataModel
{
    /// <summary>
    /// 已玩游戏数.
    /// </summary>
    public int PlayGameCount { get; set; }

    /// <summary>
    /// 累计得分.
    /// </summary>
    public int RewardTotal { get; set; }
}
