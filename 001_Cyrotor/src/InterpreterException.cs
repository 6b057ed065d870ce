using System;

#region InterpreterException - A generic interpreter exception.

public class InterpreterException : Exception
{
    #region Methods

    public InterpreterException(string message)
        : base(message)
    {
    }

    #endregion
}

#endregion

#region InterpreterInvalidFunctionArgumentsException - An interpreter function argument exception.

/// <summary>
/// This exception is thrown when the dynamic algorithms detect an invalid operation argument.
/// e.g. Functions like Sin and Cos must take only one argument. 2 * Sin(34, 54) would throw 
/// this exception because the Sin function would be passed 2 arguments instead.
/// </summary>
public class InterpreterFunctionArgumentCountException : InterpreterException
{
    #region Methods

    public InterpreterFunctionArgumentCountException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Note the argument order: the actual count comes before the expected count, yet the message
    /// prints the expected count first.
    /// </summary>
    public InterpreterFunctionArgumentCountException(string functionName, int parameterCount, int expectedParameterCount)
        : base(string.Format(
            "InterpreterFunctionArgumentCountException thrown: Function '{0}' must take {1} parameter(s) ({2} parameters are actually detected).",
            functionName,
            expectedParameterCount,
            parameterCount))
    {
    }

    /// <summary>
    /// Min and max are inclusive bounds shown in the message; the actual count is printed last.
    /// </summary>
    public InterpreterFunctionArgumentCountException(string functionName, int parameterCount, int expectedMinimumParameterCount, int expectedMaximumParameterCount)
        : base(string.Format(
            "InterpreterFunctionArgumentCountException thrown: Function '{0}' must take between {1} and {2} parameter(s) ({3} parameters are actually detected).",
            functionName,
            expectedMinimumParameterCount,
            expectedMaximumParameterCount,
            parameterCount))
    {
    }

    #endregion
}

#endregion

#region InterpreterInvalidOperationArgumentException - An interpreter argument exception.

/// <summary>
/// This exception is thrown when the dynamic algorithms detect an invalid operation argument.
/// e.g. The + operator can only take numbers on either side of the operator.
/// (3+"me") would throw this exception because they are not both numbers.
/// </summary>
public class InterpreterInvalidOperationArgumentException : InterpreterException
{
    #region Methods

    /// <summary>
    /// The parameter must not be null, since its type is read for the message.
    /// </summary>
    public InterpreterInvalidOperationArgumentException(string operation, string parameterName, object parameter, string expectedTypeName)
        : base(string.Format(
            "InterpreterInvalidOperationArgumentException thrown: The {0} argument of the '{1}' operation must be a {3}, it's actually a {4} ({2}).",
            parameterName,
            operation,
            parameter,
            expectedTypeName,
            parameter.GetType()))
    {
    }

    #endregion
}

#endregion

#region InterpreterTokenizeException - An interpreter tokenizer exception

/// <summary>
/// This exception is thrown when the tokenizer detect an invalid
/// expression.
/// </summary>
public class InterpreterTokenizeException : InterpreterException
{
    #region Properties

    /// <summary>
    /// Zero-based character offset into Formula where tokenizing failed.
    /// </summary>
    public int FailureIndex
    {
        get;
        private set;
    }

    /// <summary>
    /// Holds -1 when only a single failure position is known.
    /// </summary>
    public int FailureEndIndex
    {
        get;
        private set;
    }

    public string Formula
    {
        get;
        private set;
    }
    
    #endregion

    #region Methods

    public InterpreterTokenizeException(string message, string formula, int failureIndex)
        : base(string.Format("InterpreterTokenizeException thrown: {0}\n  in interpreter expression '{1}' at character {2}", 
                             message, 
                             formula, 
                             failureIndex))
    {
        this.Formula = formula;
        this.FailureIndex = failureIndex;
        this.FailureEndIndex = -1;
    }

    public InterpreterTokenizeException(string message, string formula, int failureIndex, int failureEndIndex)
        : base(string.Format("InterpreterTokenizeException thrown: {0}\n  in interpreter expression '{1}' between characters {2} and {3}",
                             message,
                             formula,
                             failureIndex,
                             failureEndIndex))
    {
        this.Formula = formula;
        this.FailureIndex = failureIndex;
        this.FailureEndIndex = failureEndIndex;
    }

    #endregion
}

#endregion
