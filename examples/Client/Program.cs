/*
 * Builds the same navigator, list and document models twice: first with IsDirectWorking on against
 * SQL Server, then off against the site's Service.asmx. After that it calls app.ashx once
 * synchronously and once asynchronously. Connection values go into static settings before any
 * controller is built, and any exception ends the run with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Allabex.ASP;
using Allabex.DwhCore.Configuration;
using Allabex.DwhCore.Data;
using Allabex.DwhCore.DomainObjects;
using Allabex.DwhCore.DomainObjects.ProjectClass;
using Allabex.DwhCore.DomainObjectsManagers;
using Allabex.DwhCore.DomainObjectsManagers.LocalCache;

namespace Allabex.Examples.Client
{
	/// <summary>
	/// Пример клиентской библиотеки: строит дерево навигатора, список документов и документ
	/// контроллерами 007 - сначала напрямую через базу данных, затем через веб-сервис сайта
	/// (Service.asmx), и вызывает app.ashx через ServiceClient синхронно и асинхронно.
	/// Аргументы: [адрес сайта] [сервер SQL], по умолчанию http://127.0.0.1:8080/ и 127.0.0.1,14330.
	/// </summary>
	static class Program
	{
		const string DocumentCode = "DOC_ORDER";

		static int Main(string[] args)
		{
			string site = args.Length > 0 ? args[0].TrimEnd('/') + "/" : "http://127.0.0.1:8080/";
			ConnectionStrings.ServerName = args.Length > 1 ? args[1] : "127.0.0.1,14330";
			ConnectionStrings.DatabaseName = "DWH";
			ConnectionStrings.UserName = "demo";
			ConnectionStrings.Password = "demo";
			// The web service address is derived from the same site argument, so both passes and
			// the app.ashx calls target one host.
			CoreSettings.App.AppServer = site + "Service.asmx";
			CoreSettings.App.IsCaching = false;
			try
			{
				foreach (bool direct in new[] { true, false })
				{
					// The flag is switched before each BuildModels call, so the same code runs
					// once per data path.
					CoreSettings.App.IsDirectWorking = direct;
					Console.WriteLine(direct ? "=== Напрямую: " + ConnectionStrings.ServerName : "=== Через веб-сервис: " + CoreSettings.App.AppServer);
					BuildModels();
				}
				CallAppHandler(site);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				return 1;
			}
		}

		static void BuildModels()
		{
			ProjectClass project = ProjectClassController.GetProjectClass();
			Console.WriteLine("Комплекс: {0} {1}", project.Name, project.Version);

			var tree = new TreeController();
			tree.ConfigureTreeHelper(new NavigatorHelper().GetTree,
				CommandArgumentsBuilder.Create(new object[] { project.NavigatorQuery }, ObjectCacheCode.NAVIGATOR_DATA, false));
			tree.BuildDataModel();
			Console.WriteLine("Навигатор:");
			PrintTree(tree.Tree.Items, "  ");

			var list = new DocumentListController
			{
				ListController = new ListController(new DocumentListHelper().GetDocumentList,
					CommandArgumentsBuilder.Create(new object[] { DocumentCode, null }, string.Format(ObjectCacheCode.DOCUMENT_LIST, DocumentCode), false)),
				SchemaController = CreateSchemaController()
			};
			list.BuildDataModel();
			Console.WriteLine("Список «{0}», документов: {1}", list.Schema.Title, list.Count);
			PrintTable(list.Entries);

			var document = new DocumentController
			{
				SchemaController = CreateSchemaController(),
				ToolbarController = new ToolbarController(new ToolbarHelper().GetToolbar,
					CommandArgumentsBuilder.Create(new object[] { DocumentCode, 1, 1 }, string.Format(ObjectCacheCode.TOOLBAR_EDIT, DocumentCode), false))
			};
			document.ConfigureDocumentLoadHelper(new DocumentHelper().GetDocument,
				CommandArgumentsBuilder.Create(new object[] { 1, DocumentCode }, string.Format(ObjectCacheCode.DOCUMENT_EDIT, DocumentCode, 1), false));
			document.BuildDataModel();
			Console.WriteLine("Документ {0} «{1}»:", document.Document.Link, document.DocumentSchema.Title);
			foreach (DataTable table in document.Document.Data.Tables)
			{
				if (table.TableName == "Table")
					continue; // псевдонимы таблиц документа
				Console.WriteLine("  [{0}]", table.TableName);
				PrintTable(table);
			}
			Console.WriteLine("  Панель инструментов:");
			PrintTree(document.Toolbar.Items, "    ");
			Console.WriteLine();
		}

		static SchemaController CreateSchemaController()
		{
			return new SchemaController(new DocumentSchemaHelper().GetDocumentSchema,
				CommandArgumentsBuilder.Create(new object[] { DocumentCode }, string.Format(ObjectCacheCode.SCHEMA, DocumentCode), false));
		}

		static void CallAppHandler(string site)
		{
			Console.WriteLine("=== app.ashx через ServiceClient: " + site + "app.ashx");
			ServiceClient client = ServiceClient.Create(new ConnectionParams(site));
			Console.WriteLine("CacheInsert синхронно: " + client.Request<string>("CacheInsert", "sync-key", DataFormat.Json));

			var done = new ManualResetEvent(false);
			object answer = null;
			client.RequestAsync<string>("CacheInsert", "async-key", DataFormat.Json, null, null, completed =>
			{
				// The callback may run on another thread. answer is written before done.Set and
				// read only after WaitOne returns true, so the event orders the write before the
				// read. An error shows its message instead of a result.
				answer = completed.HasError ? (object)completed.Error.Message : completed.Result;
				done.Set();
			});
			// WaitOne returns false after 30000 ms without a reply, and the timeout text is
			// printed instead of answer.
			Console.WriteLine("CacheInsert асинхронно: " + (done.WaitOne(30000) ? answer : "нет ответа за 30 с"));
		}

		/// <summary>
		/// Recurses into each leaf's children, adding two spaces of indent per level.
		/// </summary>
		static void PrintTree(IEnumerable<ILeaf> items, string indent)
		{
			foreach (ILeaf leaf in items)
			{
				Console.WriteLine("{0}{1} ({2})", indent, leaf.Text, leaf.Code);
				PrintTree(leaf.Items, indent + "  ");
			}
		}

		/// <summary>
		/// Columns captioned MARKED_FOR_DELETION are left out. Dates are printed in short form, and
		/// DBNull values print as empty text.
		/// </summary>
		static void PrintTable(DataTable table)
		{
			var columns = new List<DataColumn>();
			foreach (DataColumn column in table.Columns)
				if (column.Caption != "MARKED_FOR_DELETION")
					columns.Add(column);
			Console.WriteLine("    " + string.Join(" | ", columns.ConvertAll(c => c.Caption).ToArray()));
			foreach (DataRow row in table.Rows)
				Console.WriteLine("    " + string.Join(" | ", columns.ConvertAll(c => row[c] is DateTime ? ((DateTime)row[c]).ToShortDateString() : row[c].ToString()).ToArray()));
		}
	}
}
