// Stand-in for the maker's result library, which no registry serves: only what src/ calls.
namespace Velreza.Result.Errors;

/// <summary>An error from a caught exception, with the exception's message.</summary>
public sealed class ExceptionError(Exception exception) : IError
{
    public string Message { get; } = exception.Message;
}
