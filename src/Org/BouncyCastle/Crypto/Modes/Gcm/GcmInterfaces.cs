/*
 * Field-arithmetic contracts for GCM: Init fixes an operand, MultiplyH multiplies by H, and
 * ExponentiateX writes a power of X into output.
 */
namespace Org.BouncyCastle.Crypto.Modes.Gcm
{
    public interface IGcmExponentiator
    {
        void Init(byte[] x);
        void ExponentiateX(long pow, byte[] output);
    }

    public interface IGcmMultiplier
    {
        void Init(byte[] H);
        void MultiplyH(byte[] x);
    }
}
