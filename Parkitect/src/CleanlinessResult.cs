/*
 * Builds a ten-bucket histogram of the guests' cleanliness ratings for the market research graph,
 * each bucket holding a percentage of the sampled population.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CleanlinessResult : GraphResult
{
    [Serialized] public List<Vector2> cleanlinessRatings = new List<Vector2>();

    public override void calculate(float reach)
    {
        Dictionary<int, float> distribution = new Dictionary<int, float>();
        for (int i = 0; i < 10; i++)
        {
            distribution.Add(i, 0);
        }

        List<Guest> population = getPopulation(reach);

        int populationCount = population.Count;
        foreach (var guest in population)
        {
            var val = guest.getCleanlinessRating();
            // The 0–1 rating is scaled to 0–100, then widened by spread, random fuzz and skew into
            // buckets 10 points wide, clamped to 0..9. Example: 0.42 with spread 20, skew 0 and
            // fuzz of −3 and +2 covers buckets 2 to 5.
            int lowFuzzyedVal = Mathf.Clamp(Mathf.FloorToInt((val * 100 - spread / 2 + UnityEngine.Random.Range(-fuzzyRange, 0) + skew) / 10), 0, 9);
            int highFuzzyedVal = Mathf.Clamp(Mathf.FloorToInt((val * 100 + spread / 2 + UnityEngine.Random.Range(0, fuzzyRange) + skew) / 10), 0, 9);

            for (int i = lowFuzzyedVal; i <= highFuzzyedVal; i++)
            {
                // Each guest's share is split evenly over its buckets, so each guest adds 100 /
                // populationCount in total and the buckets sum to 100; an empty population leaves
                // every bucket at zero.
                distribution[i] += (1f / (highFuzzyedVal - lowFuzzyedVal + 1)) / populationCount * 100;
            }
        }

        cleanlinessRatings = distribution.Select(c => new Vector2(c.Key, c.Value)).ToList();
    }

    public override String getGraphTitle()
    {
        return I18N.GetString("Cleanliness Rating");
    }

    public override string getYAxisTitle()
    {
        return I18N.GetString("Guest %");
    }

    public override string getXAxisTitle()
    {
        return I18N.GetString("Cleanliness Rating");
    }

    public override List<Vector2> getResults()
    {
        return cleanlinessRatings;
    }
}
