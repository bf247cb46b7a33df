/// <summary>
/// Where HoverMaskManager lines up a hover bar's buttons: the top or the bottom row ("Botoom" is
/// the spelling the callers use), aligned left, centre or right.
/// </summary>
public enum HoverLayout
{
    TopLeft,
    TopCenter,
    TopRight,
    BotoomLeft,
    BotoomCenter,
    BotoomRight,
}

/// <summary>
/// What a hover button does. The name is also the icon's name under Resources UI/Others/HoverIcon/.
/// </summary>
public enum ActionType
{
    Delete,
    Animoji,
    Edit,
}
