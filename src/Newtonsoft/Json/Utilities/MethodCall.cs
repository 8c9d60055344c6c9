/*
 * Delegate that runs against a typed target with an argument array, returning TResult.
 */
namespace Newtonsoft.Json.Utilities
{
  internal delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
