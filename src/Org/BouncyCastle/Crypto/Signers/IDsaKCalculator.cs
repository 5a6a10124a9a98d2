/*
 * Supplies the per-signature k for DSA-style signers, either from a random source or from private
 * key d and the message. IsDeterministic tells which Init form applies.
 */
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Org.BouncyCastle.Crypto.Signers
{
    public interface IDsaKCalculator
    {
        bool IsDeterministic { get; }

        void Init(BigInteger n, SecureRandom random);
        void Init(BigInteger n, BigInteger d, byte[] message);
        BigInteger NextK();
    }
}
