/*
 * Runtime AI hint for a quest, copied from a QuestAIHintDefinition and saved with the game data.
 * The definition constructor copies the category, resolution turn range, probability and
 * motivation, while target GUIDs start empty and are filled only by assignment or loading.
 * Attributes carry the scalar values, and elements carry the targets and, from version 1, the
 * resources.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;

[SerializationVersion(1)]
public class QuestAIHint : ISerializable
{
    /// <summary>
    /// Starts with empty arrays rather than null, Minimal category and probability 0.
    /// </summary>
    public QuestAIHint()
    {
        this.Category = QuestAIHintCategory.Minimal;
        this.ResolutionProbability = 0f;
        this.TargetGUIDs = new GameEntityGUID[0];
        this.Resources = new QuestAIHintResources[0];
    }

    public QuestAIHint(QuestAIHintDefinition definition) : this()
    {
        this.Category = definition.Category;
        this.MinResolutionTurn = definition.MinResolutionTurn;
        this.MaxResolutionTurn = definition.MaxResolutionTurn;
        this.ResolutionProbability = definition.ResolutionProbability;
        this.Motivation = definition.Motivation;
        this.TargetGUIDs = new GameEntityGUID[0];
        // Assigns the definition's array reference itself, so both objects share one Resources
        // array; a null definition array becomes an empty one.
        if (definition.Resources != null)
        {
            this.Resources = definition.Resources;
        }
        else
        {
            this.Resources = new QuestAIHintResources[0];
        }
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.Category = serializer.SerializeAttribute<QuestAIHintCategory>("Category", this.Category);
        this.MinResolutionTurn = serializer.SerializeAttribute<int>("MinResolutionTurn", this.MinResolutionTurn);
        this.MaxResolutionTurn = serializer.SerializeAttribute<int>("MaxResolutionTurn", this.MaxResolutionTurn);
        this.ResolutionProbability = serializer.SerializeAttribute<float>("ResolutionProbability", this.ResolutionProbability);
        this.Motivation = serializer.SerializeAttribute<float>("Motivation", this.Motivation);
    }

    /// <summary>
    /// The element key is spelled TargetGUIDS. Version 0 data has no Resources element, so loading
    /// it leaves Resources at its current value.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.TargetGUIDs = serializer.SerializeElement<GameEntityGUID>("TargetGUIDS", this.TargetGUIDs);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1U)
        {
            this.Resources = serializer.SerializeElement<QuestAIHintResources>("Resources", this.Resources);
        }
    }

    public QuestAIHintCategory Category { get; set; }

    public QuestAIHintResources[] Resources { get; set; }

    public int MinResolutionTurn { get; set; }

    public int MaxResolutionTurn { get; set; }

    public float ResolutionProbability { get; set; }

    public float Motivation { get; set; }

    public GameEntityGUID[] TargetGUIDs { get; set; }
}
