using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Dumps the current game into the dump files folder: its binary dump, whose checksum is what the
/// clients compare with the server's, and its text dump beside it. A dump is named after the turn
/// and the tag, "007TurnEnded" for the end of turn 7.
/// </summary>
public class GameDiagnosticsManager : Manager, IGameDiagnosticsService
{
	private IGameService gameService;

	public override IEnumerator BindServices()
	{
		yield return base.BindServices();
		yield return this.BindService<IGameService>((IGameService service) => this.gameService = service);
		Services.AddService<IGameDiagnosticsService>(this);
	}

	public void ClearDumpFiles()
	{
		if (Directory.Exists(GameDiagnosticsManager.DumpFilesDirectory))
		{
			foreach (string file in Directory.GetFiles(GameDiagnosticsManager.DumpFilesDirectory))
			{
				File.Delete(file);
			}
		}
	}

	public string ComputeChecksum()
	{
		return GameDiagnosticsManager.Checksum(this.Game.DumpAsBytes());
	}

	public string Dump(string tag)
	{
		Game game = this.Game;
		byte[] bytes = game.DumpAsBytes();
		StringBuilder content = new StringBuilder();
		game.DumpAsText(content, string.Empty);

		string path = System.IO.Path.Combine(GameDiagnosticsManager.DumpFilesDirectory, string.Format("{0:D3}{1}", game.Turn, tag));
		Directory.CreateDirectory(GameDiagnosticsManager.DumpFilesDirectory);
		File.WriteAllBytes(path + ".bin", bytes);
		File.WriteAllText(path + ".txt", content.ToString());
		return GameDiagnosticsManager.Checksum(bytes);
	}

	public string RetrieveDumpPath(string name)
	{
		string path = System.IO.Path.Combine(GameDiagnosticsManager.DumpFilesDirectory, name + ".bin");
		return File.Exists(path) ? path : null;
	}

	/// <summary>
	/// The game's dump files folder, where the desynchronisation reports go too.
	/// </summary>
	private static string DumpFilesDirectory
	{
		get
		{
			return System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameDirectory, "Dump Files");
		}
	}

	private Game Game
	{
		get
		{
			return this.gameService.Game as Game;
		}
	}

	private static string Checksum(byte[] bytes)
	{
		using (MD5 md5 = MD5.Create())
		{
			return string.Concat(md5.ComputeHash(bytes).Select(iterator => iterator.ToString("x2")).ToArray());
		}
	}
}
