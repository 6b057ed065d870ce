using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

// Token: 0x02003F76 RID: 16246
[Serializable]
public class EncounterPlayTrajectoryDefinition
{
	// Token: 0x17001ADF RID: 6879
	// (get) Token: 0x0600F6E9 RID: 63209 RVA: 0x004CF831 File Offset: 0x004CDA31
	// (set) Token: 0x0600F6E8 RID: 63208 RVA: 0x004CF828 File Offset: 0x004CDA28
	[XmlAttribute("ArenaTrajectoryName")]
	public string ArenaTrajectoryName
	{
		get
		{
			return this.arenaTrajectoryName;
		}
		set
		{
			this.arenaTrajectoryName = value;
		}
	}

	// Token: 0x0600F6EA RID: 63210 RVA: 0x004CF83C File Offset: 0x004CDA3C
	public void Init(string arenaTrajectoryName)
	{
		// Init appends to Points, so it expects an empty list. It yields one straight segment from
		// (0,0) to (1,0) with zero handles.
		this.arenaTrajectoryName = arenaTrajectoryName;
		this.Points.Add(new Vector2(0f, 0f));
		this.Points.Add(new Vector2(0f, 0f));
		this.Points.Add(new Vector2(0f, 0f));
		this.Points.Add(new Vector2(1f, 0f));
	}

	// Token: 0x04008A18 RID: 35352
	[SerializeField]
	private string arenaTrajectoryName;

	// Token: 0x04008A19 RID: 35353
	[XmlElement("Point")]
	public List<Vector2> Points = new List<Vector2>();
}
