/*
 * Holds an error message with optional extra parameters and an optional exception. FromMessage
 * builds one, and the With methods return a changed copy through a record with-expression, leaving
 * the original's properties unchanged.
 */
using System;
using System.Collections.Generic;

namespace Domain.Common;

public record Error
{
    public string Message { get; set; }

    public Dictionary<string, object?>? AdditionalParams { get; set; }

    public Exception? Exception { get; set; }

    public static Error FromMessage(string message)
    {
        return new Error
        {
            Message = message,
        };
    }

    public Error WithParameters(Dictionary<string, object?> parameters)
    {
        // Replaces any earlier parameter dictionary instead of merging with it.
        return this with { AdditionalParams = parameters };
    }

    public Error WithException(Exception ex)
    {
        return this with { Exception = ex };
    }
    
    public override string ToString() => Message;
}
