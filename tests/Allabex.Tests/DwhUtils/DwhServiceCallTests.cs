/*
 * Calls the running site's SOAP service through ExecuteServiceMethod. ExecuteServiceMethod loads a
 * client type by name from the given assembly file and invokes its Execute method against the
 * service URL. The arguments name a server-side helper type and method, followed by the connection
 * string and timeout. The byte reply is deserialized as a ServiceResult.
 */
using System;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.Plugins;
using Allabex.DwhCore.Utils;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// TypesHelper calls the started site's Service.asmx through 007's SOAP client class, found by reflection.
	/// </summary>
	[Collection("Site")]
	public class DwhServiceCallTests
	{
		readonly SiteFixture site;
		public DwhServiceCallTests(SiteFixture site) { this.site = site; }

		[Fact]
		public void ExecuteServiceMethodCallsTheSiteThroughTheSoapClient()
		{
			string client = typeof(Allabex.DwhCore.ServiceHelper.ServiceHelper).Assembly.Location;
			// The client assembly is the one that holds ServiceHelper, located from the loaded
			// type.
			var reply = (byte[])TypesHelper.ExecuteServiceMethod(client, "Allabex.DwhCore.ServiceHelper.ServiceHelper", "Execute", site.Url + "Service.asmx",
				new object[] { typeof(ProjectClassHelper).Assembly.FullName, typeof(ProjectClassHelper).FullName, "GetProjectClass", site.ConnectionString, 30, "", false, null });
			var result = (ServiceResult)ObjectSerializer.Deserialize(reply, typeof(ServiceResult));
			Assert.False(result.error);
			Assert.Equal("Демонстрационный комплекс", ((ProjectClass)result.result).Name);
			// a type name the client assembly does not hold
			var error = Assert.Throws<NullReferenceException>(() => TypesHelper.ExecuteServiceMethod(client, "Allabex.DwhCore.ServiceHelper.Service", "Execute", site.Url + "Service.asmx", new object[0]));
			Assert.StartsWith("Не удалось получить тип [Allabex.DwhCore.ServiceHelper.Service]", error.Message);
		}
	}
}
