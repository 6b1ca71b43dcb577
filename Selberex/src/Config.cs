/*
 * Supplies connection settings through Ninject. ConnectionConfiguration re-reads the backend URL
 * and access token from the Preferences singleton on every access, and returns the shared
 * ProtocolScheduler; the module binds the interface to it.
 */
using System;
using Selberex.Preferences;
using Selberex.Protocol;
using Ninject;
using Ninject.Modules;

namespace Selberex
{
	internal class ConnectionConfiguration : IConnectionConfiguration
	{
		public Uri BaseUrl
		{
			get { return Preferences.Preferences.Instance.BackendBaseUrl; }
		}

		public string AccessToken
		{
			get { return Preferences.Preferences.Instance.AccessToken; }
		}

		public ProtocolScheduler Scheduler
		{
			get { return ProtocolScheduler.Instance; }
		}
	}

	internal class ConnectionConfigurationModule : NinjectModule
	{
		public override void Load()
		{
			Bind<IConnectionConfiguration>().To<ConnectionConfiguration>();
		}
	}
}
