/*
 * Runs a statistics pass over the configuration's weight tables: it simulates NodeTestAmount star
 * systems, drawing a star type, a planet count, then a type and size for each planet, and logs how
 * often each outcome occurred. Tables are found by naming pattern and keyed by the text before the
 * first underscore, or, for size tables, by the planet type they serve. All draws use one
 * Randomizer seeded from the context's Seed. Execute reads the weight tables at call time, so
 * configuration data has to be loaded first.
 */
namespace Generator
{
  using UnityEngine;
  using CoreUtils;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  [DisallowMultipleComponent]
  [RequireComponent(typeof(GenerationManager))]
  public class StarPlanetWeightTableAnalyzer : MonoBehaviour
  {
    protected struct PlanetEntry
    {
      public string PlanetType;
      public string PlanetSize;
    }

    protected struct StarEntry
    {
      public string StarType;
      public List<PlanetEntry> Planets;
    }

    protected Dictionary<string, WeightTable> tables;
    private Randomizer random;

    public int NodeTestAmount = 1000;

    public void Execute()
    {
      // Zero or negative amounts log nothing and leave tables and random untouched.
      if (NodeTestAmount < 1)
      {
        return;
      }

      tables = GetComponent<Context>().GetComponent<ConfigurationManager>().Data.WeightTables;
      random = new Randomizer(GetComponent<Context>().Seed);

      var planetAmountInfo = new Dictionary<string, int>();

      // Planet quantity tables must return one of these five tags; any other tag throws a
      // KeyNotFoundException at lookup.
      planetAmountInfo.Add("PlanetQuantityOne", 1);
      planetAmountInfo.Add("PlanetQuantityTwo", 2);
      planetAmountInfo.Add("PlanetQuantityThree", 3);
      planetAmountInfo.Add("PlanetQuantityFour", 4);
      planetAmountInfo.Add("PlanetQuantityFive", 5);

      // Names are cut at the first underscore, so a star type with both a PlanetTypes and a
      // PlanetQuantity table appears twice; StarTypes_Normal fails the suffix test and is left
      // out.
      var starNames = new List<string>(tables.Keys.Where(n => n.StartsWith("StarType")).Where(n => (n.EndsWith("PlanetTypes") || n.EndsWith("PlanetQuantity"))).Select(n => n.Substring(0, n.IndexOf("_"))));

      WeightTable normalTable = null;
      tables.TryGetValue("StarTypes_Normal", out normalTable);
      // Without a StarTypes_Normal table every collected name gets weight 1, so a name listed
      // twice is drawn twice as often.
      if (normalTable == null)
      {
        normalTable = new WeightTable
        {
          Entries = new List<WeightTable.Entry>(starNames.Select(
            n => new WeightTable.Entry
            {
              Tag = n,
              Weight = 1f
            }
          ))
        };
      }

      // Weights are taken in entry order, so the selector's index maps straight back to the same
      // entry below.
      var starSelector = new WeightedRandomSelector(random, normalTable.Entries.Select(e => e.Weight));

      var quantityTables = new Dictionary<string, WeightTable>();
      foreach (var n in tables.Keys)
      {
        if (n.StartsWith("StarType") && n.EndsWith("_PlanetQuantity"))
        {
          // Dictionary.Add throws if two tables share the same prefix before the first underscore.
          quantityTables.Add(n.Substring(0, n.IndexOf("_")), tables[n]);
        }
      }

      var planetTypeTables = new Dictionary<string, WeightTable>();
      foreach (var n in tables.Keys)
      {
        if (n.StartsWith("StarType") && n.EndsWith("_PlanetTypes"))
        {
          planetTypeTables.Add(n.Substring(0, n.IndexOf("_")), tables[n]);
        }
      }

      var sizeTables = new Dictionary<string, WeightTable>();
      foreach (var n in tables.Keys)
      {
        if (n.StartsWith("Planet") && n.EndsWith("Size"))
        {
          // Size tables are keyed by planet type tag: a table named PlanetRockySize is cut to
          // Rocky and stored under PlanetTypeRocky.
          sizeTables.Add("PlanetType" + n.Substring(0, n.IndexOf("Size")).Substring("Planet".Count()), tables[n]);
        }
      }

      var starTypeQuantities = new Dictionary<string, int>();
      var planetQuantities = new Dictionary<int, int>();
      var planetTypesQuantities = new Dictionary<string, int>();
      var planetSizes = new Dictionary<string, int>();

      var stars = new List<StarEntry>();

      for (int n = 0; n < NodeTestAmount; ++n)
      {
        var star = new StarEntry()
        {
          Planets = new List<PlanetEntry>()
        };

        // A star type without a matching quantity, planet type or size table throws at the
        // dictionary lookups below.
        star.StarType = normalTable.Entries.ElementAt(starSelector.GetRandomIndex()).Tag;

        if (!starTypeQuantities.ContainsKey(star.StarType))
        {
          starTypeQuantities.Add(star.StarType, 0);
        }

        var quantityTag = GetRandomItem(quantityTables[star.StarType]);
        var planetAmount = planetAmountInfo[quantityTag];
        for (int m = 0; m < planetAmount; ++m)
        {
          var planet = new PlanetEntry()
          {
            PlanetType = GetRandomItem(planetTypeTables[star.StarType]),
          };

          planet.PlanetSize = GetRandomItem(sizeTables[planet.PlanetType]);

          star.Planets.Add(planet);
          if (!planetTypesQuantities.ContainsKey(planet.PlanetType))
          {
            planetTypesQuantities.Add(planet.PlanetType, 0);
          }
          ++planetTypesQuantities[planet.PlanetType];

          if (!planetSizes.ContainsKey(planet.PlanetSize))
          {
            planetSizes.Add(planet.PlanetSize, 0);
          }
          ++planetSizes[planet.PlanetSize];
        }

        stars.Add(star);

        ++starTypeQuantities[star.StarType];

        if (!planetQuantities.ContainsKey(planetAmount))
        {
          planetQuantities.Add(planetAmount, 0);
        }
        ++planetQuantities[planetAmount];
      }

      // Total planets is the sum of count times systems: 300 two-planet and 100 three-planet
      // systems give 900.
      int planetCount = planetQuantities.Keys.Sum(k => planetQuantities[k] * k);

      DebugTrace.Log($"Weight Table Analysis on {NodeTestAmount} stars and {planetCount} planets");

      foreach (var k in starTypeQuantities.Keys.OrderByDescending(k => starTypeQuantities[k]).ToList())
      {
        DebugTrace.Log($"{k} : {starTypeQuantities[k]} ({100f * starTypeQuantities[k] / NodeTestAmount}%)");
      }

      foreach (var k in planetQuantities.Keys.OrderByDescending(k => planetQuantities[k]).ToList())
      {
        DebugTrace.Log($"{planetQuantities[k]} systems with {k} planets");
      }

      foreach (var k in planetTypesQuantities.Keys.OrderByDescending(k => planetTypesQuantities[k]).ToList())
      {
        // Percentages divide by planetCount; when no planet was drawn these dictionaries are empty
        // and the loops never divide.
        DebugTrace.Log($"{k} : {planetTypesQuantities[k]} ({100f * planetTypesQuantities[k] / planetCount}%)");
      }

      foreach (var k in planetSizes.Keys.OrderByDescending(k => planetSizes[k]).ToList())
      {
        DebugTrace.Log($"{k} : {planetSizes[k]} ({100f * planetSizes[k] / planetCount}%)");
      }
    }

    private string GetRandomItem(WeightTable table)
    {
      // A fresh selector is built per draw, sharing the class-level random.
      var selector = new WeightedRandomSelector(random, table.Entries.Select(e => e.Weight));
      return table.Entries.ElementAt(selector.GetRandomIndex()).Tag;
    }
  }
}
