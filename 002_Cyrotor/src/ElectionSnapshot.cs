using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Support scores per politics taken from an election, kept as a list that can be saved and
/// enumerated.
/// </summary>
public class ElectionSnapshot : IDisposable, IEnumerable<ElectionSnapshot.PoliticalScore>, ISerializable
{
    #region Public Structs
    /// <summary>
    /// Define a political score in an <see cref="ElectionSnapshot"/>.
    /// </summary>
    public struct PoliticalScore : ISerializable
    {
        /// <summary>
        /// Get the identifier of the politicalscore.
        /// </summary>
        public StaticString PoliticsName;

        /// <summary>
        /// Get the score associated with the political score
        /// </summary>
        public float Score;

        #region ISerializable Members

        public PoliticalScore(StaticString politicsName, float score)
        {
            this.PoliticsName = politicsName;
            this.Score = score;
        }

        /// <summary>
        /// Serialize PoliticalScore's attributes.
        /// </summary>
        public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
        {
            this.PoliticsName = serializer.SerializeAttribute("PoliticsName", this.PoliticsName);
            this.Score = serializer.SerializeAttribute("Score", this.Score); ;
        }

        /// <summary>
        /// Serialize PoliticalScore's element.
        /// </summary>
        public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
        {
            // Nothing to do.
        }

        #endregion
    }
    #endregion

    #region Constructors

    /// <summary>
    /// Create a new Election snapshot.
    /// </summary>
    public ElectionSnapshot()
    {
        this.results = new List<PoliticalScore>();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// True when nothing has been parsed or added.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            return this.results.Count == 0;
        }
    }

    #endregion

    #region Public Methods. Commands

    /// <summary>
    /// Parse an <see cref="ElectionResult"/> to populate this snapshot.
    /// </summary>
    public void ParseElectionResult(ElectionResult electionResult)
    {
        // Clears first, so parsing replaces earlier scores instead of adding to them.
        this.results.Clear();
        // Candidates
        for (int i = 0; i < electionResult.Candidates.Count; i++)
        {
            // Every candidate, active or eliminated, needs Politics set. Support is copied
            // unchanged.
            this.results.Add(new PoliticalScore(electionResult.Candidates[i].Politics.Name, electionResult.Candidates[i].Support));
        }

        // Eliminated candidates
        for (int i = 0; i < electionResult.EliminatedCandidates.Count; i++)
        {
            // Eliminated candidates come after the active ones in the list.
            this.results.Add(new PoliticalScore(electionResult.EliminatedCandidates[i].Politics.Name, electionResult.EliminatedCandidates[i].Support));
        }
    }

    /// <summary>
    /// Add a political score without an election result to parse.
    /// </summary>
    public void AddResultManually(StaticString politicsName, float politicsSupport)
    {
        // Nothing checks for duplicates, so a name added twice is stored twice.
        results.Add(new PoliticalScore(politicsName, politicsSupport));
    }
    /// <summary>
    /// Attempt to get the score of the <see cref="PoliticsDefinition"/> possessing the identifier.
    /// </summary>
    /// <param name="politicsName">The identifier of the political movement to search for.</param>
    /// <param name="score">The score of the political movement if found, 0 otherwise.</param>
    /// <returns>true if the political movement snapshot has been found, false otherwise.</returns>
    public bool TryGetScoreByPolitics(StaticString politicsName, out float score)
    {
        score = 0;
        // Returns the first match. If a name appears more than once, only its earliest score is
        // found.
        for (int i = 0; i < results.Count; i++)
        {
            if (results[i].PoliticsName == politicsName)
            {
                score = results[i].Score;
                return true;
            }
        }
        return false;
    }
    #endregion

    #region IDisposable Members

    /// <summary>
    /// Dispose this instance.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
    }

    #endregion

    #region IEnumerable<T> Members

    /// <summary>
    /// Get the enumerator for this <see cref="ElectionSnapshot"/>.
    /// </summary>
    public IEnumerator<PoliticalScore> GetEnumerator()
    {
        return this.results.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    #endregion

    #region ISerializable Members

    /// <summary>
    /// Serialize this <see cref="ElectionSnapshot"/>'s attributes.
    /// </summary>
    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Nothing to do.
    }

    /// <summary>
    /// Serialize this <see cref="ElectionSnapshot"/>'s elements.
    /// </summary>
    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // On load, the serializer's list replaces results.
        this.results = serializer.SerializeElement<PoliticalScore>("Results", this.results, "Result");
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Dispose this object.
    /// </summary>
    private void Dispose(bool disposing)
    {
        // Runs once. Afterwards results is null, so IsEmpty, enumeration and lookups need an
        // instance that has not been disposed.
        if (!this.disposed)
        {
            if (disposing)
            {
                if (this.results != null)
                {
                    this.results.Clear();
                    this.results = null;
                }
            }
            this.disposed = true;
        }
    }
    #endregion

    #region Fields

    List<PoliticalScore> results;
    bool disposed;

    #endregion
}
