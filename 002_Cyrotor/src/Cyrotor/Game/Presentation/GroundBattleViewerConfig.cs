/*
 * Timing and placement parameters for the ground battle viewer, read from XML data. They cover
 * phase durations and delays, plus X bounds for the attack, bombardment and spawn zones and Z
 * bounds for the spawn zone, given as Min/Max pairs.
 */
namespace Cyrotor.Game.Presentation
{
    using Cyrotor.Game;
    using System.Xml.Serialization;

    public class GroundBattleViewerConfig : DatatableElement
    {
        /// <summary>
        /// Each property maps to the XML attribute of the same name. An attribute left out keeps 0,
        /// and nothing here checks a Min against its Max.
        /// </summary>
        [XmlAttribute("AttackPhaseDuration")]
        public float AttackPhaseDuration { get; set; }

        [XmlAttribute("AttackZoneXMax")]
        public float AttackZoneXMax { get; set; }

        [XmlAttribute("AttackZoneXMin")]
        public float AttackZoneXMin { get; set; }

        [XmlAttribute("BombardmentExplosionDelayMax")]
        public float BombardmentExplosionDelayMax { get; set; }

        [XmlAttribute("BombardmentExplosionDelayMin")]
        public float BombardmentExplosionDelayMin { get; set; }

        [XmlAttribute("BombardmentTargetDelayMax")]
        public float BombardmentTargetDelayMax { get; set; }

        [XmlAttribute("BombardmentTargetDelayMin")]
        public float BombardmentTargetDelayMin { get; set; }

        [XmlAttribute("BombardmentZoneXMax")]
        public float BombardmentZoneXMax { get; set; }

        [XmlAttribute("BombardmentZoneXMin")]
        public float BombardmentZoneXMin { get; set; }

        [XmlAttribute("ExitBattleDelay")]
        public float ExitBattleDelay { get; set; }

        [XmlAttribute("FirstApproachPhaseDelay")]
        public float FirstApproachPhaseDelay { get; set; }

        [XmlAttribute("FirstApproachPhaseDuration")]
        public float FirstApproachPhaseDuration { get; set; }

        [XmlAttribute("FirstAttackPhaseDelay")]
        public float FirstAttackPhaseDelay { get; set; }

        [XmlAttribute("NextRoundDelay")]
        public float NextRoundDelay { get; set; }

        [XmlAttribute("RoundApproachPhaseDuration")]
        public float RoundApproachPhaseDuration { get; set; }

        [XmlAttribute("SpawnZoneXMax")]
        public float SpawnZoneXMax { get; set; }

        [XmlAttribute("SpawnZoneXMin")]
        public float SpawnZoneXMin { get; set; }

        [XmlAttribute("SpawnZoneZMax")]
        public float SpawnZoneZMax { get; set; }

        [XmlAttribute("SpawnZoneZMin")]
        public float SpawnZoneZMin { get; set; }
    }
}
