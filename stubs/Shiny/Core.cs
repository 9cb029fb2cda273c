// Stand-in for Shiny 1.x core (Shiny.Core): the observable list, the access states, the startup
// base class and the service host that a platform application builds from the startup.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Shiny
{
    /// <summary>
    /// An ObservableCollection that can add many items with one change notification.
    /// </summary>
    public class ObservableList<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            var list = items.ToList();
            if (list.Count == 0)
                return;
            foreach (var item in list)
                Items.Add(item);
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, list, Count - list.Count));
        }
    }

    public enum AccessState
    {
        Unknown,
        NotSupported,
        NotSetup,
        Disabled,
        Restricted,
        Denied,
        Available
    }

    /// <summary>
    /// The app's startup: registers its services on the host's collection.
    /// </summary>
    public abstract class ShinyStartup
    {
        public abstract void ConfigureServices(IServiceCollection services);
    }

    /// <summary>
    /// Holds the service provider built from the startup when the platform application starts.
    /// </summary>
    public static class ShinyHost
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void Init(ShinyStartup startup)
        {
            var services = new ServiceCollection();
            startup.ConfigureServices(services);
            ServiceProvider = services.BuildServiceProvider();
        }

        public static T Resolve<T>() where T : class => ServiceProvider?.GetService<T>();
    }
}
