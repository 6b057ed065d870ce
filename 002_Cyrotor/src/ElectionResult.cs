/*
 * Holds the outcome of an election: the active and eliminated candidates with their support, each
 * representative's vote, a happiness malus per entity GUID, and the vote redirections between
 * politics. Callers size the candidate list with ResetCandidatesCount and then fill entries by
 * index through setters that skip out-of-range indices. MarkCandidateAsEliminated moves entries
 * from the active list to the eliminated list. Pack and Unpack write and read the whole result as
 * a binary stream in one fixed order. Politics are stored by name and resolved through the
 * politics database, and council owners are stored by GUID and resolved through the entity
 * repository, so Pack and Unpack must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Contains the result of an election process.
/// </summary>
public class ElectionResult : IDisposable, ICloneable
{
	#region Structures
	/// <summary>
	/// Records that votes for one politics are counted toward another. Both ends are readonly, so a
	/// redirection cannot change after it is built.
	/// </summary>
	public struct VoteRedirection
	{
		public readonly PoliticsDefinition From;
		public readonly PoliticsDefinition To;

		public VoteRedirection(PoliticsDefinition from, PoliticsDefinition to)
		{
			this.From = from;
			this.To = to;
		}

        /// <summary>
        /// Prints as "From -&gt; To", using each definition's own ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} -> {1}", From, To);
        }
	}
	#endregion

	#region Constructors

	/// <summary>
	/// Candidates is not created here and stays null until ResetCandidatesCount or Unpack runs;
	/// CandidatesCount reports 0 meanwhile, so every index setter does nothing.
	/// </summary>
	public ElectionResult()
	{
        RepresentativeVotes = new Dictionary<Representative, PoliticsDefinition>();
        EliminatedCandidates = new List<CandidateData>();
		SystemHappinessMalus = new Dictionary<GameEntityGUID, float>();
        VoteRedirections = new List<VoteRedirection>();
	}

    #endregion

    #region Public Class Candidate data

	/// <summary>
	/// Per-candidate record, filled field by field by the ElectionResult setters. It also carries a
	/// key/value store of editor strings that is packed with it.
	/// </summary>
	public class CandidateData : IDisposable, ICloneable
	{
        public CandidateData()
        {
        }

        public StaticString Affinity { get; set; }
        public PoliticsDefinition Politics { get; set; }
        public float TransitionalSupport { get; set; }
        public float Support { get; set; }
        public int Supporters { get; set; }
        public GameEntityGUID GUID { get; set; }
        public string CharacterName { get; set; }
        public StaticString GuiElementName { get; set; }
        public int ExperienceGain { get; set; }

        /// <summary>
        /// Inserts the value, or overwrites it if the key exists, so repeated calls with one key
        /// keep only the last value.
        /// </summary>
        public void SetEditorData(StaticString key, string value)
        {
            if (!editorData.ContainsKey(key))
                editorData.Add(key, value);
            else
                editorData[key] = value;
        }

        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public string GetEditorData(StaticString key)
        {
            string value = null;
            editorData.TryGetValue(key, out value);
            return value;
        }

        public bool HasEditorData(StaticString key)
        {
            return editorData.ContainsKey(key);
        }

        public void ClearDebugData()
        {
            this.editorData.Clear();
        }

        #region ICloneable members

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares this instance's editor-data dictionary
        /// and definition references; an editor-data change made through either one shows in both.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Affinity and Politics are each written behind a presence flag so that Unpack can restore
        /// null. Politics is written by Name only, and the stream order here must match Unpack
        /// exactly.
        /// </summary>
        public void Pack(BinaryWriter writer)
		{
            writer.Write(Affinity != null);
            if (Affinity != null)
                writer.Write(Affinity.ToString());

            writer.Write(Politics != null);
            if (Politics != null)
                writer.Write(Politics.Name);

            writer.Write(TransitionalSupport);
            writer.Write(Support);
            writer.Write(Supporters);
            writer.Write((UInt64)GUID);
            writer.Write(CharacterName);
            writer.Write(GuiElementName);

            // The entry count goes first so that Unpack knows how many key/value string pairs to
            // read.
            writer.Write(editorData.Count);
            foreach (var pair in editorData)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value);
            }

			// ExperienceGain comes after the editor data, so Unpack reads it last.
			writer.Write(ExperienceGain);
        }

		public void Unpack(BinaryReader reader)
		{
            // The boolean flag written by Pack tells whether an affinity string follows; when it
            // is false Affinity is left unchanged.
            if (reader.ReadBoolean()) this.Affinity = reader.ReadString();
            
            bool hasPolitics = reader.ReadBoolean();
            if (hasPolitics)
            {
                StaticString staticString = reader.ReadString();
                IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
                PoliticsDefinition politicsDefinition = null;
                // An unknown politics name is logged and Politics becomes null, but reading
                // continues, because the name's bytes have already been consumed and the stream
                // stays aligned.
                if (!database.TryGetValue(staticString, out politicsDefinition))
                {
                    Diagnostics.LogError("The PoliticsDefinitions.xml does not define a politics called {0}", staticString);
                }
                this.Politics = politicsDefinition;
            }

            this.TransitionalSupport = reader.ReadSingle();
            this.Support = reader.ReadSingle();
            this.Supporters = reader.ReadInt32();
            this.GUID = (GameEntityGUID)reader.ReadUInt64();
            this.CharacterName = reader.ReadString();
            this.GuiElementName = reader.ReadString();

            var numberOfEntries = reader.ReadInt32();
            for (int i = 0; i < numberOfEntries; i++)
            {
                editorData.Add(reader.ReadString(), reader.ReadString());
            }

			this.ExperienceGain = reader.ReadInt32();
        }

		#region Fields

        bool disposed = false;
        Dictionary<StaticString, string> editorData = new Dictionary<StaticString, string>();

		#endregion

		/// <summary>
		/// Releases the candidate's references and drops the editor-data dictionary; only the
		/// public Dispose calls this, passing true.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
                    Affinity = null;
					Politics = null;
					editorData.Clear();
					editorData = null;
				}
			}
		}
	}
	#endregion

	#region Public Properties

	public bool ScoreNormalizeFailed { get; set; }

	public Dictionary<GameEntityGUID, float> SystemHappinessMalus { get; private set; }

	public List<CandidateData> Candidates { get; private set; }

	public List<CandidateData> EliminatedCandidates { get; private set; }

    /// <summary>
    /// Counts as 0 while Candidates is null (before ResetCandidatesCount, or after Dispose), and
    /// this keeps the index setters and Pack safe in that state.
    /// </summary>
    public int CandidatesCount { get { return Candidates == null ? 0 : Candidates.Count; } }

	public Dictionary<Representative, PoliticsDefinition> RepresentativeVotes { get; private set; }

    public List<VoteRedirection> VoteRedirections { get; private set; }

	#endregion

	#region Public Methods

	#region ICloneable interface

	/// <summary>
	/// Only the two candidate lists are copied here, each entry through CandidateData.Clone. Votes,
	/// maluses and redirections in the clone are the empty collections created by the constructor.
	/// If the source has no Candidates list, the clone gets an empty one rather than null.
	/// </summary>
	public object Clone()
	{
        ElectionResult clone = new ElectionResult();

        clone.Candidates = new List<CandidateData>(this.CandidatesCount);
        for (int i = 0; i < this.CandidatesCount; i++)
            clone.Candidates.Add((CandidateData)this.Candidates[i].Clone());

        clone.EliminatedCandidates = new List<CandidateData>(this.EliminatedCandidates.Count);
        for (int i = 0; i < this.EliminatedCandidates.Count; i++)
            clone.EliminatedCandidates.Add((CandidateData)this.EliminatedCandidates[i].Clone());

        return clone;
	}

	#endregion

	#region IDisposable members

	public void Dispose()
	{
		this.Dispose(true);
	}

    #endregion

    /// <summary>
    /// Stores the given dictionary itself, so later changes the caller makes to it are seen by this
    /// result.
    /// </summary>
    public void SetSystemHappinessMalus(Dictionary<GameEntityGUID, float> happinessMalusByCouncil)
    {
        this.SystemHappinessMalus = happinessMalusByCouncil;
    }
    
	/// <summary>
	/// Matches by the != operator on PoliticsDefinition. For example, with candidates of politics
	/// A, B and A, asking for A returns 2.
	/// </summary>
	public int GetCandidatesCountWithPolitics(PoliticsDefinition politics)
	{
		// Test if any candidate exists for this politics.
		if (this.CandidatesCount <= 0)
			return 0;
		// Now count.
		int count = 0;
        for (int i = 0; i < this.Candidates.Count; i++)
		{
			if (this.Candidates[i].Politics != politics)
				continue;
			count++;
		}
		return count;
	}

	/// <summary>
	/// Discards any earlier candidates and creates count blank entries. A negative count is
	/// clamped, so -2 yields an empty list, and 3 yields three fresh CandidateData objects.
	/// </summary>
	public void ResetCandidatesCount(int count)
	{
		// Reset the candidates.
		if (count < 0)
		{
			count = 0;
		}
		this.Candidates = new List<CandidateData>(count);
        for (int i = 0; i < count; i++)
        {
            this.Candidates.Add(new CandidateData());
        }
	}

	/// <summary>
	/// This and the other index setters below ignore an out-of-range index without error. With 3
	/// candidates, indices 0 to 2 are written and 3 or -1 are skipped.
	/// </summary>
	public void SetCandidateAffinity(int candidateIndex, StaticString affinity)
	{
		if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
		{
			this.Candidates[candidateIndex].Affinity = affinity;
		}
	}

    public void SetCandidatePolitics(int candidateIndex, PoliticsDefinition politics)
    {
        if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
        {
            this.Candidates[candidateIndex].Politics = politics;
        }
    }

	public void SetCandidateTransitionalSupport(int candidateIndex, float intermediateSupport)
	{
		if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
		{
			this.Candidates[candidateIndex].TransitionalSupport = intermediateSupport;
		}
	}

	public void SetCandidateSupport(int candidateIndex, float support)
	{
		if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
		{
			this.Candidates[candidateIndex].Support = support;
		}
	}

	public void SetCandidateSupporters(int candidateIndex, int supporters)
	{
		if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
		{
			this.Candidates[candidateIndex].Supporters = supporters;
		}
    }

    public void SetCharacterName(int candidateIndex, string characterName)
    {
        if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
        {
            this.Candidates[candidateIndex].CharacterName = characterName;
        }
    }

    public void SetGuiElementName(int candidateIndex, string guiElementName)
    {
        if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
        {
            this.Candidates[candidateIndex].GuiElementName = guiElementName;
        }
    }

    public void SetCandidateEditorData(int candidateIndex, StaticString key, string value)
    {
        if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
        {
            this.Candidates[candidateIndex].SetEditorData(key, value);
        }
    }

	/// <summary>
	/// Recreates the dictionary if Dispose or anything else left it null, so that
	/// SetRepresentativeVote can be called afterwards.
	/// </summary>
	public void ResetRepresentativeVotes()
	{
		if (this.RepresentativeVotes == null)
		{
			this.RepresentativeVotes = new Dictionary<Representative, PoliticsDefinition>();
			return;
		}
		this.RepresentativeVotes.Clear();
	}

	/// <summary>
	/// Adds the representative or overwrites its vote, so the last vote set for a representative
	/// wins.
	/// </summary>
	public void SetRepresentativeVote(Representative representative, PoliticsDefinition politics)
	{
		if (!this.RepresentativeVotes.ContainsKey(representative))
		{
			this.RepresentativeVotes.Add(representative, politics);
			return;
		}
		this.RepresentativeVotes[representative] = politics;
	}

	/// <summary>
	/// The same object moves to the eliminated list, and later candidates shift down by one. For
	/// example, eliminating index 1 from [A, B, C] leaves [A, C] with C now at index 1, so callers
	/// looping by index must allow for the shift.
	/// </summary>
	public void MarkCandidateAsEliminated(int candidateIndex)
	{
        if (0 <= candidateIndex && candidateIndex < this.CandidatesCount)
        {
            this.EliminatedCandidates.Add(this.Candidates[candidateIndex]);
            this.Candidates.RemoveAt(candidateIndex);
        }
	}

    /// <summary>
    /// Ignores an exact repeat of a (from, to) pair compared with ==, but direction matters:
    /// A-&gt;B and B-&gt;A are both kept.
    /// </summary>
    public void AddVoteRedirection(PoliticsDefinition from, PoliticsDefinition to)
    {
        if (!VoteRedirections.Exists(match => match.From == from && match.To == to))
            VoteRedirections.Add(new VoteRedirection(from, to));
    }

	#region Packing

	/// <summary>
	/// Stream order: malus count and entries, candidates, eliminated candidates, representative
	/// votes, then redirections. A null malus or vote dictionary is written as count 0, so Unpack
	/// restores it as empty, not null.
	/// </summary>
	public void Pack(BinaryWriter writer)
	{
        if (this.SystemHappinessMalus != null)
        {
            writer.Write(this.SystemHappinessMalus.Count);
            foreach (KeyValuePair<GameEntityGUID, float> happinessMalusEntry in this.SystemHappinessMalus)
            {
                writer.Write((UInt64)happinessMalusEntry.Key);
                writer.Write(happinessMalusEntry.Value);
            }
        }
        else
        {
            writer.Write(0);
        }

		// Candidates.
		int i;
		int count = this.CandidatesCount;
		writer.Write(count);
		for (i = 0; i < count; i++)
		{
			this.Candidates[i].Pack(writer);
		}

		// Eliminated candidates
		writer.Write(this.EliminatedCandidates.Count);
		for (i = 0; i < this.EliminatedCandidates.Count; i++)
		{
			this.EliminatedCandidates[i].Pack(writer);
		}

		// Votes
        if (this.RepresentativeVotes != null)
        {
            writer.Write(this.RepresentativeVotes.Count);
            foreach (KeyValuePair<Representative, PoliticsDefinition> voteEntry in this.RepresentativeVotes)
            {
                // A representative is saved as its affinity, its own politics name and its council
                // owner's GUID; Unpack rebuilds a new Representative from these three values.
                writer.Write(voteEntry.Key.Affinity);
                writer.Write(voteEntry.Key.Politics.Name);
                writer.Write((UInt64)voteEntry.Key.Council.Owner.GUID);
                if (voteEntry.Value != null)
                {
                    writer.Write(voteEntry.Value.Name);
                }
                else
                {
                    // The literal text "null" marks a representative with no vote, and Unpack
                    // turns that same text back into a null vote.
                    writer.Write("null");
                }
            }
        }
        else
        {
            writer.Write(0);
        }

        // Vote redirections
        writer.Write(VoteRedirections.Count);
        for (i = 0; i < VoteRedirections.Count; i++)
        {
            var redirection = VoteRedirections[i];
            writer.Write(redirection.From.Name);
            writer.Write(redirection.To.Name);
        }
	}

	/// <summary>
	/// Replaces the maluses, candidates, eliminated candidates, votes and redirections with what is
	/// read. It reads in the same order that Pack writes, and needs the politics database and, when
	/// there are votes, the entity repository.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
        SystemHappinessMalus = new Dictionary<GameEntityGUID, float>();
        int malusCount = reader.ReadInt32();
        for (int i = 0; i < malusCount; i++)
        {
            GameEntityGUID key = (GameEntityGUID)reader.ReadUInt64();
            float value = reader.ReadSingle();
            this.SystemHappinessMalus.Add(key, value);
        }

		// Candidates
		int j;
		int count = reader.ReadInt32();
		// ResetCandidatesCount creates the blank entries that each CandidateData.Unpack then fills
		// in place.
		this.ResetCandidatesCount(count);
		if (this.Candidates != null)
		{
			for (j = 0; j < this.Candidates.Count; j++)
			{
				this.Candidates[j].Unpack(reader);
			}
		}

		// Eliminated candidates
		int eliminatedCount = reader.ReadInt32();
		this.EliminatedCandidates = new List<ElectionResult.CandidateData>(eliminatedCount);
		for (j = 0; j < eliminatedCount; j++)
		{
			ElectionResult.CandidateData data = new ElectionResult.CandidateData();
            data.Unpack(reader);
			this.EliminatedCandidates.Add(data);
		}

		// Votes
		IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
		Game.AssertNotNull(database);
		int entryCount = reader.ReadInt32();
		this.RepresentativeVotes = new Dictionary<Representative, PoliticsDefinition>();
		if (entryCount > 0)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			Game.AssertNotNull(gameEntityRepositoryService);
			for (int k = 0; k < entryCount; k++)
			{
				StaticString affinity = reader.ReadString();
				StaticString politicsName = reader.ReadString();
				GameEntityGUID ownerGUID = (GameEntityGUID)reader.ReadUInt64();
				StaticString votedPoliticsName = reader.ReadString();
				// GetValue resolves both names through the politics database; the voted politics
				// is only looked up when it is not the "null" marker.
				PoliticsDefinition def = database.GetValue(politicsName);
				PoliticsDefinition politics = (votedPoliticsName == "null") ? null : database.GetValue(votedPoliticsName);
				IGameEntity gameEntity;
				// The owner GUID is looked up in the entity repository, and the council comes from
				// that entity taken as an ICouncilOwner.
				gameEntityRepositoryService.TryGetValue(ownerGUID, out gameEntity);
				ICouncilOwner owner = gameEntity as ICouncilOwner;
				Representative representative = new Representative(owner.GetCouncil(), affinity, def);
				this.RepresentativeVotes.Add(representative, politics);
			}
		}

        if (VoteRedirections != null)
        {
            VoteRedirections.Clear();
        }
        else
        {
            VoteRedirections = new List<VoteRedirection>();
        }
        entryCount = reader.ReadInt32();
        for (int k = 0; k < entryCount; k++)
        {
            PoliticsDefinition from, to;
            StaticString fromName = reader.ReadString();
            StaticString toName = reader.ReadString();
            // A pair is added only if both names resolve. Both strings are read either way, so a
            // missing politics drops that redirection without misaligning the stream.
            if (database.TryGetValue(fromName, out from) && database.TryGetValue(toName, out to))
                VoteRedirections.Add(new VoteRedirection(from, to));
        }
	}

	#endregion

	/// <summary>
	/// Builds a debug dump listing each candidate's index, affinity, politics name, support and
	/// supporters, then each representative vote. Votes whose council owner is neither a
	/// ColonizedStarSystem nor a Mothership are left out of the text.
	/// </summary>
	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder("[Election]\n");

		// Candidates
		stringBuilder.AppendLine("CANDIDATES");
		for (int i = 0; i < this.Candidates.Count; i++)
		{
			var candidate = this.Candidates[i];
			stringBuilder.AppendFormat("    [{0}] {1} {2} {3} {4}\n",
				i, candidate.Affinity, candidate.Politics.Name, candidate.Support, candidate.Supporters);
		}

		// Votes
        if (RepresentativeVotes != null)
        {
            stringBuilder.AppendLine("REP_VOTES");
            foreach (KeyValuePair<Representative, PoliticsDefinition> voteEntry in this.RepresentativeVotes)
            {
                ColonizedStarSystem starSystem = voteEntry.Key.Council.Owner as ColonizedStarSystem;
                if (starSystem != null)
                {
                    stringBuilder.AppendFormat("    {0} {1} {2}\n",
                        starSystem.LocalizedName, voteEntry.Key.Affinity, voteEntry.Value != null ? voteEntry.Value.Name.ToString() : "null");
                }
                else
                {
                    Mothership mothership = voteEntry.Key.Council.Owner as Mothership;
                    if (mothership != null)
                    {
                        stringBuilder.AppendFormat("    {0} {1} {2}\n",
                            mothership.Name, voteEntry.Key.Affinity, voteEntry.Value != null ? voteEntry.Value.Name.ToString() : "null");
                    }
                }
            }
        }

        return stringBuilder.ToString();
    }

    #region Protected Methods
    /// <summary>
    /// Disposes each candidate and eliminated candidate, then clears and nulls the collections.
    /// After this, CandidatesCount reads 0 and the vote dictionary can be rebuilt with
    /// ResetRepresentativeVotes.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!this.disposed && disposing)
        {
            // Dispose candidates.
            if (this.Candidates != null)
            {
                for (int i = 0; i < this.Candidates.Count; i++)
                {
                    this.Candidates[i].Dispose();
                }

                this.Candidates.Clear();
                this.Candidates = null;

                // Dispose votes.
                if (this.RepresentativeVotes != null)
                {
                    this.RepresentativeVotes.Clear();
                    this.RepresentativeVotes = null;
                }

                if (this.VoteRedirections != null)
                {
                    this.VoteRedirections.Clear();
                    this.VoteRedirections = null;
                }
            }

            // Dispose eliminated candidates.
            if (this.EliminatedCandidates != null)
            {
                for (int i = 0; i < this.EliminatedCandidates.Count; i++)
                {
                    this.EliminatedCandidates[i].Dispose();
                }

                this.EliminatedCandidates.Clear();
                this.EliminatedCandidates = null;
            }
        }
    } 
    #endregion

    #endregion

    #region Fields

    bool disposed = false;

    #endregion
}
