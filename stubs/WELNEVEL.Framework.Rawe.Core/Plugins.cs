// Stand-in for NAVIS's plug-in framework (WELNEVEL.Framework.Rawe.Core, not served): the plug-in contracts and
// the host's parts that the GPS plug-in uses, so that MEF can compose and run it.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using WELNEVEL.SystemEx;

namespace WELNEVEL.Framework.Rawe.Core
{
    public class PluginDependence
    {
    }

    public interface IPluginInfo
    {
        string Name { get; }
        string Title { get; }
        string Description { get; }
        System.Drawing.Bitmap Icon { get; }
        string Version { get; }
        PluginDependence[] Dependencies { get; }
        string Id { get; }
    }

    public class PluginEvent
    {
        public PluginEvent(string name)
        {
            Name = name;
            Data = new Dictionary<string, object>();
        }

        public string Name { get; private set; }
        public Dictionary<string, object> Data { get; private set; }
    }

    public interface IEventHandler
    {
        void NotifyEvent(IPluginInfo sender, PluginEvent e);
    }

    [InheritedExport(typeof(ISinglePlugin))]
    public interface ISinglePlugin : IPluginInfo
    {
    }

    /// <summary>Base of a plug-in that the host composes once.</summary>
    public abstract class SinglePlugin : Disposable, ISinglePlugin, IEventHandler, IPartImportsSatisfiedNotification
    {
        public virtual string Name { get { return GetType().FullName; } }
        public virtual string Title { get { return Name; } }
        public virtual string Description { get { return null; } }
        public virtual System.Drawing.Bitmap Icon { get { return null; } }
        public virtual string Version { get { return null; } }
        public virtual PluginDependence[] Dependencies { get { return null; } }
        public virtual string Id { get { return Name; } }

        public abstract void NotifyEvent(IPluginInfo sender, PluginEvent e);

        public virtual void OnImportsSatisfied()
        {
        }
    }

    public interface IPluginEventManager
    {
        void RegisterEvent(IEventHandler handler, string eventName);
        void RaiseEvent(IPluginInfo sender, PluginEvent e);
        void ReleaseEventHandler(IEventHandler handler);
    }

    /// <summary>The host's event manager: hands each raised event to the handlers registered for its name.</summary>
    [Export(typeof(IPluginEventManager))]
    public class PluginEventManager : IPluginEventManager
    {
        private readonly List<KeyValuePair<string, IEventHandler>> _handlers = new List<KeyValuePair<string, IEventHandler>>();

        public void RegisterEvent(IEventHandler handler, string eventName)
        {
            lock (_handlers)
                _handlers.Add(new KeyValuePair<string, IEventHandler>(eventName, handler));
        }

        public void RaiseEvent(IPluginInfo sender, PluginEvent e)
        {
            IEventHandler[] handlers;
            lock (_handlers)
                handlers = _handlers.Where(h => h.Key == e.Name).Select(h => h.Value).ToArray();
            foreach (var handler in handlers)
                handler.NotifyEvent(sender, e);
        }

        public void ReleaseEventHandler(IEventHandler handler)
        {
            lock (_handlers)
                _handlers.RemoveAll(h => h.Value == handler);
        }
    }

    /// <summary>Properties page of a plug-in.</summary>
    public abstract class APluginProperties<T> : NotifyPropertyChanged where T : APluginProperties<T>, new()
    {
        private static T _instance;

        protected APluginProperties()
        {
            _instance = (T)this;
        }

        /// <summary>The instance that MEF composed (the last one made), else a new one.</summary>
        public static T Instance
        {
            get { return _instance ?? new T(); }
        }

        /// <summary>Raised when the user has accepted the options.</summary>
        public event EventHandler Updated;

        public abstract IPluginInfo GetPluginInfo();

        public abstract UserControl GetControl();

        /// <summary>Called by the host when the user accepts the options.</summary>
        public void RaiseUpdated()
        {
            var handler = Updated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>Holds the host's MEF container.</summary>
    public class MefManager
    {
        public CompositionContainer Container { get; set; }

        public T GetExportedValue<T>()
        {
            return Container.GetExportedValue<T>();
        }
    }

    public enum MenuControlType
    {
        Button,
        FileMenuControl,
        BarMenuControl
    }

    public class MenuControlRegistration
    {
        public string Path { get; set; }
        public int Index { get; set; }
        public MenuControlType MenuType { get; set; }
    }

    /// <summary>A control that a plug-in puts into the host's ribbon or menus.</summary>
    [InheritedExport(typeof(MenuControl))]
    public abstract class MenuControl
    {
        private FrameworkElement _control;

        protected abstract FrameworkElement GetRegistrationControl();

        protected abstract MenuControlRegistration GetRegistration();

        public FrameworkElement Control
        {
            get { return _control ?? (_control = GetRegistrationControl()); }
        }

        /// <summary>The composed menu control of the given type.</summary>
        public static MenuControl GetMenuControl(Type type)
        {
            return Singleton<MefManager>.Instance.Container.GetExportedValues<MenuControl>().FirstOrDefault(c => c.GetType() == type);
        }
    }

    [InheritedExport(typeof(IPluginWindow))]
    public interface IPluginWindow
    {
        string Title { get; }
        string Description { get; }
        BitmapSource Icon { get; }
        bool CanUserClose { get; }
        bool CanFloat { get; }
        bool IsWindowVisible { get; set; }
    }

    /// <summary>Stand-in for the licence server's client: it always refuses.</summary>
    public class LicenseManager
    {
        private static readonly LicenseManager _instance = new LicenseManager();

        public static LicenseManager Instance { get { return _instance; } }

        public string LicenseCode
        {
            get { throw new InvalidOperationException("No licence: the licence server refused."); }
        }
    }
}
