/*
 * Pairs a resource name with a stock amount that can be read and written.
 */
using Cyrotor;
public interface IStock
{
  StaticString ResourceName { get; }

  float Stock { get; set; }
}
