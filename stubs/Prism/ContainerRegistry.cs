// Stand-in for Prism's IContainerRegistry and its Unity container extension (Prism.Unity is not
// served by the package registry): registrations and resolution handed on to the Unity container.
using System;
using Prism.Ioc;
using Unity;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        void Register<T>();

        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        void RegisterSingleton<T>();
    }
}

namespace Prism.Unity
{
    public class UnityContainerRegistry : IContainerRegistry
    {
        private readonly IUnityContainer _container = new UnityContainer();

        /// <summary>
        /// Registers T, also by its type name so that a region can name it.
        /// </summary>
        public void Register<T>()
        {
            _container.RegisterType<T>();
            _container.RegisterType<object, T>(typeof(T).Name);
        }

        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => _container.RegisterSingleton<TFrom, TTo>();

        public void RegisterSingleton<T>() => _container.RegisterSingleton<T>();

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type, string name = null) => _container.Resolve(type, name);
    }
}
