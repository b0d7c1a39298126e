/*
 * Event arguments pairing a DataRow with a newly created T.
 */
using System;
using System.Data;

namespace Pelbenor.Mapping {

public class NewUpRequestArgs<T> : EventArgs {

  public DataRow TableRow { get; set; }
  public T NewInstance { get; set; }
}
}
