namespace Telreto.ProjectD
{
    /// <summary>
    /// Two values kept together, e.g. an archive with one of its entries. Both are fixed at
    /// construction.
    /// </summary>
    public class Pair<T1, T2>
    {
        private readonly T1 _first;
        private readonly T2 _second;

        public Pair(T1 first, T2 second)
        {
            _first = first;
            _second = second;
        }

        public T1 First
        {
            get { return _first; }
        }

        public T2 Second
        {
            get { return _second; }
        }
    }
}
