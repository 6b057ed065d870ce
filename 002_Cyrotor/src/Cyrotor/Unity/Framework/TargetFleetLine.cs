/*
 * One line describing a garrison's fleet: its title, command points as current/max followed by the
 * colored command point symbol, and health as current/max. A gauge is filled by the health ratio,
 * and a tooltip, when present, targets the garrison in its displayed empire's context. The command
 * point GUI element is looked up by name once and reused on later binds.
 */
namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using Cyrotor.Extensions;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Unity.Simulation;
    using UnityEngine;

    public class TargetFleetLine : GuiBehaviour
    {
        public static readonly StaticString MaxCommandPointName = "MaximumCommandPoints";

        public static readonly string CommandPointFormat = "{0}/{1} {2}";

        public static readonly string HPFormat = "{0}/{1}";

        public AgePrimitiveLabel FleetTitle;

        public AgePrimitiveLabel CommandPointLabel;

        public ProgressGauge HealthGauge;

        public AgePrimitiveLabel HealthLabel;

        public AgeTooltip Tooltip;

        private ExtendedGuiElement commandPointGuiElement;

        public GuiGarrison GuiGarrison { get; private set; }

        /// <summary>
        /// Lazily cached lookup; while the result is null the lookup runs again on every access.
        /// </summary>
        private ExtendedGuiElement CommandPointGuiElmt
        {
            get
            {
                if (this.commandPointGuiElement == null)
                {
                    this.commandPointGuiElement = Gui.GetExtendedGuiElement(MaxCommandPointName);
                }

                return this.commandPointGuiElement;
            }
        }

        public void Bind(GuiGarrison garrison)
        {
            this.GuiGarrison = garrison;

            this.FleetTitle.Text = garrison.Title;
            var cP = garrison.CommandPoints.ToInt();
            var maxCp = garrison.MaximumCommandPoints.ToInt();
            string commandPointsSymbol = Gui.ColorizeText(this.CommandPointGuiElmt.SymbolString, this.CommandPointGuiElmt.Color);
            // Gives text such as 3/5 followed by the colored symbol string.
            CommandPointLabel.Text = string.Format(CommandPointFormat, cP, maxCp, commandPointsSymbol);

            var h = garrison.Health;
            var maxHp = garrison.MaximumHealth;

            this.HealthLabel.Text = string.Format(HPFormat, h.ToInt(), maxHp.ToInt());
            // The gauge runs from 0 to 1 and gets health over maximum health: 30 of 120 fills it
            // to 0.25.
            this.HealthGauge.Refresh(0f, 1f, h / maxHp, 0f);

            // Tooltip
            if (this.Tooltip != null)
            {
                Tooltip.Content = this.GuiGarrison.Name;
                Tooltip.Class = this.GuiGarrison.TooltipClass;
                Tooltip.Target = this.GuiGarrison;
                Tooltip.Context = this.GuiGarrison.DisplayedEmpire;
            }
        }
    }
}
