/*
 * Holds the shot definitions read from XML. AddShot creates the list lazily, and
 * PostDeserialization forwards to each shot, skipping a null or empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class DirectorDefinition
{
	[XmlElement(Type = typeof(CameraShotDefinition), ElementName = "Shot")]
	public List<CameraShotDefinition> Shots { get; private set; }

	public void AddShot(CameraShotDefinition shot)
	{
		if (this.Shots == null)
		{
			this.Shots = new List<CameraShotDefinition>();
		}
		this.Shots.Add(shot);
	}

	public void PostDeserialization()
	{
		if (this.Shots == null || this.Shots.Count == 0)
		{
			return;
		}
		for (int i = 0; i < this.Shots.Count; i++)
		{
			this.Shots[i].PostDeserialization();
		}
	}
}
