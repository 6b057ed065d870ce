/*
 * Carries an AI's evaluation of one option of a diplomatic contract on the GameClient path,
 * together with the terms it evaluated and any terms it suggests instead. Values come in through
 * the protected constructor or through Unpack. Pack and Unpack walk the fields in one fixed order,
 * with the evaluation before the annotations, which differs from the constructor's argument order,
 * so the two methods must be edited together. Each array goes out as an Int32 count followed by
 * its items. A null array is written as count zero, so after a round trip it comes back as an
 * empty array and never as null.
 */
using System;
using Cyrotor;
using Cyrotor.AI.Common.DataStructure;
using Cyrotor.Unity.Game.Orders;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class OrderDiplomaticContractAIEvaluation : Cyrotor.Unity.Game.Orders.Order
{
    public static StaticString AuthenticationPath = new StaticString("GameClient/OrderDiplomaticContractAIEvaluation");

    /// <summary>
    /// The arrays are stored by reference and not copied, so later changes the caller makes to them
    /// show up in the order and in what Pack writes.
    /// </summary>
    protected OrderDiplomaticContractAIEvaluation(int empireWhichEvaluatesIndex, ulong contractGuid, int optionIndex, string[] evaluationAnnotations, float evaluation, TermData[] evaluatedTerms, bool suggestTermsSuccess, float  suggestedTermsEvaluation, TermData[] suggestedTerms)
    {
        this.EmpireWhichEvaluatesIndex = empireWhichEvaluatesIndex;
        this.ContractGUID = (GameEntityGUID)contractGuid;
        this.OptionIndex = optionIndex;
        this.EvaluationAnnotations = evaluationAnnotations;
        this.Evaluation = evaluation;
        this.EvaluatedTerms = evaluatedTerms;
        this.SuggestedTermsEvaluation = suggestedTermsEvaluation;
        this.SuggestedTerms = suggestedTerms;
        this.SuggestTermsSuccess = suggestTermsSuccess;
    }

    [Flow(Order.Control.Server)]
    public int EmpireWhichEvaluatesIndex { get; private set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID ContractGUID { get; private set; }

    [Flow(Order.Control.Server)]
    public int OptionIndex { get; private set; }

    [Flow(Order.Control.Server)]
    public float Evaluation { get; set; }

    [Flow(Order.Control.Server)]
    public TermData[] EvaluatedTerms { get; private set; }

    [Flow(Order.Control.Server)]
    public string[] EvaluationAnnotations { get; set; }

    [Flow(Order.Control.Server)]
    public float SuggestedTermsEvaluation { get; set; }
    [Flow(Order.Control.Server)]
    public TermData[] SuggestedTerms { get; private set; }
    [Flow(Order.Control.Server)]
    public bool SuggestTermsSuccess { get; private set; }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        if (writer == null)
            throw new ArgumentNullException("writer");

        writer.Write(this.EmpireWhichEvaluatesIndex);
        writer.Write((ulong)this.ContractGUID);
        writer.Write(this.OptionIndex);
        writer.Write(this.Evaluation);

        if (this.EvaluationAnnotations != null)
        {
            writer.Write(this.EvaluationAnnotations.Length);
            for (int i = 0; i < this.EvaluationAnnotations.Length; i++)
            {
                // Each string goes out length-prefixed through BinaryWriter.Write(string), which
                // rejects null, so every annotation element must be non-null.
                writer.Write(this.EvaluationAnnotations[i]);
            }
        }
        else
        {
            writer.Write(0);
        }

        if (this.EvaluatedTerms != null)
        {
            writer.Write(this.EvaluatedTerms.Length);
            for (int i = 0; i < this.EvaluatedTerms.Length; i++)
            {
                // TermData.Pack and TermData.Unpack define each term's own layout; the count
                // written just before tells Unpack how many terms to read.
                TermData.Pack(this.EvaluatedTerms[i], writer);
            }
        }
        else
        {
            writer.Write(0);
        }
   
        writer.Write(this.SuggestTermsSuccess);
        writer.Write(this.SuggestedTermsEvaluation);
        
        if (this.SuggestedTerms != null)
        {
            writer.Write(this.SuggestedTerms.Length);
            for (int i = 0; i < this.SuggestedTerms.Length; i++)
            {
                TermData.Pack(this.SuggestedTerms[i], writer);
            }
        }
        else
        {
            writer.Write(0);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        if (reader == null)
            throw new ArgumentNullException("reader");

        this.EmpireWhichEvaluatesIndex = reader.ReadInt32();
        this.ContractGUID = (GameEntityGUID)reader.ReadUInt64();
        this.OptionIndex = reader.ReadInt32();
        this.Evaluation = reader.ReadSingle();
        // One counter is reused for all three arrays. Each count is read immediately before its
        // items, so a count of zero yields an empty array and consumes no further bytes for that
        // list.
        int count = reader.ReadInt32();
        this.EvaluationAnnotations = new string[count];
        for (int i = 0; i < count; i++)
        {
            this.EvaluationAnnotations[i] = reader.ReadString();
        }

        count = reader.ReadInt32();
        this.EvaluatedTerms = new TermData[count];
        for (int i = 0; i < count; i++)
        {
            this.EvaluatedTerms[i] = TermData.Unpack(reader);
        }

        this.SuggestTermsSuccess = reader.ReadBoolean();
        this.SuggestedTermsEvaluation = reader.ReadSingle();
        count = reader.ReadInt32();
        this.SuggestedTerms = new TermData[count];
        for (int i = 0; i < count; i++)
        {
            this.SuggestedTerms[i] = TermData.Unpack(reader);
        }
    }

    public override string ToString()
    {
        // The placeholders are reordered and {4} leads as "succeed" or "failed". For example,
        // option 2, empire 1, evaluation 0.5 and no successful suggestion give ", failed
        // ContractGUID … Option: 2 Empire 1 AI evaluation 0.5." after the base text.
        return base.ToString() + string.Format(", {4} ContractGUID {0:X8} Option: {2} Empire {3} AI evaluation {1}.",
            this.ContractGUID, this.Evaluation, this.OptionIndex, this.EmpireWhichEvaluatesIndex, this.SuggestTermsSuccess ? "succeed":"failed");
    }
}
