using AppMain;

/// <summary>
/// Automatic expression mapping for VRM roles, the sibling of Live2DBSMapperUtility. A VRM model's
/// blend shapes are matched by name to the tracked expressions with the same keyword tables
/// (Others/Animoji.txt and Others/AniMojiRegex.txt), which fills mapList. VRM models have no fixed
/// parameter names, so the Live2D name-table step has no counterpart here.
/// </summary>
public class VRMBSMapperUtility
{
    public static void AutoMapperAnimoji(VRMRole role)
    {
        AutoMapperAnimoji(role.runtimeConfigInfo, role.vrm);
    }

    public static void AutoMapperAnimoji(RuntimeConfig config, string modelPath)
    {
        Live2DBSMapperUtility.AutoMapperWithKeyWords(config);
    }
}
