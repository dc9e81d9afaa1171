// Stand-in for the maker's result library, which no registry serves: only what src/ calls.
using Velreza.Result.Errors;

namespace Velreza.Result;

/// <summary>The outcome of an operation: success, or failure with an error.</summary>
public class Result
{
    protected Result(IError? failure)
    {
        Failure = failure;
    }

    public bool IsSuccess => Failure == null;

    /// <summary>The error of a failed result; null on success.</summary>
    public IError? Failure { get; }

    public static Result Success() => new(null);

    public static Result<T> Success<T>(T value) => new(value, null);

    public static Result Error(IError error) => new(error);

    public static Result<T> Error<T>(IError error) => new(default, error);
}
