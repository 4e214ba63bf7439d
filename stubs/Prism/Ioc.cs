// Stand-in for Prism (not served by the registry): what the module and the host register and
// resolve.
using System;

namespace Prism.Ioc;

public interface IContainerProvider
{
    T Resolve<T>();

    object Resolve(Type type, string name);
}

public interface IContainerRegistry
{
    IContainerRegistry RegisterInstance<TInterface>(TInterface instance);

    IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

    IContainerRegistry RegisterForNavigation<TView>(string name = null);

    IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null);

    IContainerRegistry RegisterDialog<TView, TViewModel>(string name = null);
}
