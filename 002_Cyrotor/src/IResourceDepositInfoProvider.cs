/*
 * Exposes exploited and total counts for resource deposits and for resource quantities.
 */
using Cyrotor;
public interface IResourceDepositInfoProvider
{
  int ExploitedDepositCount { get; }

  int TotalDepositCount { get; }

  int ExploitedResourceQuantity { get; }

  int TotalResourceQuantity { get; }

}
