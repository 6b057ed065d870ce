/*
 * Event payload for a change in a hero's level, carrying the hero with its level before and after,
 * all fixed at construction.
 */
using System;

public class HeroLevelupEventArgs : EventArgs
{
    public HeroLevelupEventArgs(Hero hero, int previousLevel, int newLevel)
    {
        this.Hero = hero;
        this.PreviousLevel = previousLevel;
        this.NewLevel = newLevel;
    }

    public Hero Hero { get; private set; }

    public int PreviousLevel { get; private set; }

    public int NewLevel { get; private set; }
}
