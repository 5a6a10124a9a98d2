/// <summary>
/// Linear congruential generator that can step both ways: Next computes (214013 * seed + 2531011)
/// mod 2^31, using a bit mask for the modulo. Prev subtracts the increment and multiplies by the
/// multiplier's inverse modulo 2^31, found by the extended Euclidean recursion in wrapping unsigned
/// arithmetic, so it undoes Next. Current reads the state without stepping; a negative int seed
/// makes Convert.ToUInt64 throw OverflowException.
/// </summary>
public class ReversibleRandom
{
    public ReversibleRandom(ulong seed)
    {
        _seed = seed;
    }

    public ReversibleRandom(int seed)
    {
        _seed = System.Convert.ToUInt64(seed);
    }

    public ulong Current
    {
        get { return _seed; }
    }

    public void SetSeed(ulong seed)
    {
        _seed = seed;
    }

    public void SetSeed(int seed)
    {
        _seed = System.Convert.ToUInt64(seed);
    }

    public ulong Next()
    {
        _seed = ((_multiplier * _seed + _increment) & (_modulo - 1));
        return _seed;
    }

    public ulong Prev()
    {
        var xn = _extendedEuclidX(_multiplier, _modulo);
        _seed = (xn * (_seed - _increment)) & (_modulo - 1);
        return _seed;
    }

    private ulong _extendedEuclidX(ulong a, ulong b)
    {
        return (b == 0) ? 1UL : _extendedEuclidY(b, (a - b * (a / b)));
    }

    private ulong _extendedEuclidY(ulong a, ulong b)
    {
        // Base 
        if (b == 0)
            return 0;

        return _extendedEuclidX(b, a - b * (a / b)) - (a / b) * _extendedEuclidY(b, a - b * (a / b));
    }

    private ulong _seed;
    private ulong _modulo = 2147483648;
    private ulong _multiplier = 214013;
    private ulong _increment = 2531011;
}
