/*
 * Pluggable TLS hooks for certificate checking, client credential lookup, key agreement, server
 * authentication, cipher creation and stream compression. Each implementation decides the outcome
 * of one such step.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;

namespace Org.BouncyCastle.Crypto.Tls
{
    public interface ICertificateVerifyer
    {
        /// <summary>
        /// Receives the whole certificate chain as an array together with the target Uri, so an
        /// implementation can check the host alongside the certificates.
        /// </summary>
        bool IsValid(Uri targetUri, X509CertificateStructure[] certs);
    }

    public interface IClientCredentialsProvider
    {
        /// <summary>
        /// Has the same parameters as TlsAuthentication.GetClientCredentials, so one implementation
        /// can forward to the other.
        /// </summary>
        TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
    }

    public interface TlsAgreementCredentials : TlsCredentials
    {
        byte[] GenerateAgreement(AsymmetricKeyParameter peerPublicKey);
    }

    public interface TlsAuthentication
    {
        void NotifyServerCertificate(Certificate serverCertificate);
        TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
    }

    public interface TlsCipherFactory
    {
        /// <summary>
        /// Encryption and MAC algorithms arrive as plain ints, so the factory must map each code
        /// itself and decide how to handle an unknown one.
        /// </summary>
        TlsCipher CreateCipher(TlsContext context, int encryptionAlgorithm, int macAlgorithm);
    }

    public interface TlsCompression
    {
        /// <summary>
        /// Both methods take a stream and return a stream, so an identity implementation can return
        /// its argument unchanged.
        /// </summary>
        Stream Compress(Stream output);
        Stream Decompress(Stream output);
    }
}
