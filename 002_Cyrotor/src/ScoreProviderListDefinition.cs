/*
 * Holds score providers read from XML, each pairing a formula with a target variable name given as
 * an attribute; a provider converts its formula to reverse polish notation tokens on the first
 * read of Tokens and reuses them afterwards.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;


public class ScoreProviderListDefinition : DatatableElement
{
	#region Constructors

    public ScoreProviderListDefinition()
	{ }

	#endregion

	#region Fields

	[XmlElement(ElementName = "ScoreProvider", Type = typeof(ScoreProvider))]
	public ScoreProvider[] ScoreProviders;

	#endregion

    #region Nested Classes

    public class ScoreProvider
    {
        #region Constructors

        public ScoreProvider()
        { }

        #endregion

        #region Properties

        /// <summary>Gets the tokens in reverse polish notation (RPN) form.
        /// </summary>
        public object[] Tokens
        {
            get
            {
                // Tokens are cached after the first successful tokenization, so changing Formula
                // later does not change what this returns.
                if (tokens == null)
                {
                    try
                    {
                        tokens = Interpreter.TokenizeToReversePolishNotation(Formula);
                    }
                    catch (Exception)
                    {
                        // A tokenizing failure propagates unchanged and leaves the cache null, so
                        // the next read tries again.
                        throw;
                    }
                }

                return tokens;
            }
        }

        #endregion

        #region Fields

        [XmlElement("Formula")]
        public string Formula;

        [XmlAttribute("Target")]
        public string VariableName;

        private object[] tokens;

        #endregion
    }

    #endregion
}
