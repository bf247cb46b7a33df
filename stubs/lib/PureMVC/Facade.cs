// Stand-in for the PureMVC framework's Facade, Mediator, Notification, Observer and its Model/View/Controller
// core (namespaces PureMVC.Patterns and PureMVC.Core), the parts src/PureMVC does not carry.
using System;
using System.Collections.Generic;
using PureMVC.Core;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
    public class Notification : INotification
    {
        public Notification(string name, object body = null, string type = null)
        {
            Name = name;
            Body = body;
            Type = type;
        }

        public string Name { get; private set; }
        public object Body { get; set; }
        public string Type { get; set; }

        public override string ToString()
        {
            return "Notification Name: " + Name + "\nBody:" + (Body == null ? "null" : Body.ToString()) + "\nType:" + (Type ?? "null");
        }
    }

    public class Observer : IObserver
    {
        private readonly Action<INotification> m_notifyMethod;

        public Observer(Action<INotification> notifyMethod, object notifyContext)
        {
            m_notifyMethod = notifyMethod;
            NotifyContext = notifyContext;
        }

        public object NotifyContext { get; private set; }

        public void NotifyObserver(INotification notification)
        {
            m_notifyMethod(notification);
        }

        public bool CompareNotifyContext(object obj)
        {
            return ReferenceEquals(NotifyContext, obj);
        }
    }

    public class Mediator : Notifier, IMediator, INotifier
    {
        public const string NAME = "Mediator";
        protected string m_mediatorName;
        protected object m_viewComponent;

        public Mediator() : this(NAME, null) { }

        public Mediator(string mediatorName) : this(mediatorName, null) { }

        public Mediator(string mediatorName, object viewComponent)
        {
            m_mediatorName = mediatorName ?? NAME;
            m_viewComponent = viewComponent;
        }

        public virtual string MediatorName { get { return m_mediatorName; } }

        public virtual object ViewComponent
        {
            get { return m_viewComponent; }
            set { m_viewComponent = value; }
        }

        public virtual IList<string> ListNotificationInterests()
        {
            return new List<string>();
        }

        // The base mediator handles nothing; subclasses override this for their interests.
        public virtual void HandleNotification(INotification notification) { }

        public virtual void OnRegister() { }

        public virtual void OnRemove() { }
    }

    /// <summary>
    /// The single entry point. Every Facade object works on the same Model/View/Controller singletons, and the
    /// newest constructed Facade (e.g. a project subclass) becomes Instance; without one, Instance creates a
    /// plain Facade on first use.
    /// </summary>
    public class Facade : IFacade
    {
        protected static volatile IFacade m_instance;
        protected static readonly object m_staticSyncRoot = new object();
        protected Model m_model;
        protected View m_view;
        protected Controller m_controller;

        protected Facade()
        {
            m_instance = this;
            InitializeFacade();
        }

        public static IFacade Instance
        {
            get
            {
                if (m_instance == null)
                {
                    lock (m_staticSyncRoot)
                    {
                        if (m_instance == null) new Facade();
                    }
                }
                return m_instance;
            }
        }

        protected virtual void InitializeFacade()
        {
            InitializeModel();
            InitializeController();
            InitializeView();
        }

        protected virtual void InitializeModel() { if (m_model == null) m_model = Model.Instance; }
        protected virtual void InitializeController() { if (m_controller == null) m_controller = Controller.Instance; }
        protected virtual void InitializeView() { if (m_view == null) m_view = View.Instance; }

        public void RegisterProxy(IProxy proxy) { m_model.RegisterProxy(proxy); }
        public IProxy RetrieveProxy(string proxyName) { return m_model.RetrieveProxy(proxyName); }
        public IProxy RemoveProxy(string proxyName) { return m_model.RemoveProxy(proxyName); }
        public bool HasProxy(string proxyName) { return m_model.HasProxy(proxyName); }

        public void RegisterCommand(string notificationName, Type commandType) { m_controller.RegisterCommand(notificationName, commandType); }
        public void RemoveCommand(string notificationName) { m_controller.RemoveCommand(notificationName); }
        public bool HasCommand(string notificationName) { return m_controller.HasCommand(notificationName); }

        public void RegisterMediator(IMediator mediator) { m_view.RegisterMediator(mediator); }
        public IMediator RetrieveMediator(string mediatorName) { return m_view.RetrieveMediator(mediatorName); }
        public IMediator RemoveMediator(string mediatorName) { return m_view.RemoveMediator(mediatorName); }
        public bool HasMediator(string mediatorName) { return m_view.HasMediator(mediatorName); }

        public virtual void SendNotification(string notificationName) { NotifyObservers(new Notification(notificationName)); }
        public virtual void SendNotification(string notificationName, object body) { NotifyObservers(new Notification(notificationName, body)); }
        public virtual void SendNotification(string notificationName, object body, string type) { NotifyObservers(new Notification(notificationName, body, type)); }

        public void NotifyObservers(INotification notification) { m_view.NotifyObservers(notification); }
    }
}

namespace PureMVC.Core
{
    using PureMVC.Patterns;

