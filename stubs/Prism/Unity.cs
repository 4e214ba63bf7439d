// Stand-in for Prism (not served by the registry): the container registry and provider kept on
// a Unity container, and the ServiceLocator over it.
using System;
using System.Collections.Generic;
using System.Windows;
using CommonServiceLocator;
using Prism.Ioc;
using Unity;
using Unity.Lifetime;

namespace Prism.Unity;

public class UnityContainerExtension : IContainerRegistry, IContainerProvider
{
    public UnityContainerExtension(IUnityContainer container)
    {
        Instance = container;
        Instance.RegisterInstance<IContainerProvider>(this);
    }

    public IUnityContainer Instance { get; }

    public IContainerRegistry RegisterInstance<TInterface>(TInterface instance)
    {
        Instance.RegisterInstance(instance);
        return this;
    }

    public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
    {
        Instance.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
        return this;
    }

    public IContainerRegistry RegisterForNavigation<TView>(string name = null)
    {
        Instance.RegisterType(typeof(object), typeof(TView), name ?? typeof(TView).Name);
        return this;
    }

    /// <summary>
    /// Each resolve of the name gives a new view with a new view model as its DataContext.
    /// </summary>
    public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null)
    {
        // The pair is built by this factory, which resolves the view model and sets it as the
        // DataContext; Prism instead registers the view and maps the view model through
        // ViewModelLocationProvider.
        Instance.RegisterFactory<object>(name ?? typeof(TView).Name, container =>
        {
            var view = (FrameworkElement)container.Resolve(typeof(TView));
            view.DataContext = container.Resolve<TViewModel>();
            return view;
        });
        return this;
    }

    public IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null)
    {
        return RegisterForNavigation<TView, TViewModel>(name);
    }

    public T Resolve<T>() => Instance.Resolve<T>();

    public object Resolve(Type type, string name) => Instance.Resolve(type, name);
}

public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
{
    private readonly IUnityContainer _container;

    public UnityServiceLocatorAdapter(IUnityContainer container)
    {
        _container = container;
    }

    protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

    protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
}
