// Stand-in for the maker's result library, which no registry serves: only what src/ calls.
namespace Velreza.Result.Errors;

/// <summary>An error with a message.</summary>
public sealed class SimpleError(string message) : IError
{
    public string Message { get; } = message;
}
