// Stand-in for the Composite UI Application Block (CAB: Microsoft.Practices.CompositeUI and
// Microsoft.Practices.ObjectBuilder), which no package registry serves. Written from the module's
// callers: work items with their items, services, smart parts, child work items, workspaces, UI
// extension sites, commands and event topics, and a builder that injects by the attributes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.ObjectBuilder
{
    /// <summary>Marks the constructor the builder calls.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class InjectionConstructorAttribute : Attribute { }

    /// <summary>A property or parameter that gets a newly built object.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class CreateNewAttribute : Attribute { }
}

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>A property or parameter that gets a service of its work item (or the work item).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public class ServiceDependencyAttribute : Attribute { }

    /// <summary>Base of a module: the shell builds it and calls Load.</summary>
    public abstract class ModuleInit
    {
        public virtual void Load() { AddServices(); }
        public virtual void AddServices() { }
    }

    public class WorkItem
    {
        private readonly EventTopicCollection _eventTopics = new EventTopicCollection();

        public WorkItem()
        {
            Items = new ItemCollection(this);
            Services = new ServiceCollection(this);
            SmartParts = new SmartPartCollection(this);
            WorkItems = new WorkItemCollection(this);
            Workspaces = new WorkspaceCollection(this);
            UIExtensionSites = new UIExtensionSiteCollection(this);
            Commands = new CommandCollection(this);
        }

        public string ID { get; internal set; }
        public WorkItem Parent { get; internal set; }
        public WorkItem RootWorkItem { get { return Parent == null ? this : Parent.RootWorkItem; } }
        public ItemCollection Items { get; private set; }
        public ServiceCollection Services { get; private set; }
        public SmartPartCollection SmartParts { get; private set; }
        public WorkItemCollection WorkItems { get; private set; }
        public WorkspaceCollection Workspaces { get; private set; }
        public UIExtensionSiteCollection UIExtensionSites { get; private set; }
        public CommandCollection Commands { get; private set; }
        /// <summary>Topics are shared by the whole tree of work items.</summary>
        public EventTopicCollection EventTopics { get { return RootWorkItem._eventTopics; } }

        /// <summary>Called once the work item has its parent and has been built up.</summary>
        protected internal virtual void OnBuiltUp() { }

        /// <summary>The first value under that key in this work item or its parents, else the default.</summary>
        internal TValue FindInChain<TKey, TValue>(Func<WorkItem, Dictionary<TKey, TValue>> entries, TKey key)
        {
            for (WorkItem owner = this; owner != null; owner = owner.Parent)
            {
                TValue value;
                if (entries(owner).TryGetValue(key, out value))
                    return value;
            }
            return default(TValue);
        }
    }

    /// <summary>Builds objects: the injection constructor, dependencies and the attributed members.</summary>
    internal static class Builder
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        public static object Create(Type type, WorkItem workItem)
        {
            ConstructorInfo[] ctors = type.GetConstructors();
            ConstructorInfo ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), false))
                                   ?? ctors.OrderBy(c => c.GetParameters().Length).First();
            object[] args = ctor.GetParameters()
                .Select(p => p.IsDefined(typeof(CreateNewAttribute), false)
                    ? workItem.Items.AddNew(p.ParameterType)
                    : workItem.Services.Get(p.ParameterType, true))
                .ToArray();
            object built = ctor.Invoke(args);
            BuildUp(built, workItem);
            return built;
        }

        public static void BuildUp(object target, WorkItem workItem)
        {
            Type type = target.GetType();
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.IsDefined(typeof(ServiceDependencyAttribute), true))
                    property.SetValue(target, workItem.Services.Get(property.PropertyType, true), null);
                else if (property.IsDefined(typeof(CreateNewAttribute), true))
                    property.SetValue(target, workItem.Items.AddNew(property.PropertyType), null);
            }
            foreach (MethodInfo method in type.GetMethods(Members))
            {
                foreach (EventSubscriptionAttribute subscription in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    workItem.EventTopics[subscription.Topic].AddSubscription(target, method, subscription.Thread);
                foreach (CommandHandlerAttribute handler in method.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                    workItem.Commands[handler.CommandName].ExecuteAction +=
                        (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), target, method);
            }
            foreach (EventInfo publishedEvent in type.GetEvents(Members))
            {
                foreach (EventPublicationAttribute publication in publishedEvent.GetCustomAttributes(typeof(EventPublicationAttribute), true))
                {
                    EventTopic topic = workItem.EventTopics[publication.Topic];
                    PublicationScope scope = publication.Scope;
                    Action<object, EventArgs> publish = (sender, e) => topic.Fire(sender, e, workItem, scope);
                    publishedEvent.AddEventHandler(target, Delegate.CreateDelegate(publishedEvent.EventHandlerType, publish.Target, publish.Method));
                }
            }
        }

        public static void TearDown(object target, WorkItem workItem)
        {
            workItem.EventTopics.RemoveSubscriber(target);
            workItem.Commands.RemoveHandlers(target);
        }
    }

    public class ItemCollection
    {
        private readonly WorkItem _workItem;
        private readonly List<object> _items = new List<object>();

        internal ItemCollection(WorkItem workItem) { _workItem = workItem; }

        public int Count { get { return _items.Count; } }
        public bool Contains(object item) { return _items.Contains(item); }

        /// <summary>Adds an existing object and wires its attributed members.</summary>
        public void Add(object item)
        {
            _items.Add(item);
            Builder.BuildUp(item, _workItem);
        }

        internal void AddBuilt(object item) { _items.Add(item); }

        public T AddNew<T>() { return (T)AddNew(typeof(T)); }

        public object AddNew(Type type)
        {
            object item = Builder.Create(type, _workItem);
            _items.Add(item);
            return item;
        }

        public void Remove(object item)
        {
            if (_items.Remove(item))
                Builder.TearDown(item, _workItem);
        }
    }

    public class ServiceCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem workItem) { _workItem = workItem; }

        public void Add<TService>(TService service) { Add(typeof(TService), service); }
        public void Add(Type registerAs, object service) { _services[registerAs] = service; }

        /// <summary>Builds the service in this work item and registers it under TRegisterAs.</summary>
        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            var service = (TService)Builder.Create(typeof(TService), _workItem);
            Add(typeof(TRegisterAs), service);
            _workItem.Items.AddBuilt(service);
            return service;
        }

        public TService Get<TService>() { return (TService)Get(typeof(TService), false); }
        public TService Get<TService>(bool ensureExists) { return (TService)Get(typeof(TService), ensureExists); }

        /// <summary>Looks in this work item, then in its parents; WorkItem itself resolves to the owner.</summary>
        public object Get(Type type, bool ensureExists)
        {
            if (type.IsInstanceOfType(_workItem) && type.IsAssignableFrom(typeof(WorkItem)))
                return _workItem;
            object service = _workItem.FindInChain(w => w.Services._services, type);
            if (service != null)
                return service;
            if (ensureExists)
                throw new ServiceMissingException(type);
            return null;
        }
    }

    public class WorkItemCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, WorkItem> _children = new Dictionary<string, WorkItem>();

        internal WorkItemCollection(WorkItem workItem) { _workItem = workItem; }

        /// <summary>The child with that id, or null.</summary>
        public WorkItem this[string id]
        {
            get { WorkItem child; return _children.TryGetValue(id, out child) ? child : null; }
        }

        public T AddNew<T>(string id) where T : WorkItem, new()
        {
            var child = new T { ID = id, Parent = _workItem };
            _children.Add(id, child);
            Builder.BuildUp(child, _workItem);
            child.OnBuiltUp();
            return child;
        }
    }

    public class SmartPartCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, object> _smartParts = new Dictionary<string, object>();

        internal SmartPartCollection(WorkItem workItem) { _workItem = workItem; }

        public bool Contains(string id) { return _smartParts.ContainsKey(id); }
        public T Get<T>(string id) { return (T)_smartParts[id]; }

        public T AddNew<T>(string id)
        {
            var smartPart = (T)Builder.Create(typeof(T), _workItem);
            _smartParts.Add(id, smartPart);
            _workItem.Items.AddBuilt(smartPart);
            return smartPart;
        }
    }

    public class WorkspaceCollection : IEnumerable<IWorkspace>
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, IWorkspace> _workspaces = new Dictionary<string, IWorkspace>();

        internal WorkspaceCollection(WorkItem workItem) { _workItem = workItem; }

        /// <summary>The workspace of that name here or in a parent, or null.</summary>
        public IWorkspace this[string name]
        {
            get { return _workItem.FindInChain(w => w.Workspaces._workspaces, name); }
        }

        public void Add(IWorkspace workspace, string name) { _workspaces.Add(name, workspace); }

        /// <summary>The workspaces of this work item and its parents.</summary>
        public IEnumerator<IWorkspace> GetEnumerator()
        {
            for (WorkItem owner = _workItem; owner != null; owner = owner.Parent)
                foreach (IWorkspace workspace in owner.Workspaces._workspaces.Values)
                    yield return workspace;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A place that UI elements are added to; what it holds decides how.</summary>
    public class UIExtensionSite
    {
        private readonly IUIElementAdapter _adapter;

        internal UIExtensionSite(IUIElementAdapter adapter) { _adapter = adapter; }

        public TElement Add<TElement>(TElement element)
        {
            _adapter.Add(element);
            return element;
        }
    }

    public class UIExtensionSiteCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem workItem) { _workItem = workItem; }

        public UIExtensionSite this[string name]
        {
            get
            {
                UIExtensionSite site = Find(name);
                if (site == null)
                    throw new KeyNotFoundException("No UI extension site named " + name);
                return site;
            }
        }

        public bool Contains(string name) { return Find(name) != null; }

        /// <summary>The element must be an IUIElementAdapter: it takes what is added to the site.</summary>
        public void RegisterSite(string name, object uiElement)
        {
            // This stub throws unless the element is its own adapter, unlike CAB, which finds an
            // adapter for the element through its registered adapter factories.
            var adapter = uiElement as IUIElementAdapter;
            if (adapter == null)
                throw new ArgumentException("No adapter for " + uiElement.GetType().Name, "uiElement");
            _sites.Add(name, new UIExtensionSite(adapter));
        }

        private UIExtensionSite Find(string name)
        {
            return _workItem.FindInChain(w => w.UIExtensionSites._sites, name);
        }
    }
}

