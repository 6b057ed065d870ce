/*
 * Wraps a single serializable integer layer value.
 */
using System;

[Serializable]
public class LayerIndex
{
	public int Value;
}
