using System;
using System.Collections.Generic;

using Draverix.Common.Data;
using Draverix.Common.Server;
using Xunit;

namespace Draverix.Tests.SystemFrameworks
{
	/// <summary>
	/// A service that the test configuration (section DraverixServiceProvider) gives to FurnizorServiciuTest.
	/// </summary>
	public interface IServiciuTest
	{
		string Nume { get; }
	}

	/// <summary>
	/// The provider of IServiciuTest, named in the test configuration.
	/// </summary>
	public class FurnizorServiciuTest : ITNIServiceProvider
	{
		private class ServiciuTest : IServiciuTest
		{
			public string Nume
			{
				get { return "serviciu de test"; }
			}
		}

		public T GetService<T>() where T : class
		{
			return new ServiciuTest() as T;
		}
	}

	/// <summary>
	/// J29: the service locator and the known types, from the sections of the test configuration.
	/// </summary>
	public class ServiceLocatorTests
	{
		[Fact]
		public void ServicesAndKnownTypesComeFromTheirSections()
		{
			Assert.Equal("serviciu de test", ServiceProvider.Instance.GetService<IServiciuTest>().Nume);
			Assert.Null(ServiceProvider.Instance.GetService<IDisposable>());
			List<Type> types = new List<Type>(DataContractTypeProvider.GetKnownTypes(typeof(ServiceLocatorTests)));
			Assert.Contains(typeof(GenericDataTable), types);
			Assert.Contains(typeof(GenericDataTableWithoutPk), types);
			Assert.Contains(typeof(Filter), types);
			Assert.DoesNotContain(typeof(Entity), types);
		}
	}
}