namespace Microsoft.Practices.CompositeUI.UIElements
{
    /// <summary>What a UI extension site adds its elements to.</summary>
    public interface IUIElementAdapter
    {
        object Add(object uiElement);
    }
}

namespace Microsoft.Practices.CompositeUI.Services
{
    /// <summary>Thrown by Services.Get(type, true) when no work item in the chain has the service.</summary>
    public class ServiceMissingException : Exception
    {
        public ServiceMissingException(Type type) : base("Service missing: " + type.FullName) { }
    }
}

namespace Microsoft.Practices.CompositeUI.Utility
{
    public class DataEventArgs<TData> : EventArgs
    {
        public DataEventArgs(TData data) { Data = data; }
        public TData Data { get; private set; }
    }
}

namespace Microsoft.Practices.CompositeUI.Commands
{
    public enum CommandStatus { Enabled, Disabled, Unavailable }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName) { CommandName = commandName; }
        public string CommandName { get; private set; }
    }

    public class Command
    {
        private readonly List<object> _invokers = new List<object>();
        private CommandStatus _status = CommandStatus.Enabled;

        public Command(string name) { Name = name; }

        public string Name { get; private set; }
        public event EventHandler ExecuteAction;

        /// <summary>Every invoker follows the status through its Enabled property.</summary>
        public CommandStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                foreach (object invoker in _invokers)
                    SetEnabled(invoker);
            }
        }

        /// <summary>The invoker's event executes the command.</summary>
        public void AddInvoker(object invoker, string eventName)
        {
            EventInfo invokerEvent = invoker.GetType().GetEvent(eventName);
            MethodInfo onInvoked = typeof(Command).GetMethod("OnInvoked", BindingFlags.NonPublic | BindingFlags.Instance);
            invokerEvent.AddEventHandler(invoker, Delegate.CreateDelegate(invokerEvent.EventHandlerType, this, onInvoked));
            _invokers.Add(invoker);
            SetEnabled(invoker);
        }

        public void Execute()
        {
            if (_status == CommandStatus.Enabled && ExecuteAction != null)
                ExecuteAction(this, EventArgs.Empty);
        }

        internal void RemoveHandlers(object target)
        {
            if (ExecuteAction == null) return;
            foreach (Delegate handler in ExecuteAction.GetInvocationList())
                if (handler.Target == target)
                    ExecuteAction -= (EventHandler)handler;
        }

        private void OnInvoked(object sender, EventArgs e) { Execute(); }

        private void SetEnabled(object invoker)
        {
            // In this stub the status only sets Enabled, so Unavailable leaves an invoker visible
            // and merely disabled. CAB's invoker adapters also hide the invoker when the command
            // is Unavailable.
            PropertyInfo enabled = invoker.GetType().GetProperty("Enabled");
            if (enabled != null)
                enabled.SetValue(invoker, _status == CommandStatus.Enabled, null);
        }
    }

    public class CommandCollection
    {
        private readonly WorkItem _workItem;
        private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();

        internal CommandCollection(WorkItem workItem) { _workItem = workItem; }

        /// <summary>The command of that name here or in a parent; a new one here when there is none.</summary>
        public Command this[string name]
        {
            get
            {
                Command command = _workItem.FindInChain(w => w.Commands._commands, name);
                if (command == null)
                    _commands.Add(name, command = new Command(name));
                return command;
            }
        }

        internal void RemoveHandlers(object target)
        {
            for (WorkItem owner = _workItem; owner != null; owner = owner.Parent)
                foreach (Command command in owner.Commands._commands.Values)
                    command.RemoveHandlers(target);
        }
    }
}

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum PublicationScope { Global, WorkItem, Descendants }

    public enum ThreadOption { Publisher, UserInterface, Background }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic) { Topic = topic; }
        public EventSubscriptionAttribute(string topic, ThreadOption threadOption) { Topic = topic; Thread = threadOption; }
        public string Topic { get; private set; }
        public ThreadOption Thread { get; set; }
        /// <summary>The named-argument form of the thread option.</summary>
        public ThreadOption ThreadOption { get { return Thread; } set { Thread = value; } }
    }

    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public class EventPublicationAttribute : Attribute
    {
        public EventPublicationAttribute(string topic, PublicationScope scope) { Topic = topic; Scope = scope; }
        public string Topic { get; private set; }
        public PublicationScope Scope { get; private set; }
    }

    /// <summary>What the subscribers of one Fire threw.</summary>
    public class EventTopicException : Exception
    {
        public EventTopicException(string topic, IList<Exception> exceptions)
            : base("Subscribers of " + topic + " threw: " + exceptions[0].Message, exceptions[0])
        {
            Exceptions = new ReadOnlyCollection<Exception>(exceptions);
        }

        public ReadOnlyCollection<Exception> Exceptions { get; private set; }
    }

    public class EventTopic
    {
        private class Subscription
        {
            public object Target;
            public MethodInfo Method;
            public ThreadOption Thread;
            public SynchronizationContext UIContext;
            public Thread UIThread;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public EventTopic(string name) { Name = name; }

        public string Name { get; private set; }

        /// <summary>A UserInterface subscription runs on the thread that subscribed, through its context.</summary>
        public void AddSubscription(object target, MethodInfo method, ThreadOption thread)
        {
            lock (_subscriptions)
                _subscriptions.Add(new Subscription
                {
                    Target = target, Method = method, Thread = thread,
                    UIContext = SynchronizationContext.Current, UIThread = System.Threading.Thread.CurrentThread
                });
        }

        internal void RemoveSubscriber(object target)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Target == target);
        }

        /// <summary>Calls every subscriber; what they throw comes back as one EventTopicException.</summary>
        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            // This stub ignores the work item and scope and calls every subscriber of the topic.
            // CAB's event broker limits a WorkItem publication to the publisher's work item and a
            // Descendants publication to that work item and its descendants.
            List<Subscription> subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.ToList();
            var exceptions = new List<Exception>();
            foreach (Subscription subscription in subscriptions)
            {
                Subscription current = subscription;
                SendOrPostCallback call = _ =>
                {
                    try { current.Method.Invoke(current.Target, new object[] { sender, e }); }
                    catch (TargetInvocationException ex) { exceptions.Add(ex.InnerException); }
                    catch (ArgumentException ex) { exceptions.Add(ex); }
                };
                // In this stub a Background subscription runs synchronously on the publishing
                // thread, like Publisher, unlike CAB, which calls it asynchronously on a
                // background thread.
                if (current.Thread == ThreadOption.UserInterface && current.UIContext != null
                    && System.Threading.Thread.CurrentThread != current.UIThread)
                    current.UIContext.Send(call, null);
                else
                    call(null);
            }
            if (exceptions.Count > 0)
                throw new EventTopicException(Name, exceptions);
        }
    }

    public class EventTopicCollection
    {
        private readonly Dictionary<string, EventTopic> _topics = new Dictionary<string, EventTopic>();

        public EventTopic this[string name]
        {
            get
            {
                lock (_topics)
                {
                    EventTopic topic;
                    if (!_topics.TryGetValue(name, out topic))
                        _topics.Add(name, topic = new EventTopic(name));
                    return topic;
                }
            }
        }

        internal void RemoveSubscriber(object target)
        {
            lock (_topics)
                foreach (EventTopic topic in _topics.Values)
                    topic.RemoveSubscriber(target);
        }
    }
}

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    public interface ISmartPartInfo
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public class SmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public interface ISmartPartInfoProvider
    {
        ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SmartPartAttribute : Attribute { }

    public interface IWorkspace
    {
        ReadOnlyCollection<object> SmartParts { get; }
        void Show(object smartPart);
        void Close(object smartPart);
    }
}
