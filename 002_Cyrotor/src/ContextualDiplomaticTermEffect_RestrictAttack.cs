/*
 * A subtype of the restricted-interaction effect with no members of its own.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class ContextualDiplomaticTermEffect_RestrictAttack : ContextualDiplomaticTermEffect_RestrictInteraction
{

}
