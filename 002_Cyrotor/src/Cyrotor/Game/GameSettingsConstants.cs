/*
 * Shared names for the galaxy shape, galaxy size and tutorial mode settings, plus the tutorial
 * mode's values None, Beginner, Advanced and Expert, as StaticString constants.
 */
namespace Cyrotor.Game
{
    using Cyrotor;

    public static class GameSettingsConstants
    {
        public static readonly StaticString GalaxyShape = "GalaxyShape";
        public static readonly StaticString GalaxySize = "GalaxySize";
        public static readonly StaticString TutorialAdvanced = "Advanced";
        public static readonly StaticString TutorialBeginner = "Beginner";
        public static readonly StaticString TutorialExpert = "Expert";
        public static readonly StaticString TutorialMode = "TutorialMode";
        public static readonly StaticString TutorialNone = "None";
    }
}
