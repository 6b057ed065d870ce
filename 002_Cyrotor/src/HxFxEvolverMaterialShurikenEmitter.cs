/*
 * Declares an HxFxEvolverMaterial subclass that adds no members of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;

public class HxFxEvolverMaterialShurikenEmitter : HxFxEvolverMaterial
{
}
