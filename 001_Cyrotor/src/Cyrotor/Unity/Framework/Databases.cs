/*
 * Keeps a process-wide registry holding one database per element type, plus a shared revision
 * counter. LoadDatabase creates and stores a database for a type only when that first load
 * succeeds, and later loads go into the stored one. Commit advances the revision, and Rollback and
 * RollbackTo ask every stored database to return to a revision. ComputeHash concatenates each
 * database's own hash and digests the result with the configured HashAlgorithm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public class Databases
	{
		/// <summary>
		/// Keyed by element type; values are held as object because each Database&lt;T&gt; has a
		/// different type.
		/// </summary>
		private static Dictionary<Type, object> databases = new Dictionary<Type, object>();

		/// <summary>
		/// Starts at 0; Commit raises it by one and RollbackTo can lower it.
		/// </summary>
		public static int CurrentRevision
		{ get; private set; }

		/// <summary>
		/// Has no default; while it is null, ComputeHash returns an empty array.
		/// </summary>
		public static HashAlgorithm HashAlgorithm
		{ get; set; }

		static Databases()
		{
			CurrentRevision = 0;
		}

		public static void Commit()
		{
			CurrentRevision++;
		}

		public static byte[] ComputeHash()
		{
			// Returns an empty array when there is nothing to hash.
			if (databases == null || databases.Count == 0)
			{
				return new byte[0];
			}

			if (HashAlgorithm == null)
			{
				return new byte[0];
			}

			using (MemoryStream stream = new MemoryStream())
			{
				foreach (KeyValuePair<Type, object> pair in databases)
				{
					Type databaseType = typeof(Database<>);
					Type concretDatabaseType = databaseType.MakeGenericType(pair.Key);

					// A database whose conversion or hashing throws is skipped and adds no bytes
					// to the stream.
					try
					{
						IDatabaseControl database = Convert.ChangeType(pair.Value, concretDatabaseType) as IDatabaseControl;
						if (database != null)
						{
							byte[] bytes = database.ComputeHash();
							stream.Write(bytes, 0, bytes.Length);
						}
					}
					catch
					{
					}
				}

				// Rewinds so the hash algorithm reads the stream from its start.
				stream.Seek(0, SeekOrigin.Begin);

				return HashAlgorithm.ComputeHash(stream);
			}
		}

		/// <summary>
		/// Returns the stored database, or creates and registers an empty one when asked; otherwise
		/// null.
		/// </summary>
		public static IDatabase<T> GetDatabase<T>(bool instantiateNewDatabaseUponFailure = false) where T : IDatatableElement
		{
			object result = null;
			if (!databases.TryGetValue(typeof(T), out result))
			{
				if (instantiateNewDatabaseUponFailure)
				{
					result = new Database<T>();
					databases.Add(typeof(T), result);
					return result as IDatabase<T>;
				}
			}
			else
			{
				return result as IDatabase<T>;
			}

			return null;
		}

		public static bool LoadDatabase<T>(string path, Cyrotor.Xml.Serialization.XmlAttributeOverride[] overrides = null, Cyrotor.Xml.Serialization.XmlExtraType[] extraTypes = null) where T : IDatatableElement
		{
			Database<T> database = null;

			try
			{
				object value = null;
				if (!databases.TryGetValue(typeof(T), out value))
				{
					database = new Database<T>();

					// A new database is registered only if its first load succeeds. Otherwise
					// nothing is stored. It takes the place of the one that its elements'
					// PostDeserialization may have created while it loaded (as ConstructibleElement
					// does), which holds the same elements.
					if (database.LoadFile(path, overrides, extraTypes))
					{
						databases[typeof(T)] = database;
						return true;
					}
				}
				else
				{
					// Reloads into the already registered database instead of replacing it.
					database = value as Database<T>;
					if (database.LoadFile(path, overrides, extraTypes))
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{
				// Any exception is logged as a warning and reported as false; a new database whose
				// load threw is not stored.
				Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", path, typeof(T).ToString(), e.ToString());
			}

			return false;
		}

		/// <summary>
		/// Same flow as the path overload, but reads from a Unity TextAsset and logs its name.
		/// </summary>
		public static bool LoadDatabase<T>(TextAsset textAsset, Cyrotor.Xml.Serialization.XmlAttributeOverride[] overrides = null, Cyrotor.Xml.Serialization.XmlExtraType[] extraTypes = null) where T : IDatatableElement
		{
			Database<T> database = null;

			try
			{
				object value = null;
				if (!databases.TryGetValue(typeof(T), out value))
				{
					database = new Database<T>();

					if (database.LoadFile(textAsset, overrides, extraTypes))
					{
						databases[typeof(T)] = database;
						return true;
					}
				}
				else
				{
					database = value as Database<T>;
					if (database.LoadFile(textAsset, overrides, extraTypes))
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", textAsset.name, typeof(T).ToString(), e.ToString());
			}

			return false;
		}

		/// <summary>
		/// Non-generic form for element types known only at run time; Database&lt;type&gt; is built
		/// by reflection, and a type rejected by MakeGenericType ends in the logged warning.
		/// </summary>
		public static bool LoadDatabase(Type type, string path, Cyrotor.Xml.Serialization.XmlAttributeOverride[] overrides = null, Cyrotor.Xml.Serialization.XmlExtraType[] extraTypes = null)
		{
			IDatabaseControl iDatabase = null;

			try
			{
				object value = null;
				if (!databases.TryGetValue(type, out value))
				{
					Type databaseType = typeof(Database<>);
					Type concretDatabaseType = databaseType.MakeGenericType(type);
					object databaseAsObject = Activator.CreateInstance(concretDatabaseType);
					iDatabase = databaseAsObject as IDatabaseControl;

					if (iDatabase.LoadFile(path, overrides, extraTypes))
					{
						databases[type] = iDatabase;
						return true;
					}
				}
				else
				{
					iDatabase = value as IDatabaseControl;
					if (iDatabase.LoadFile(path, overrides, extraTypes))
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{
				Diagnostics.LogWarning("Exception caught while loading file '{0}' in database of type '{1}'. Exception: {2}", path, type.ToString(), e.ToString());
			}

			return false;
		}

		public static void Rollback()
		{
			foreach (var database in databases)
			{
				IDatabaseControl controledDatabase = database.Value as IDatabaseControl;
				if (controledDatabase != null)
				{
					// Rolls each database back to the current revision, discarding changes made
					// since the last Commit; the counter is unchanged.
					controledDatabase.RollbackTo(Databases.CurrentRevision);
				}
			}
		}

		public static void RollbackTo(int revision)
		{
			// Revisions above the current one are ignored; from revision 5, RollbackTo(2) rolls
			// every database back to 2 and then sets the counter to 2.
			if (revision > CurrentRevision)
			{
				return;
			}

			foreach (var database in databases)
			{
				IDatabaseControl controledDatabase = database.Value as IDatabaseControl;
				if (controledDatabase != null)
				{
					controledDatabase.RollbackTo(revision);
				}
			}

			CurrentRevision = revision;
		}
	}
}
