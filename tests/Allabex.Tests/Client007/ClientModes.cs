using System.Data;
using System.Data.SqlClient;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjectsManagers;

namespace Allabex.Tests
{
	/// <summary>
	/// Points 007's static settings at the site's stand-in, in direct mode or through the site's Service.asmx.
	/// </summary>
	static class ClientModes
	{
		internal static readonly bool[] Both = { true, false };

		internal static void Use(SiteFixture site, bool direct)
		{
			var b = new SqlConnectionStringBuilder(site.ConnectionString);
			ConnectionStrings.ServerName = b.DataSource;
			ConnectionStrings.DatabaseName = b.InitialCatalog;
			ConnectionStrings.UserName = b.UserID;
			ConnectionStrings.Password = b.Password;
			CoreSettings.App.IsDirectWorking = direct;
			CoreSettings.App.AppServer = site.Url + "Service.asmx";
			CoreSettings.App.IsCaching = false;
		}

		internal static CommandArguments Args(params object[] arguments)
		{
			return CommandArgumentsBuilder.Create(arguments, false);
		}

		internal static SchemaController Schema(string objectCode)
		{
			return new SchemaController(new DocumentSchemaHelper().GetDocumentSchema, Args(objectCode));
		}
	}

	/// <summary>
	/// A caller's own commands; public, so the site runs them from this assembly in service mode.
	/// </summary>
	public class ClientCommands
	{
		/// <summary>The navigator context menu of a node as a tree.</summary>
		public ITreeStruct<ILeaf> ContextMenu(CommandArguments arguments)
		{
			var menu = new TreeStructure();
			foreach (DataRow row in new NavigatorContextMenuHelper().GetMenu(arguments).Tables[0].Rows)
				menu.Items.Add(new Leaf { Code = row["button"].ToString(), Text = row["title"].ToString() });
			return menu;
		}

		public Document DataSource(CommandArguments arguments)
		{
			return new Document { Guid = new CacheHelper().GetDataSourceGuid(arguments) };
		}

		public string Nothing(CommandArguments arguments)
		{
			return null;
		}
	}
}
