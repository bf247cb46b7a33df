namespace AppMain
{
    /// <summary>
    /// The kind of the active role. The int value is what SceneCache.roleType stores: -1 for no
    /// role, then 0 to 3 in the order of the role tabs.
    /// </summary>
    public enum RoleType
    {
        Null = -1,
        None = Null,
        Default = 0,
        Custom = 1,
        CustomRole = Custom,
        Live2D = 2,
        VRM = 3
    }

    /// <summary>
    /// The role tab, stored as SceneCache.tabIndex.
    /// </summary>
    public enum TabIndex
    {
        Tab_Default = 0,
        Tab_Custom = 1,
        Tab_Live2D = 2,
        Tab_VRM = 3
    }

    /// <summary>
    /// Where an expression comes from; the name is stored in Expression.type.
    /// </summary>
    public enum ExpressionType
    {
        Default,
        Record,
        Create
    }

    /// <summary>
    /// Which tracking values an ExpExpansion reads: Normal the expressions, Expand the extend_exps.
    /// </summary>
    public enum ExpType
    {
        Normal,
        Expand
    }

    /// <summary>
    /// A built-in background or one the user added; the name is stored in Scene.type.
    /// </summary>
    public enum SceneType
    {
        Prefab,
        Custom
    }

    /// <summary>
    /// What a hotkey plays; the name is stored in ModelHotKey.type.
    /// </summary>
    public enum HotKeyType
    {
        Action,
        L2dAction,
        Expression
    }

    /// <summary>
    /// The modifier key of the hotkeys; the name is stored in HotKeySet.mainKey.
    /// </summary>
    public enum MainKeyType
    {
        Alt,
        Ctrl,
        Shift,
        Enter,
        Space,
        None
    }
}
