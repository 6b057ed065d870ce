/*
 * Registers a service in the shared static Services registry, checks that both lookups return the
 * same instance, that a second registration of that type throws without replacing it, and that
 * removal leaves the lookup returning null.
 */
using System;
using Cyrotor.Unity.Framework;
using Xunit;

namespace Cyrotor.Tests
{
	// The process-wide service registry through which every manager registers and binds its services.
	public class ServicesTests
	{
		private interface ITestRegistryService : IService
		{
		}

		private class TestRegistryService : ITestRegistryService
		{
		}

		[Fact]
		public void AServiceIsFoundUnderItsTypeAndASecondOneOfThatTypeIsRefused()
		{
			var first = new TestRegistryService();
			Services.AddService<ITestRegistryService>(first);
			try
			{
				Assert.Same(first, Services.GetService<ITestRegistryService>());
				Assert.Same(first, Services.GetService(typeof(ITestRegistryService)));

				Assert.Throws<ArgumentException>(() => Services.AddService<ITestRegistryService>(new TestRegistryService()));
				Assert.Same(first, Services.GetService<ITestRegistryService>());
			}
			finally
			{
				// Removal sits in finally because the registry is process-wide, so a leftover
				// entry would make the next AddService of this type throw.
				Services.RemoveService<ITestRegistryService>();
			}

			Assert.Null(Services.GetService<ITestRegistryService>());
		}
	}
}
