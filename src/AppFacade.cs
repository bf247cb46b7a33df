using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

/// <summary>
/// The program's facade: once made it is also what Facade.Instance returns (all facades share
/// one model, view and controller).
/// </summary>
public class AppFacade : Facade
{
    public const string STARTUP = "startup";

    public new static IFacade Instance
    {
        get
        {
            if (!(m_instance is AppFacade))
            {
                new AppFacade();
            }
            return m_instance;
        }
    }
}

/// <summary>
/// Starts the UI: makes the facade, registers the player data, runs StartUpCommand (which loads
/// the data and builds the panels) and shows the window.
/// </summary>
public class App
{
    public static void Launcher()
    {
        IFacade facade = AppFacade.Instance;
        facade.RegisterProxy(new PlayerDataProxy(PlayerDataProxy.NAME));
        facade.RegisterCommand(AppFacade.STARTUP, typeof(StartUpCommand));
        facade.SendNotification(AppFacade.STARTUP);

        // The panels are created hidden: show the root, the top bar, the side menu, then the window.
        foreach (string name in new[] { UIRootMediator.NAME, PanelTopMediator.NAME, PanelLeftMediator.NAME })
        {
            ((GameObject)facade.RetrieveMediator(name).ViewComponent).SetActive(true);
        }
        facade.SendNotification("show_window", true);
    }
}
