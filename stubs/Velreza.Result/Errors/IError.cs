// Stand-in for the maker's result library, which no registry serves: only what src/ calls.
namespace Velreza.Result.Errors;

/// <summary>An error that a failed result carries.</summary>
public interface IError
{
    string Message { get; }
}
