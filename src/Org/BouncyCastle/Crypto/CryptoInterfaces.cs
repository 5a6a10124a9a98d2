/*
 * Interfaces for BigInteger-based public-key work: key pair generation, key agreement, DSA-style
 * signing and verification, and signers that recover message content from a signature. Each
 * interface is configured through an Init call.
 */
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
    public interface IAsymmetricCipherKeyPairGenerator
    {
        void Init(KeyGenerationParameters parameters);
        AsymmetricCipherKeyPair GenerateKeyPair();
    }

    public interface IBasicAgreement
    {
        void Init(ICipherParameters parameters);
        int GetFieldSize();
        BigInteger CalculateAgreement(ICipherParameters pubKey);
    }

    public interface IDsa
    {
        string AlgorithmName { get; }

        void Init(bool forSigning, ICipherParameters parameters);
        BigInteger[] GenerateSignature(byte[] message);
        /// <summary>
        /// Takes the two values that GenerateSignature returns in one array as separate r and s
        /// arguments.
        /// </summary>
        bool VerifySignature(byte[] message, BigInteger r, BigInteger s);
    }

    public interface ISignerWithRecovery : ISigner
    {
        bool HasFullMessage();
        byte[] GetRecoveredMessage();
        void UpdateWithRecoveredMessage(byte[] signature);
    }
}
