// Stand-in for the AI module's battle situation (global namespace, as the game's definitions name it): a
// situation that a module or a battle play suits, by name, read from the definition's XML for the AI.
using System.Xml.Serialization;

public class AIBattleSituation
{
    [XmlText]
    public string Name { get; set; }

    public override string ToString()
    {
        return this.Name;
    }
}
