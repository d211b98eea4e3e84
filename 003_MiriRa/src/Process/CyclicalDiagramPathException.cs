/*
 * Exception that carries only a message, derived from ApplicationException.
 */
using System;
namespace MiriRa.Process {
  public class CyclicalDiagramPathException : ApplicationException {
    public CyclicalDiagramPathException(string message) : base(message) {
    }
  }
}
