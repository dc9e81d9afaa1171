// Stand-in for the maker's result library, which no registry serves: only what src/ calls.
using Velreza.Result.Errors;

namespace Velreza.Result;

/// <summary>The outcome of an operation that gives a value on success.</summary>
public sealed class Result<T> : Result
{
    internal Result(T? value, IError? failure) : base(failure)
    {
        Value = value;
    }

    public T? Value { get; }
}
