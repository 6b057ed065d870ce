namespace Generator.Quantifiers
{
  using UnityEngine;

  /// <summary>
  /// component that can be added to a generator to apply a product with the generator's result
  /// </summary>
	public abstract class Multiplier :
    Adjunct
  {
    /// <summary>
    /// Read on every quantity determination, so it may change between calls.
    /// </summary>
    public abstract float Factor
    {
      get;
    }
  }
}
