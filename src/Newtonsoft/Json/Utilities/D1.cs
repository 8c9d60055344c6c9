/*
 * Delegate shape that takes no arguments and returns an untyped object.
 */
namespace Newtonsoft.Json.Utilities
{
  public delegate object D1();
}
