/*
 * Declares an internal class with no members and an empty constructor.
 */
namespace Brinora.Telvonex.Component.Telvonex {

internal class Resources {

  public Resources() {
  }
}
}
