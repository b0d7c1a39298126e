/*
 * Exception type carrying only a message, usable within this assembly.
 */
using System;

namespace Pelbenor.Mapping {
  internal class QueryException : Exception {
    public QueryException(string message) : base(message) { }
  }
}
