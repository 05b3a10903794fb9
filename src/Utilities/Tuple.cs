/*
 * A mutable pair of two typed values whose items can be reassigned after construction.
 */
namespace traffic4all.Utilities
{
    public class Tuple<T, V>
    {
        public T Item1 { get; set; }
        public V Item2 { get; set; }

        public Tuple(T item1, V item2)
        {
            this.Item1 = item1;
            this.Item2 = item2;
        }
    }
}
