/*
 * Registers four ZMQ services with the Zenject container, each as one shared instance that takes
 * part in the container's initialize and dispose lifecycle, with XdeInterConnection also ticked
 * every frame; it then sets the order in which they run.
 */
using System;
using Zenject;
using UnityEngine;
using RalmeTor.Core;
using XdeNetwork;

namespace RalmeTor.Zmq
{
	/// <summary>
	/// Script to install XDE ZMQ services.
	/// </summary>
	[AddComponentMenu("XDE/ZMQ/Xde ZMQ Installer")]
	public class ZMQInstaller : MonoInstaller
	{
		/// <summary>
		/// Installs the bindings for ZMQ services.
		/// </summary>
		public override void InstallBindings()
		{
			// AsSingle on the same concrete type makes the plain binding and the interface
			// bindings resolve to one shared instance instead of separate ones.
			Container.Bind<XdeZMQContext>().AsSingle();
			Container.Bind<IInitializable>().To<XdeZMQContext>().AsSingle();
			Container.Bind<IDisposable>().To<XdeZMQContext>().AsSingle();
			
			Container.Bind<XdeInterConnection>().AsSingle();
			Container.Bind<IInitializable>().To<XdeInterConnection>().AsSingle();
			Container.Bind<IDisposable>().To<XdeInterConnection>().AsSingle();
			Container.Bind<ITickable>().To<XdeInterConnection>().AsSingle();
			
			Container.Bind<XdeZMQPublisher>().AsSingle();
			Container.Bind<IInitializable>().To<XdeZMQPublisher>().AsSingle();
			Container.Bind<IDisposable>().To<XdeZMQPublisher>().AsSingle();
			
			Container.Bind<XdeZMQLVC>().AsSingle();
			Container.Bind<IInitializable>().To<XdeZMQLVC>().AsSingle();
			Container.Bind<IDisposable>().To<XdeZMQLVC>().AsSingle();
			
			InitPriorities();
		}
		
		/// <summary>
		/// Initializes execution priorities for the ZMQ services.
		/// </summary>
		private void InitPriorities()
		{
			// Lower values run earlier, so the context initializes first (10), then the publisher
			// (40), the interconnection (50) and the LVC (60).
			Container.BindExecutionOrder<XdeZMQContext>(10);
			Container.BindExecutionOrder<XdeZMQPublisher>(40);
			Container.BindExecutionOrder<XdeInterConnection>(50);
			Container.BindExecutionOrder<XdeZMQLVC>(60);
		}
	}
}
