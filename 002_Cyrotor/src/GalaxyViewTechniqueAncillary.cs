/*
 * Serves as the base for ancillaries that GalaxyViewTechnique loads in Load and unloads in
 * UnloadAncillaries. By default, Load finishes at once and Unload and serialization do nothing.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Serialization;

public class GalaxyViewTechniqueAncillary : Ancillary
{
	public virtual IEnumerator Load()
	{
		yield break;
	}

	public virtual void Unload()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
