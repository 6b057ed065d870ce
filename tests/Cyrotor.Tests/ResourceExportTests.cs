using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// Resource export: the main menu's Resources export lists the game's ship and weapon art (blank placeholders) and exports the
	// chosen one, its textures and its mesh (Collada), under the game folder's "Resources Export".
	[Collection("Unity frame loop")]
	public class ResourceExportTests
	{
		const int MaximumFrames = 20000;

		[Fact]
		public void TheExportScreenListsTheBlankShipAndWeaponAndExportsTheShipsMeshAndTexture()
		{
			string exportFolder = null;
			try
			{
				using (new Definitions.ProgramRun())
				{
					exportFolder = System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Resources Export");
					int frames = 0;
					MainMenuTests.Click(MainMenuTests.MainMenu(ref frames), "MainMenuResourcesExport");
					ResourcesExportScreen screen = Gui.GuiService.GetWindow<ResourcesExportScreen>();
					PlayerLoop.Run(() => screen.ResourcesTable.GetChildren<ResourceExportItem>().Count == 2 || ++frames > MaximumFrames);
					Assert.Equal(new[] { "BlankShip", "BlankWeapon" }, screen.ResourcesTable.GetChildren<ResourceExportItem>().Select(item => item.ResourceTitleLabel.Text));

					screen.ResourcesTable.GetChildren<ResourceExportItem>()[0].SendMessage("OnToggleClickCb");
					screen.ResourceExportPanel.SendMessage("OnExportAllCb");
					string mesh = System.IO.Path.Combine(exportFolder, "BlankShip", "BlankShip.dae");
					PlayerLoop.Run(() => (File.Exists(mesh) && !screen.ResourceExportPanel.ExportInProgress) || ++frames > MaximumFrames);
					// One triangle (three indices); the scene's node link ("#Mesh-node", the renderer's name) finds its node.
					Assert.Contains("<triangles count=\"1\" material=\"BlankShip-sharedmaterial\">", File.ReadAllText(mesh));
					Assert.Contains("<node id=\"Mesh-node\" name=\"Mesh-node\">", File.ReadAllText(mesh));
					// The texture's PNG is a readable image of its pixels (the blank placeholder's four by four).
					BigGustave.Png texture = BigGustave.Png.Open(File.ReadAllBytes(System.IO.Path.Combine(exportFolder, "BlankShip", "Resources", "Textures", "BlankShipTexture.png")));
					Assert.Equal((4, 4), (texture.Width, texture.Height));
				}
			}
			finally
			{
				if (exportFolder != null && Directory.Exists(exportFolder))
					Directory.Delete(exportFolder, true);
			}
		}
	}
}
