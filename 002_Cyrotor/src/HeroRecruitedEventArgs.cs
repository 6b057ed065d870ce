/*
 * Event payload for a hero recruitment, carrying an empire index, the hero and a gauge index, all
 * fixed at construction.
 */
using System;

public class HeroRecruitedEventArgs : EventArgs
{
    public HeroRecruitedEventArgs(int empireIndex, Hero hero, int gaugeIndex)
    {
        this.EmpireIndex = empireIndex;
        this.Hero = hero;
        this.GaugeIndex = gaugeIndex;
    }

    public int EmpireIndex { get; private set; }

    public Hero Hero { get; private set; }

    public int GaugeIndex { get; private set; }
}
