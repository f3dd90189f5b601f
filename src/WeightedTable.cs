/*
 * Fixed-capacity table that picks a random value with probability proportional to its integer
 * weight. Values and weights sit in parallel arrays, filled in insertion order up to entriesUsed.
 * Every mutator recomputes the cached weight sum that Get draws against.
 */
using System;



public class WeightedTable<T>
{
    public int[] weights;
    public T[] values;

    int maxEntries;
    public int entriesUsed;
    int sumOfWeights;
    public int SumOfWeights { get { return sumOfWeights; } }

    public WeightedTable(int maxEntries)
    {
        weights = new int[maxEntries];
        values = new T[maxEntries];
        this.maxEntries = maxEntries;
    }

    static System.Random rand = new System.Random();

    public bool AddEntry(T value, int weight)
    {
        if (entriesUsed == maxEntries) //Adding too many entries
            return false;

        weights[entriesUsed] = weight;
        values[entriesUsed] = value;
        entriesUsed++;
        RecalculateSumOfWeight();

        return true;
    }

    public void SetEntryWeight(T value, int weight)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(values[i], value))
            {
                weights[i] = weight;
                break;
            }
        }

        RecalculateSumOfWeight();
    }

    public int GetEntryWeight(T value)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(values[i], value))
            {
                return weights[i];
            }
        }

        return 0;
    }

    /// <summary>
    /// The slot is emptied and given weight 0, but entriesUsed is not reduced, so AddEntry never
    /// reuses the slot. Get skips it because its weight is zero.
    /// </summary>
    public void RemoveEntry(T value)
    {
        for (int i = 0; i < values.Length; i++)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(values[i], value))
            {
                values[i] = default(T);
                weights[i] = 0;
                break;
            }
        }

        RecalculateSumOfWeight();
    }

    public void RecalculateSumOfWeight()
    {
        if (entriesUsed >= weights.Length) entriesUsed = weights.Length;

        sumOfWeights = 0;

        for (int i = 0; i < entriesUsed; i++)
        {
            sumOfWeights += weights[i];
        }
    }

    /// <summary>
    /// Draws an index in [0, sum) and walks the entries, subtracting weights. With weights 1 and 3
    /// the sum is 4: index 0 picks the first value, and indexes 1 to 3 pick the second (1 - 1 = 0
    /// &lt; 3). A capacity-1 table returns slot 0 without checking weights; a zero sum returns
    /// default(T).
    /// </summary>
    public T Get()
    {
        if (maxEntries == 1)
            return values[0];

        if (sumOfWeights == 0)
            return default(T);

        int index = rand.Next(0, sumOfWeights);

        for (int i = 0; i < entriesUsed; i++)
        {
            if (weights[i] == 0) continue;

            if (index < weights[i])
                return values[i];

            index -= weights[i];
        }

        return default(T);
    }
}
