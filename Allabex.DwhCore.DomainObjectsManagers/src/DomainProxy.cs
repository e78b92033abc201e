/*
 * Runs a domain command for one result type, with an optional local cache keyed by
 * CommandArguments.Code. The cache is used only when both the application setting and the
 * arguments allow caching. Two checks may first remove a stale entry by comparing its cached Guid
 * with one fetched through a nested non-caching DomainProxy<string>. On a cache miss the command
 * is either called directly in this process or sent to a service by assembly, type and method
 * name; the service reply is optionally decompressed and then deserialized. Non-null results are
 * then stored under the same code.
 */
namespace Allabex.DwhCore.DomainObjectsManagers
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Configuration;
	using DomainObjects;
	using LocalCache;
	using Utils;

	public class DomainProxy<DomainObject> where DomainObject : class
	{
		/// <summary>
		/// Each helper creates a new Cache&lt;DomainObject&gt; on every call, so the proxy holds no
		/// cache state of its own.
		/// </summary>
		private static bool IsCached(CommandArguments arguments)
		{
			if (arguments == null)
			{
				throw new Exception("Невозможно проверить наличие объекта в кэше, т.к. аргументы команды не инициализированы.");
			}
			var cache = new Cache<DomainObject>();
			return cache.IsCached(arguments.Code);
		}

		private static void PutToCache(CommandArguments arguments, DomainObject domainObject)
		{
			if (arguments == null)
			{
				throw new Exception("Невозможно сохранить объекта в кэш, т.к. аргументы команды не инициализированы.");
			}
			if (domainObject == null)
			{
				throw new Exception("Невозможно сохранить объекта в кэш, т.к. объект не инициализирован.");
			}
			var cache = new Cache<DomainObject>();
			cache.Add(arguments.Code, domainObject);
		}

		private static DomainObject GetFromCache(CommandArguments arguments)
		{
			if (arguments == null)
			{
				throw new Exception("Невозможно получить объекта из кэша, т.к. аргументы команды инициализированы.");
			}
			var cache = new Cache<DomainObject>();
			return cache.Get(arguments.Code);
		}

		public DomainObject ExecuteCommand(DomainCommand<DomainObject> domainCommand, CommandArguments arguments)
        {
			if (domainCommand == null)
            {
            	throw new Exception("Невозможно выполнить неинициализированную команду.");
            }

			if (arguments == null)
			{
				throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");
			}

			// Applies to codes starting with DICTIONARY_CLASSIFICATOR_ITEM. The cached entry is
			// read as a DocumentList, and its Guid is compared with the server's current
			// classificator guid. If they differ, the entry is removed so the later lookup misses.
			if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && DomainProxy<DomainObject>.IsCached(arguments) == true)
			{
				var cachableList = DomainProxy<DomainObject>.GetFromCache(arguments) as DocumentList;
				if (arguments.Code.StartsWith("DICTIONARY_CLASSIFICATOR_ITEM", StringComparison.InvariantCultureIgnoreCase))
				{
					var proxy = new DomainProxy<string>();

					var cacheHelper = new CacheHelper();

					// Non-caching arguments keep this nested guid query out of the cache. The
					// third dash-separated part of the code is sent, e.g.
					// "DICTIONARY_CLASSIFICATOR_ITEM-x-G" sends "G".
					var cmdArg = CommandArgumentsBuilder.Create(false);
					cmdArg.Arguments = new object[] 
					{
						arguments.Code.Split('-')[2], //guid справочника
					};

					var cachedDictionaryGuid = proxy.ExecuteCommand(cacheHelper.GetClassificatorGuid, cmdArg);
					
					if (cachableList.Guid.Equals(cachedDictionaryGuid) == false)
					{
						var cache = new LocalCache.Cache<DomainObject>();
						cache.Remove(arguments.Code);
					}
				}
			}

			// Applies only when the arguments are exactly the code and "DICTIONARY_DATASOURCE".
			// The cached Document's Guid is compared with the data source guid fetched for
			// arguments[0], and the entry is removed if they differ.
			if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && DomainProxy<DomainObject>.IsCached(arguments) == true)
			{
				var cachedDocument = DomainProxy<DomainObject>.GetFromCache(arguments) as Document;
				if (((object[])arguments.Arguments).Length == 2 &&
					((object[])arguments.Arguments)[1] is string && ((string)((object[])arguments.Arguments)[1]).Equals("DICTIONARY_DATASOURCE"))
				{
					var proxy = new DomainProxy<string>();

					var cacheHelper = new CacheHelper();

					var cmdArg = CommandArgumentsBuilder.Create(false);
					cmdArg.Arguments = new object[]
						{
							arguments[0],								// Код справочника
						};

					var cachedDictionaryGuid = proxy.ExecuteCommand(cacheHelper.GetDataSourceGuid, cmdArg);
					if (String.Compare(cachedDocument.Guid, cachedDictionaryGuid) != 0)
					{
						var cache = new LocalCache.Cache<DomainObject>();
						cache.Remove(arguments.Code);
					}
				}
			}

			// An entry that survives both checks is returned without running the command.
			if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && DomainProxy<DomainObject>.IsCached(arguments) == true)
			{
				return DomainProxy<DomainObject>.GetFromCache(arguments);
			}

			// Direct mode calls the delegate in this process and skips the service, decompression
			// and deserialization.
			if (CoreSettings.App.IsDirectWorking == true)
			{
				DomainObject domainObject = domainCommand(arguments);

				if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && domainObject != null)
				{
					DomainProxy<DomainObject>.PutToCache(arguments, domainObject);
				}

				return domainObject;
			}

            // Remote mode identifies the command by method name and by the type and assembly of
            // its target object, so the delegate needs a non-null Target.
            var methodName = domainCommand.Method.Name;
            var targetType = domainCommand.Target.GetType().ToString();
            AssemblyName assemblyName = domainCommand.Target.GetType().Assembly.GetName();

            byte[] result = Allabex.DwhCore.ServiceHelper.ServiceHelper.ExecuteServiceCommand(assemblyName.ToString(), targetType, methodName, CoreSettings.App.ImplementCompression, arguments);

            // Decompression runs only for a non-empty reply with compression enabled, so an empty
            // array goes straight on to deserialization.
            if (result.GetLength(0) > 0 && CoreSettings.App.ImplementCompression == true)
            {
            	try
            	{
            		result = KSZipHandler.Decompress(result);
            	}
            	catch (Exception e)
            	{
            		throw new Exception("Не удалось разархивировать полученные данные.", e);
            	}
            }

			ServiceResult serviceResult = null;
			var isRaw = false;
			// The reply is first read as a ServiceResult envelope; if that throws, the bytes are
			// read again as a raw serialized DomainObject.
			try
			{
				serviceResult = (ServiceResult)ObjectSerializer.Deserialize(result, typeof(ServiceResult));
			}
        	catch (Exception)
        	{
        		isRaw = true;
        	}

			DomainObject deserializedResult;
			if (isRaw == true)
			{
				deserializedResult = (DomainObject)ObjectSerializer.Deserialize(result, typeof(DomainObject));
			}
			else
			{
				// In the envelope case, a null envelope or one with error set becomes an
				// ApplicationException, and the error case carries the server exception as its
				// inner exception.
				if (serviceResult == null)
				{
					throw new ApplicationException("В результате выполнения веб-метода получено пустое значение!");
				}
				if (serviceResult.error)
				{
					throw new ApplicationException("Ошибка при выполнении веб-метода.", serviceResult.e);
				}
				deserializedResult = (DomainObject)serviceResult.result;
			}

			// Only non-null results are cached, so a null result is fetched again on the next
			// call.
			if (CoreSettings.App.IsCaching == true && arguments.IsCaching == true && deserializedResult != null)
			{
				DomainProxy<DomainObject>.PutToCache(arguments, deserializedResult);
			}

			return deserializedResult;
        }
    }
}