    public class Model
    {
        public static readonly Model Instance = new Model();
        private readonly Dictionary<string, IProxy> m_proxyMap = new Dictionary<string, IProxy>();

        public void RegisterProxy(IProxy proxy)
        {
            lock (m_proxyMap) m_proxyMap[proxy.ProxyName] = proxy;
            proxy.OnRegister();
        }

        public IProxy RetrieveProxy(string proxyName)
        {
            lock (m_proxyMap) return proxyName != null && m_proxyMap.TryGetValue(proxyName, out var p) ? p : null;
        }

        public bool HasProxy(string proxyName)
        {
            return RetrieveProxy(proxyName) != null;
        }

        public IProxy RemoveProxy(string proxyName)
        {
            IProxy proxy = RetrieveProxy(proxyName);
            if (proxy == null) return null;
            lock (m_proxyMap) m_proxyMap.Remove(proxyName);
            proxy.OnRemove();
            return proxy;
        }
    }

    public class View
    {
        public static readonly View Instance = new View();
        private readonly Dictionary<string, IMediator> m_mediatorMap = new Dictionary<string, IMediator>();
        private readonly Dictionary<string, List<IObserver>> m_observerMap = new Dictionary<string, List<IObserver>>();

        public void RegisterObserver(string notificationName, IObserver observer)
        {
            lock (m_observerMap)
            {
                if (!m_observerMap.TryGetValue(notificationName, out var list))
                    m_observerMap[notificationName] = list = new List<IObserver>();
                list.Add(observer);
            }
        }

        public void RemoveObserver(string notificationName, object notifyContext)
        {
            lock (m_observerMap)
            {
                if (!m_observerMap.TryGetValue(notificationName, out var list)) return;
                // Every observer with this context is dropped, while PureMVC's View removes only
                // the first match; the result is the same while a context registers at most once
                // per name.
                list.RemoveAll(o => o.CompareNotifyContext(notifyContext));
                if (list.Count == 0) m_observerMap.Remove(notificationName);
            }
        }

        /// <summary>Observers run in registration order over a copy, so handlers may register, remove or send.</summary>
        public void NotifyObservers(INotification notification)
        {
            IObserver[] observers;
            lock (m_observerMap)
            {
                if (!m_observerMap.TryGetValue(notification.Name, out var list)) return;
                observers = list.ToArray();
            }
            foreach (IObserver observer in observers)
                observer.NotifyObserver(notification);
        }

        public void RegisterMediator(IMediator mediator)
        {
            lock (m_mediatorMap)
            {
                if (m_mediatorMap.ContainsKey(mediator.MediatorName)) return;
                m_mediatorMap[mediator.MediatorName] = mediator;
            }
            IList<string> interests = mediator.ListNotificationInterests();
            if (interests != null)
            {
                IObserver observer = new Observer(mediator.HandleNotification, mediator);
                foreach (string name in interests)
                    RegisterObserver(name, observer);
            }
            mediator.OnRegister();
        }

        public IMediator RetrieveMediator(string mediatorName)
        {
            lock (m_mediatorMap) return mediatorName != null && m_mediatorMap.TryGetValue(mediatorName, out var m) ? m : null;
        }

        public bool HasMediator(string mediatorName)
        {
            return RetrieveMediator(mediatorName) != null;
        }

        public IMediator RemoveMediator(string mediatorName)
        {
            IMediator mediator = RetrieveMediator(mediatorName);
            if (mediator == null) return null;
            IList<string> interests = mediator.ListNotificationInterests();
            if (interests != null)
            {
                foreach (string name in interests)
                    RemoveObserver(name, mediator);
            }
            lock (m_mediatorMap) m_mediatorMap.Remove(mediatorName);
            mediator.OnRemove();
            return mediator;
        }
    }

    /// <summary>Maps notification names to command types; each notification runs a new instance.</summary>
    public class Controller
    {
        public static readonly Controller Instance = new Controller();
        private readonly Dictionary<string, Type> m_commandMap = new Dictionary<string, Type>();

        public void ExecuteCommand(INotification note)
        {
            Type commandType;
            lock (m_commandMap)
            {
                if (!m_commandMap.TryGetValue(note.Name, out commandType)) return;
            }
            // A registered type that is not an ICommand throws InvalidCastException here, while
            // PureMVC's Controller creates it and then skips it.
            ICommand command = (ICommand)Activator.CreateInstance(commandType);
            command.Execute(note);
        }

        public void RegisterCommand(string notificationName, Type commandType)
        {
            bool isNew;
            lock (m_commandMap)
            {
                isNew = !m_commandMap.ContainsKey(notificationName);
                m_commandMap[notificationName] = commandType;
            }
            if (isNew) View.Instance.RegisterObserver(notificationName, new Observer(ExecuteCommand, this));
        }

        public bool HasCommand(string notificationName)
        {
            lock (m_commandMap) return m_commandMap.ContainsKey(notificationName);
        }

        public void RemoveCommand(string notificationName)
        {
            lock (m_commandMap)
            {
                if (!m_commandMap.Remove(notificationName)) return;
            }
            View.Instance.RemoveObserver(notificationName, this);
        }
    }
}
