/*
 * Contracts for ASN.1 objects and streaming parsers. Every parser extends IAsn1Convertible, so a
 * partly read structure can still be turned into a complete Asn1Object.
 */
using System.IO;

namespace Org.BouncyCastle.Asn1
{
    public interface IAsn1Convertible
    {
        Asn1Object ToAsn1Object();
    }

    public interface IAsn1String
    {
        string GetString();
    }

    public interface Asn1OctetStringParser : IAsn1Convertible
    {
        Stream GetOctetStream();
    }

    public interface Asn1SequenceParser : IAsn1Convertible
    {
        IAsn1Convertible ReadObject();
    }

    public interface Asn1SetParser : IAsn1Convertible
    {
        IAsn1Convertible ReadObject();
    }

    public interface Asn1TaggedObjectParser : IAsn1Convertible
    {
        int TagNo { get; }

        /// <summary>
        /// Under ASN.1 rules, an explicit tag wraps a complete inner encoding, while an implicit
        /// tag replaces the inner tag. The isExplicit flag therefore decides how the contents are
        /// read.
        /// </summary>
        IAsn1Convertible GetObjectParser(int tag, bool isExplicit);
    }

    public interface IAsn1ApplicationSpecificParser : IAsn1Convertible
    {
        IAsn1Convertible ReadObject();
    }
}
