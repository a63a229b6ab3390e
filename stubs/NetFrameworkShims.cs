// Stand-in for .NET 5+ members that net48 and Mono lack: DecompressionMethods.All, and the
// RSA.ImportFromPem and RSA-PSS VerifyData that MainForm calls. The crypto is BouncyCastle's.
using System.Net;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.OpenSsl;

namespace TorroDor;

internal static class DecompressionMethodsExtensions
{
    extension(DecompressionMethods)
    {
        // All that net48 has.
        public static DecompressionMethods All => DecompressionMethods.GZip | DecompressionMethods.Deflate;
    }
}

/// <summary>Wins name lookup inside TorroDor over System.Security.Cryptography.RSA.</summary>
internal sealed class RSA : IDisposable
{
    private AsymmetricKeyParameter? _publicKey;

    public static RSA Create() => new();

    public void ImportFromPem(string pem) =>
        _publicKey = (AsymmetricKeyParameter)new PemReader(new StringReader(pem)).ReadObject();

    public bool VerifyData(byte[] data, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
    {
        if (hashAlgorithm != HashAlgorithmName.SHA256 || padding != RSASignaturePadding.Pss)
            throw new NotSupportedException("Only RSA-PSS over SHA-256 is supported.");
        // Salt length equal to the digest length, as openssl's rsa_pss_saltlen:digest.
        var signer = new PssSigner(new RsaEngine(), new Sha256Digest(), 32);
        signer.Init(false, _publicKey);
        signer.BlockUpdate(data, 0, data.Length);
        return signer.VerifySignature(signature);
    }

    public void Dispose() { }
}
