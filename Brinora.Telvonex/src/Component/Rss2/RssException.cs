/*
 * Exception subclass adding no state; each constructor forwards to Exception.
 */
namespace Brinora.Telvonex.Component.Rss2 {
  using System;

  public class RssException : Exception {
    public RssException() {}
    public RssException(string msg) : base(msg) {}
    /// <summary>
    /// Preserves the causing exception as InnerException.
    /// </summary>
    public RssException(string msg, Exception innerException) : base(msg, innerException) {}
  }
}
