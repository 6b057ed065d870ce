/*
 * Writes datatable XML into a fresh temporary directory, loads it through Databases.LoadDatabase
 * and reads it back through the typed database. Databases is global, so each fact records
 * CurrentRevision first; in finally it rolls back to that revision and deletes the directory,
 * leaving no loaded data for other tests.
 */
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Xunit;

namespace Cyrotor.Tests
{
	// The datatables that the runtime's DatabasePlugin loads from XML files, one revision per module.
	public class DatabasesTests
	{
		/// <summary>
		/// Wraps the given elements in a Datatable root after an XML declaration and returns the
		/// file's path.
		/// </summary>
		private static string WriteDatatable(string directory, string fileName, string pairs)
		{
			string path = System.IO.Path.Combine(directory, fileName);
			File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Datatable>" + pairs + "</Datatable>");
			return path;
		}

		[Fact]
		public void ADatatableLoadedFromXmlIsFoundByNameAndARollbackUndoesTheRevisionsLoadedSince()
		{
			string directory = Directory.CreateTempSubdirectory().FullName;
			int revision = Databases.CurrentRevision;
			try
			{
				string first = WriteDatatable(directory, "First.xml", "<LocalizationPair Name=\"%Title\">Stars</LocalizationPair><LocalizationPair Name=\"%Quit\">Quit</LocalizationPair>");
				Assert.True(Databases.LoadDatabase(typeof(LocalizationDatatableElement), first, null, null));
				// The first load is committed; the revision read just before the second load marks
				// where that load begins.
				Databases.Commit();

				// The handle is taken once and still sees the later loads and rollbacks, as the
				// later reads through it show.
				IDatabase<LocalizationDatatableElement> database = Databases.GetDatabase<LocalizationDatatableElement>();
				Assert.Equal("Stars", database.GetValue("%Title").Value.ToString());
				// An unknown name gives null, not an exception.
				Assert.Null(database.GetValue("%Missing"));

				string second = WriteDatatable(directory, "Second.xml", "<LocalizationPair Name=\"%Title\">Galaxy</LocalizationPair>");
				int moduleRevision = Databases.CurrentRevision;
				Assert.True(Databases.LoadDatabase(typeof(LocalizationDatatableElement), second, null, null));
				// A second file with the same name replaces the value; a Length of 2 shows %Title
				// was overwritten rather than added beside %Quit.
				Assert.Equal("Galaxy", database.GetValue("%Title").Value.ToString());
				Assert.Equal(2, database.GetValues().Length);

				// Rolling back to the revision before the second load brings back Stars.
				Databases.RollbackTo(moduleRevision);
				Assert.Equal("Stars", database.GetValue("%Title").Value.ToString());

				// An unclosed element makes the load return false and leaves the loaded value as
				// it was.
				string broken = WriteDatatable(directory, "Broken.xml", "<LocalizationPair Name=\"%Title\">");
				Assert.False(Databases.LoadDatabase(typeof(LocalizationDatatableElement), broken, null, null));
				Assert.Equal("Stars", database.GetValue("%Title").Value.ToString());
			}
			finally
			{
				Databases.RollbackTo(revision);
				Directory.Delete(directory, true);
			}
		}

		[Fact]
		public void ASimulationDescriptorLoadedFromXmlGivesAnObjectItsPropertyAndModifier()
		{
			string directory = Directory.CreateTempSubdirectory().FullName;
			int revision = Databases.CurrentRevision;
			try
			{
				// One class descriptor: Food with base 2 and a modifier that multiplies it by 3.
				string path = WriteDatatable(directory, "SimulationDescriptors.xml", "<SimulationDescriptor Name=\"ClassTestPlanet\" Type=\"Class\">" +
					"<SimulationPropertyDescriptors><SimulationPropertyDescriptor Name=\"Food\" BaseValue=\"2\" MinValue=\"Negative\"/></SimulationPropertyDescriptors>" +
					"<SimulationModifierDescriptors><SingleSimulationModifierDescriptor TargetProperty=\"Food\" Operation=\"Multiplication\" Value=\"3\"/></SimulationModifierDescriptors>" +
					"</SimulationDescriptor>");
				Assert.True(Databases.LoadDatabase(typeof(SimulationDescriptor), path, null, null));

				SimulationDescriptor descriptor = Databases.GetDatabase<SimulationDescriptor>().GetValue("ClassTestPlanet");
				Assert.Equal("Class", descriptor.Type.ToString());
				SimulationObject planet = new SimulationObject("Planet");
				planet.AddDescriptor(descriptor);
				planet.Refresh();
				// After Refresh the modifier is applied: 2 × 3 = 6.
				Assert.Equal(6f, planet.GetPropertyValue("Food"));
			}
			finally
			{
				Databases.RollbackTo(revision);
				Directory.Delete(directory, true);
			}
		}
	}
}
