using System;
using System.IO;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Serialization;
using UnityEngine;
using Xunit;

namespace Cyrotor.Tests
{
	// The game's saves as the serialization manager registers them: the save folder's archives listed back by their descriptors.
	public class GameSaveTests
	{
		[Fact]
		public void ASaveInTheSaveFolderIsListedWithItsTitleUntilItIsDeleted()
		{
			var manager = new GameObject("Serialization").AddComponent<global::SerializationManager>();
			string title = "Save " + Guid.NewGuid().ToString("N");
			string path = null;
			try
			{
				Coroutine.StartCoroutine(manager.Ignite()).RunUntilIsFinished();
				IGameSerializationService service = Services.GetService<IGameSerializationService>();
				path = service.BuildSaveFilePath(title);
				// The save folder as the application's Awake creates it, which this test runs without.
				Directory.CreateDirectory(Cyrotor.Unity.Framework.Application.GameSaveDirectory);
				Assert.Equal(System.IO.Path.Combine(Cyrotor.Unity.Framework.Application.GameSaveDirectory, title + ".sav"), path);

				// The archive as SaveGame writes it: the descriptor's entry beside the game's.
				var stream = new MemoryStream();
				using (Serializer serializer = service.CreateSerializer(stream, Serializer.SerializationMode.Write, service.SaveFileFormat))
				{
					serializer.SerializeElement("GameSaveDescriptor", new GameSaveDescriptor { Title = title, Turn = 4, Version = Cyrotor.Unity.Framework.Application.Version });
				}
				using (Archive archive = Archive.Open(path, ArchiveMode.Create))
				{
					archive.Add(global::SerializationManager.GameSaveDescriptorFileName + service.SaveFileExtension, stream, CompressionMethod.Deflate);
				}

				GameSaveDescriptor listed = Assert.Single(service.GetAllGameSaveDescriptors(true), descriptor => descriptor.Title == title);
				Assert.Equal((path, 5), (listed.SourceFileName, listed.TurnPlusOne));
				service.DeleteSave(listed);
				Assert.DoesNotContain(service.GetAllGameSaveDescriptors(false), descriptor => descriptor.Title == title);
			}
			finally
			{
				Services.RemoveService<IGameSerializationService>();
				Services.RemoveService<ISerializationService>();
				UnityEngine.Object.Destroy(manager.gameObject);
				if (path != null)
				{
					File.Delete(path);
				}
			}
		}
	}
}
