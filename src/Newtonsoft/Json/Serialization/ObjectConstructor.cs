/*
 * Delegate shape that produces an object from any number of arguments passed as one array.
 */
namespace Newtonsoft.Json.Serialization
{
  public delegate object ObjectConstructor<T>(params object[] args);
}
