using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Data.Report
{
  public static class DisplayDetails
  {
    public static string Display(
      IEnumerable<string> details) =>
      details
        .Map(d => d.Pair(Combine))
        .Map(d => Pad(d))
        .Map(d => string.Join("\n", d));

    /// <summary>
    /// Buffers items two at a time and hands each pair to join. For a, b, c this yields join(a, b)
    /// and then c unchanged. Items that join emits separately are not re-paired with the items
    /// after them.
    /// </summary>
    static IEnumerable<T> Pair<T>(
      this IEnumerable<T> input,
      System.Func<T, T, IEnumerable<T>> join)
    {
      var queue = new Queue<T>(2);
      foreach (var item in input)
      {
        if (queue.Count < 2) queue.Enqueue(item);

        if (queue.Count == 2)
          foreach (var value in join(dequeue(), dequeue()))
            yield return value;
      }

      if (queue.Count == 1)
        yield return dequeue();

      T dequeue() => queue.Dequeue();
    }

    /// <summary>
    /// Two 15-character strings give 32 characters and share a line. Two 16-character strings give
    /// 34 characters and stay on separate lines.
    /// </summary>
    static IEnumerable<string> Combine(string a, string b)
    {
      var r = a + ", " + b;
      if (r.Length < 33)
        yield return r;
      else
      {
        yield return a;
        yield return b;
      }
    }

    /// <summary>
    /// Lines longer than 33 characters are not truncated.
    /// </summary>
    static IEnumerable<string> Pad(IEnumerable<string> lines) =>
      lines.BodyThenLast(
        body: x => (x + ",").PadRight(33),
        last: x => x.PadRight(33));

    /// <summary>
    /// Holds each item back by one step so that the final item can get last instead of body. Empty
    /// input yields nothing.
    /// </summary>
    static IEnumerable<T> BodyThenLast<T>(
        this IEnumerable<T> source,
        System.Func<T, T> body,
        System.Func<T, T> last)
    {
      var previous = default(T);
      var hasPrevious = false;
      foreach (var item in source)
      {
        if (hasPrevious)
          yield return body(previous);
        previous = item;
        hasPrevious = true;
      }
      if (hasPrevious)
        yield return last(previous);
    }
  }
}
