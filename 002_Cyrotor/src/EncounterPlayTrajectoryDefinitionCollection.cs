using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using UnityEngine;

// Token: 0x02003F77 RID: 16247
public class EncounterPlayTrajectoryDefinitionCollection : DatatableElement
{
	// Token: 0x17001AE0 RID: 6880
	// (get) Token: 0x0600F6EC RID: 63212 RVA: 0x004CF930 File Offset: 0x004CDB30
	// (set) Token: 0x0600F6ED RID: 63213 RVA: 0x004CF938 File Offset: 0x004CDB38
	[XmlElement("PlayVisualTrajectory")]
	public List<EncounterPlayTrajectoryDefinition> Trajectories
	{
		get
		{
			return this.trajectories;
		}
		set
		{
			this.trajectories = value;
		}
	}

	// Token: 0x0600F6EE RID: 63214 RVA: 0x004CF944 File Offset: 0x004CDB44
	public EncounterPlayTrajectoryDefinition GetOrCreateTrajectory(string flotillaName)
	{
		// Only the first entry with a matching name is returned. Nothing is ever created here: a
		// missing name logs an error and returns null, so callers must handle null.
		for (int i = 0; i < this.trajectories.Count; i++)
		{
			if (this.trajectories[i].ArenaTrajectoryName == flotillaName)
			{
				return this.trajectories[i];
			}
		}
		Diagnostics.LogError("Advanced Play Trajectory not found for flotilla {0}", new object[]
		{
			flotillaName
		});
		return null;
	}

	// Token: 0x04008A1A RID: 35354
	[SerializeField]
	private List<EncounterPlayTrajectoryDefinition> trajectories = new List<EncounterPlayTrajectoryDefinition>();

	// Token: 0x04008A1B RID: 35355
	private string fileName = string.Empty;

	// Token: 0x04008A1C RID: 35356
	private string filePath = "Public/";
}
