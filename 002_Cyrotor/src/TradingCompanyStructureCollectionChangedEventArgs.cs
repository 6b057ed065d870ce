/*
 * Reports a change to a trading company's structures, keeping the structure as the base element
 * and the company alongside it.
 */
using System.ComponentModel;

public class TradingCompanyStructureCollectionChangedEventArgs : CollectionChangeEventArgs
{

    public TradingCompanyStructureCollectionChangedEventArgs(TradingCompany tradingCompany, TradingCompanyStructure tradingCompanyStructure, CollectionChangeAction action)
        : base(action, tradingCompanyStructure)
    {
        this.TradingCompany = tradingCompany;
    }

    public TradingCompany TradingCompany { get; private set; }

    /// <summary>
    /// Casts the base element back with as, so it yields null if the element is not a
    /// TradingCompanyStructure.
    /// </summary>
    public TradingCompanyStructure TradingCompanyStructure { get { return this.Element as TradingCompanyStructure; } }

}
