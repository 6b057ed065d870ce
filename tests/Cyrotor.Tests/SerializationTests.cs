/*
 * Round-trips game data through the framework's binary and XML serializers and checks that what is
 * read back matches what was written. The Create, Write and Read helpers share one pattern: Write
 * fills a MemoryStream through a serializer in write mode and rewinds it, and Read hands that
 * stream to a new serializer of the same format in read mode, so both calls must be given the same
 * xml flag. Some tests instead read hand-written XML saves, to check that data from an older class
 * version still loads. The archive test writes to a temporary file and deletes it even when an
 * assertion fails. The Item pair shows the version rule: the reader branches on the version number
 * stored with the data, not on its own.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Xunit;

namespace Cyrotor.Tests
{
	// The framework's serializers as the saves use them: the binary and XML formats, the save archive's
	// named entries, and the version rule that lets a newer class read data written by an older one; a
	// datatable's vector element; and a network message through the messaging streams.
	public class SerializationTests
	{
		/// <summary>
		/// The XML serializer wraps its elements in a "Root" element, which is why the hand-written
		/// saves below start with &lt;Root&gt;.
		/// </summary>
		private static Serializer Create(Stream stream, Serializer.SerializationMode mode, bool xml)
		{
			return xml ? new XmlSerializer(stream, mode, new XmlSerializer.Settings("Root")) : new BinarySerializer(stream, mode, new BinarySerializer.Settings(false));
		}

		/// <summary>
		/// The serializer is disposed before the stream is rewound, but the stream itself stays
		/// open, because the caller goes on to read it.
		/// </summary>
		private static MemoryStream Write<T>(string name, T value, bool xml = false)
		{
			MemoryStream stream = new MemoryStream();
			using (Serializer serializer = Create(stream, Serializer.SerializationMode.Write, xml))
			{
				serializer.SerializeElement(name, value);
			}
			// Without the rewind, a following Read would start at the end of the data and find
			// nothing.
			stream.Position = 0;
			return stream;
		}

		/// <summary>
		/// In read mode, the value passed in is only the current value, and the one returned is
		/// what was read. The class constraint lets null be passed as that starting value.
		/// </summary>
		private static T Read<T>(Stream stream, string name, bool xml = false) where T : class
		{
			using (Serializer serializer = Create(stream, Serializer.SerializationMode.Read, xml))
			{
				T value = null;
				return serializer.SerializeElement(name, value);
			}
		}

		[Fact]
		public void BinaryRoundTripGivesBackAttributesElementsAndCollections()
		{
			Dictionary<StaticString, MarketplaceAdvertisement> advertisements = new Dictionary<StaticString, MarketplaceAdvertisement>
			{
				{ new StaticString("Luxury"), new MarketplaceAdvertisement(2, new StaticString("Luxury"), 5, true, false) },
			};
			// The null item checks that a null entry is written and read back in its place rather
			// than dropped, which is why a count of 2 is asserted.
			List<TradableTransaction> transactions = new List<TradableTransaction>
			{
				new TradableTransaction(TradableTransactionType.Sellout, 1, 12, "Hull", 3f, 0.25f, "Dust"),
				null,
			};
			// The zero and the negative entry check that the array keeps every value as it is, not
			// only positive ones.
			GroundBattleBattleReportUnitCounts counts = new GroundBattleBattleReportUnitCounts { Array = new[] { 4, 0, -1 } };
			// ulong.MaxValue sets every bit of the GUID, so a value cut to fewer bits or read as
			// signed would fail the comparison.
			FleetActionShipComputedCosts costs = new FleetActionShipComputedCosts(new GameEntityGUID(ulong.MaxValue), new[] { new EntityActionComputedCost(new StaticString("Dust"), 7.5f) }, 2f);
			MemoryStream stream = new MemoryStream();
			using (Serializer serializer = new BinarySerializer(stream, Serializer.SerializationMode.Write, new BinarySerializer.Settings(false)))
			{
				serializer.SerializeElement("Advertisements", advertisements);
				serializer.SerializeElement("Transactions", transactions, "Transaction");
				serializer.SerializeElement("Counts", counts);
				serializer.SerializeElement("Costs", costs);
			}

			stream.Position = 0;
			using (Serializer serializer = new BinarySerializer(stream, Serializer.SerializationMode.Read, new BinarySerializer.Settings(false)))
			{
				// The reads follow the writes in the same order and with the same names, including
				// the "Transaction" item name of the list.
				Dictionary<StaticString, MarketplaceAdvertisement> readAdvertisements = serializer.SerializeElement<StaticString, MarketplaceAdvertisement>("Advertisements", null);
				List<TradableTransaction> readTransactions = serializer.SerializeElement<TradableTransaction>("Transactions", (List<TradableTransaction>)null, "Transaction");
				GroundBattleBattleReportUnitCounts readCounts = serializer.SerializeElement("Counts", default(GroundBattleBattleReportUnitCounts));
				FleetActionShipComputedCosts readCosts = serializer.SerializeElement("Costs", (FleetActionShipComputedCosts)null);

				MarketplaceAdvertisement advertisement = Assert.Single(readAdvertisements).Value;
				Assert.Equal(new[] { 2, 5 }, new[] { advertisement.EmpireIndex, advertisement.RemainingLifetime });
				Assert.Equal("Luxury", advertisement.ItemName.ToString());
				Assert.True(advertisement.IsAnonymous);
				Assert.Equal(2, readTransactions.Count);
				Assert.Null(readTransactions[1]);
				TradableTransaction transaction = readTransactions[0];
				Assert.Equal((TradableTransactionType.Sellout, 1, 12, "Hull", 3f, 0.25f, "Dust"),
					(transaction.TradableTransactionType, transaction.EmpireIndex, transaction.Turn, transaction.ReferenceName, transaction.Quantity, transaction.Price, transaction.CurrencyName));
				Assert.Equal(new[] { 4, 0, -1 }, readCounts.Array);
				Assert.Equal((ulong.MaxValue, 2f), ((ulong)readCosts.ShipGUID, readCosts.MovementPointsCost));
				Assert.Equal(("Dust", 7.5f), (readCosts.ComputedCosts[0].ResourceName.ToString(), Assert.Single(readCosts.ComputedCosts).Value));
				// Rewinding puts the reader back on the Advertisements element, so asking there
				// for an int named "Transactions" must throw InvalidDataException rather than
				// return wrong data.
				stream.Position = 0;
				Assert.Throws<InvalidDataException>(() => serializer.SerializeElement<int>("Transactions", 0));
			}
		}

		[Fact]
		public void XmlRoundTripGivesBackAttributesElementsAndCollections()
		{
			Dictionary<StaticString, MarketplaceAdvertisement> advertisements = new Dictionary<StaticString, MarketplaceAdvertisement>
			{
				{ new StaticString("Luxury"), new MarketplaceAdvertisement(2, new StaticString("Luxury"), 5, true, false) },
			};
			List<TradableTransaction> transactions = new List<TradableTransaction>
			{
				new TradableTransaction(TradableTransactionType.Sellout, 1, 12, "Hull <&>", 3f, 0.25f, "Dust"),
				null,
			};
			MemoryStream stream = new MemoryStream();
			using (Serializer serializer = Create(stream, Serializer.SerializationMode.Write, true))
			{
				serializer.SerializeElement("Advertisements", advertisements);
				serializer.SerializeElement("Transactions", transactions, "Transaction");
				// The Vector3 is written through SerializableVector3. The 1e-7f component checks
				// that a small float keeps its exact value through the XML text form.
				serializer.SerializeElement<SerializableVector3>("BoundsMin", new UnityEngine.Vector3(-1.5f, 0f, 1e-7f));
				serializer.SerializeElement("WinnersAndVictories", new Dictionary<int, List<StaticString>> { { 3, new List<StaticString> { new StaticString("Economic"), new StaticString("Score") } } });
				// SerializeTypeName writes the value's type with it, so a reader that only knows
				// object can rebuild a float. The read at 326 passes the same options.
				serializer.SerializeElement<object>("Object", 0.75f, SerializationOption.SerializeTypeName | SerializationOption.Weak);
			}

			stream.Position = 0;
			using (Serializer serializer = Create(stream, Serializer.SerializationMode.Read, true))
			{
				Dictionary<StaticString, MarketplaceAdvertisement> readAdvertisements = serializer.SerializeElement<StaticString, MarketplaceAdvertisement>("Advertisements", null);
				List<TradableTransaction> readTransactions = serializer.SerializeElement<TradableTransaction>("Transactions", (List<TradableTransaction>)null, "Transaction");
				UnityEngine.Vector3 boundsMin = serializer.SerializeElement("BoundsMin", default(SerializableVector3));
				Dictionary<int, List<StaticString>> winners = serializer.SerializeElement<int, List<StaticString>>("WinnersAndVictories", null);
				object variable = serializer.SerializeElement<object>("Object", (object)null, SerializationOption.SerializeTypeName | SerializationOption.Weak);
				serializer.CheckStreamIntegrityAfterSerialization();

				MarketplaceAdvertisement advertisement = Assert.Single(readAdvertisements).Value;
				Assert.Equal((2, 5, "Luxury", true), (advertisement.EmpireIndex, advertisement.RemainingLifetime, advertisement.ItemName.ToString(), advertisement.IsAnonymous));
				Assert.Equal(2, readTransactions.Count);
				Assert.Null(readTransactions[1]);
				TradableTransaction transaction = readTransactions[0];
				Assert.Equal((TradableTransactionType.Sellout, 1, 12, "Hull <&>", 3f, 0.25f, "Dust"),
					(transaction.TradableTransactionType, transaction.EmpireIndex, transaction.Turn, transaction.ReferenceName, transaction.Quantity, transaction.Price, transaction.CurrencyName));
				Assert.Equal((-1.5f, 0f, 1e-7f), (boundsMin.x, boundsMin.y, boundsMin.z));
				Assert.Equal(new[] { "Economic", "Score" }, Assert.Single(winners, pair => pair.Key == 3).Value.ConvertAll(name => name.ToString()));
				Assert.Equal(0.75f, variable);
			}
		}

		[Fact]
		public void DatatableVectorElementReadsItsAttributes()
		{
			// This is read by .NET's own XmlSerializer, not by the framework's, as a datatable is.
			// The vector's components come from the X, Y and Z attributes of the Position element.
			string xml = "<EncounterObstacleDefinition Radius=\"2.5\"><Position X=\"1\" Y=\"-2\" Z=\"0.5\" /></EncounterObstacleDefinition>";
			System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(EncounterObstacleDefinition));

			EncounterObstacleDefinition definition = (EncounterObstacleDefinition)reader.Deserialize(new StringReader(xml));

			Assert.Equal((2.5f, 1f, -2f, 0.5f), (definition.Radius, definition.Position.x, definition.Position.y, definition.Position.z));
		}

		[Fact]
		public void NetworkMessageReadsBackWhatTheMessagingWriterWrote()
		{
			// The GUID's bytes all differ, so bytes read in the wrong order would give a different
			// number. The accented name and the negative value check text encoding and sign.
			FleetActionShipComputedCosts sent = new FleetActionShipComputedCosts(new GameEntityGUID(0x0102030405060708UL), new[] { new EntityActionComputedCost(new StaticString("Énergie"), -1.25f) }, 3.5f);
			MemoryStream stream = new MemoryStream();
			FleetActionShipComputedCosts.Serialize(new Cyrotor.Unity.Messaging.BinaryWriter(stream), sent);
			stream.Position = 0;

			FleetActionShipComputedCosts received = FleetActionShipComputedCosts.Deserialize(new Cyrotor.Unity.Messaging.BinaryReader(stream));

			// The reader must stop exactly where the writer stopped, with no byte left over and
			// none read past the end.
			Assert.Equal(stream.Length, stream.Position);
			Assert.Equal((0x0102030405060708UL, 3.5f), ((ulong)received.ShipGUID, received.MovementPointsCost));
			EntityActionComputedCost cost = Assert.Single(received.ComputedCosts);
			Assert.Equal(("Énergie", -1.25f), (cost.ResourceName.ToString(), cost.Value));
		}

		// A cost's flag that pays it at completion, in its binary form, and the hero that leads a quest's fleet reward, in a save's
		// binary and XML forms, come back as they were written.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CostsKeepTheirCompletionFlagAndAFleetRewardItsHero(bool xml)
		{
			MemoryStream stream = new MemoryStream();
			// Both costs share one stream and are read back in the same order by one reader. If
			// the first Deserialize read more or fewer bytes than its Serialize wrote, the second
			// cost would be read from the wrong offset.
			BinaryWriter writer = new BinaryWriter(stream);
			new ConstructionCost(new StaticString("Dust"), 5f, false, true).Serialize(writer);
			new CustomConstructionCost { XmlSerializableResourceName = "Dust", XmlSerializableInterperterValue = "2", InstantOnCompletion = true }.Serialize(writer);
			stream.Position = 0;
			BinaryReader reader = new BinaryReader(stream);
			ConstructionCost cost = new ConstructionCost();
			cost.Deserialize(reader);
			CustomConstructionCost customCost = new CustomConstructionCost();
			customCost.Deserialize(reader);

			Assert.Equal(("Dust", 5f, false, true), (cost.ResourceName.ToString(), cost.Value, cost.Instant, cost.InstantOnCompletion));
			// Instant is never set on the custom cost, so false here is its default, while
			// InstantOnCompletion must survive the round trip.
			Assert.Equal(("Dust", "2", false, true), (customCost.ResourceName.ToString(), customCost.XmlSerializableInterperterValue, customCost.Instant, customCost.InstantOnCompletion));
			DroppableFleet fleet = Read<DroppableFleet>(Write("Fleet", new DroppableFleet { XmlSerializableHeroDefinitionName = "Hero", ShipDesignNames = new[] { "Design" } }, xml), "Fleet", xml);
			Assert.Equal(("Hero", "Design"), (fleet.HeroDefinitionName.ToString(), Assert.Single(fleet.ShipDesignNames)));
		}

		// A custom population's definition as a save keeps it: its desires come back, and one that a version-2 build wrote, which
		// held none, still reads. Each is read into a definition whose localized name is set, as the test has no localization.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PopulationDefinitionKeepsItsDesires(bool xml)
		{
			PopulationDefinition written = new PopulationDefinition { XmlSerializableName = "Custom", LocalizedName = "Custom", Desires = new[] { new Cyrotor.Unity.Xml.XmlNamedReference("Desire") }, Wills = new[] { new Cyrotor.Unity.Xml.XmlNamedReference("Will") } };
			PopulationDefinition read = ReadPopulation(Write("Population", written, xml), xml);
			Assert.Equal(("Desire", "Will"), (Assert.Single(read.Desires).Name.ToString(), Assert.Single(read.Wills).Name.ToString()));

			if (xml)
			{
				// This is a hand-written version-2 save. It has no Desires element at all, and the
				// elements it does not fill are marked Null="true".
				string save = "<Root><Population Version.PopulationDefinition=\"2\" AffinityName=\"Custom\" UniqueId=\"3\"><AffinityMapping Null=\"true\" /><SupervisorGains Null=\"true\" />"
					+ "<DefaultPolitics Null=\"true\" /><Traits Null=\"true\" /><Wills Count=\"1\"><WillsItem Name=\"Will\" /></Wills><PlanetScoreFormulae Null=\"true\" /><LocalizedName>Custom</LocalizedName></Population></Root>";
				PopulationDefinition old = ReadPopulation(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(save)), true);
				// UniqueId="3" is read into UniquePopulationId, and Desires stays null because the
				// save holds no such element.
				Assert.Equal((3, true, "Will"), (old.UniquePopulationId, old.Desires == null, Assert.Single(old.Wills).Name.ToString()));
			}
		}

		private static PopulationDefinition ReadPopulation(Stream stream, bool xml)
		{
			using (Serializer serializer = Create(stream, Serializer.SerializationMode.Read, xml))
			{
				return serializer.SerializeElement("Population", new PopulationDefinition { LocalizedName = "Custom" });
			}
		}

		[Fact]
		public void ArchiveGivesBackEachEntryByItsName()
		{
			// A random file name in the temporary folder keeps runs from clashing, and the finally
			// block deletes the file even when an assertion fails.
			string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
			try
			{
				using (Archive archive = Archive.Open(path, ArchiveMode.Create))
				{
					MemoryStream stream = Write("Transaction", new TradableTransaction(TradableTransactionType.Buyout, 0, 3, "Food", 10f, 2f, "Dust"));
					// Write leaves the stream at 0, and here it is moved to its end. The entry
					// still reads back whole at 438, so the archive stores the stream's full
					// content and not only what follows its position.
					stream.Position = stream.Length;
					archive.Add("Game.bin", stream, Cyrotor.IO.CompressionMethod.Deflate);
					// An empty stream, stored uncompressed, checks that a zero-length entry is
					// kept and read back with a length of 0.
					archive.Add("Empty.txt", new MemoryStream(), Cyrotor.IO.CompressionMethod.Store);
				}

				using (Archive archive = Archive.Open(path, ArchiveMode.ReadOnly))
				{
					Assert.True(archive.TryGet("Game.bin", out MemoryStream game));
					Assert.Equal("Food", Read<TradableTransaction>(game, "Transaction").ReferenceName);
					Assert.True(archive.TryGet("Empty.txt", out MemoryStream empty));
					Assert.Equal(0, empty.Length);
					// An unknown name makes TryGet return false rather than throw.
					Assert.False(archive.TryGet("Galaxy.bin", out MemoryStream _));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		// A quest's progression range as an older save holds it (version 0: no version attribute, one progress per
		// empire): version 1 reads each empire's start from the range's start; what it writes now keeps each empire's own.
		[Fact]
		public void QuestProgressionRangeFromAnOlderSaveTakesTheRangeStartForEachEmpire()
		{
			// The save has no version attribute, so it reads as version 0. Its range runs from 2
			// to 12, and empire 3 has progressed to 7.
			string save = "<Root><Range CurrentProgress=\"5\" ProgressStartValue=\"2\" ProgressEndValue=\"12\" ProgressionType=\"Ascending\">"
				+ "<CurrentPersonalProgress Count=\"1\"><KeyValuePair Key=\"3\" Value=\"7\" /></CurrentPersonalProgress></Range></Root>";

			QuestProgressionRange range = Read<QuestProgressionRange>(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(save)), "Range", true);
			QuestProgressionRange.EmpireProgression progression = Assert.Single(range.CurrentProgressByEmpire, pair => pair.Key == 3).Value;
			// The empire's start is taken from ProgressStartValue, 2, because the old save stores
			// no per-empire start.
			Assert.Equal((2, 7), (progression.ProgressStart, progression.Progress));
			Assert.True(range.TryGetProgressRatio(3, out float ratio));
			// The ratio is (7 - 2) / (12 - 2) = 5 / 10 = 0.5.
			Assert.Equal(0.5f, ratio);

			// Once written again with the current version, the empire's own start, 4, is stored
			// and read back instead of the range's 2.
			progression.ProgressStart = 4;
			QuestProgressionRange readAgain = Read<QuestProgressionRange>(Write("Range", range, true), "Range", true);
			Assert.Equal((4, 7), (readAgain.CurrentProgressByEmpire[3].ProgressStart, readAgain.CurrentProgressByEmpire[3].Progress));
		}

		// The same class before and after its version 1, as a save written by an older build meets
		// the newer class: version 1 dropped the "Old" element and added "Added", and the Optional
		// "Note" that an older save lacks.
		private class ItemBeforeVersion1 : ISerializable
		{
			/// <summary>
			/// This class has no SerializationVersion attribute, so the data it writes reads back
			/// as version 0, as the test asserts.
			/// </summary>
			public int Kept;

			public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
			{
			}

			public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
			{
				// "Old" is written before "Kept", so any reader of this data has to get past it
				// before it can reach "Kept".
				serializer.SerializeElement("Old", "dropped");
				Kept = serializer.SerializeElement("Kept", Kept);
			}
		}

		/// <summary>
		/// The class is marked as version 1, so data it writes is read back with a version number
		/// of 1.
		/// </summary>
		[SerializationVersion(1)]
		private class Item : ISerializable
		{
			public int Kept;

			public string Added = "default";

			/// <summary>
			/// This field records the version number the data was written with, for the test to
			/// check.
			/// </summary>
			public uint ReadVersion;

			public List<string> Note = new List<string> { "default" };

			public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
			{
			}

			public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
			{
				// The version provider gives the number stored with the data being read, not this
				// class's own number: 0 for data from ItemBeforeVersion1, and 1 for data from this
				// class.
				ReadVersion = versionProvider.GetVersionNumber();
				if (ReadVersion < 1u)
				{
					// Skipping "Old" moves the reader past the dropped element, so that the next
					// read finds "Kept".
					serializer.Skip("Old");
				}
				Kept = serializer.SerializeElement("Kept", Kept);
				// Data from before version 1 has no "Added", so Added keeps its "default" initial
				// value.
				if (ReadVersion >= 1u)
				{
					Added = serializer.SerializeElement("Added", Added);
				}
				// Optional lets the element be missing, and then Note keeps its initial one-item
				// list. An older save lacks "Note", so its Note reads back as "default".
				Note = serializer.SerializeElement("Note", Note, SerializationOption.Optional);
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void OlderVersionReadsWithItsOwnNumberAndKeepsWhatItLacks(bool xml)
		{
			// Old data is written by ItemBeforeVersion1 and read as Item, just as a newer class
			// meets a save from an older build.
			Item fromOldData = Read<Item>(Write("Item", new ItemBeforeVersion1 { Kept = 7 }, xml), "Item", xml);
			Item fromNewData = Read<Item>(Write("Item", new Item { Kept = 8, Added = "written", Note = new List<string> { "noted" } }, xml), "Item", xml);

			Assert.Equal((0u, 7, "default"), (fromOldData.ReadVersion, fromOldData.Kept, fromOldData.Added));
			Assert.Equal((1u, 8, "written"), (fromNewData.ReadVersion, fromNewData.Kept, fromNewData.Added));
			// The old data's Note comes from the field's initializer and not from the stream,
			// while the new data's Note comes back as it was written.
			Assert.Equal(("default", "noted"), (Assert.Single(fromOldData.Note), Assert.Single(fromNewData.Note)));
		}
	}
}
