/*
 * Holds a context object and a flat array of alternating description and value entries, which
 * callers read back by pair index.
 */
using System;
namespace ComponentArt.Win.DataVisualization.Common {

  public class ExceptionWithContext : Exception {
    private object[] parameters;
    public ExceptionWithContext(string message, Exception innerException, object exceptionContext, 
                                params object[] parameters)
      : base(message, innerException) {
      ExceptionContext = exceptionContext;
      this.parameters = parameters;
    }
    public object ExceptionContext { get; private set;}
    /// <summary>
    /// Pair i keeps its description at slot 2i and its value at 2i+1, so pair 1 reads slots 2 and
    /// 3.
    /// </summary>
    public string ParameterDescription(int i) {
      return (string)parameters[i * 2];
    }
    public object Parameter(int i) {
      return parameters[i * 2 + 1];
    }
    public int NumberOfParameters {
      get {
        if (parameters != null) {
          // Integer division drops a trailing unpaired entry, so five entries count as two pairs.
          return parameters.Length / 2;
        } else {
          return 0;
        }
      }
    }
  }
}
