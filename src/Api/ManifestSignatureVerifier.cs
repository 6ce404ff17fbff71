using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Utilities.Encoders;
using System;
using System.Text.RegularExpressions;

namespace CLCore.Api
{
    /// <summary>
    /// Verificación de manifest del cliente del juego.
    /// Verifica la firma Ed25519 del manifestSha256 (los 32 bytes del digest) con la clave pública embebida.
    /// Sin clave valida embebida, la garantia es solo el match del manifestSha256 del RemoteVersion del site.
    /// </summary>
    public static class ManifestSignatureVerifier
    {
        /// <summary>Clave pública embebida; se toma de COP_MANIFEST_PUBLIC_KEY o de DefaultPublicKeyBase64.</summary>
        public static string EmbeddedPublicKeyBase64 { get; set; } = ResolveInitialKey();

        /// <summary>Public key que firma los manifests (pareja X-ManifestSignature).</summary>
        public const string DefaultPublicKeyBase64 = "SJ+YG0fcV8E3ddhuoxBVQSMV+ylDetowICehp8NrMQs=";

        /// <summary>
        /// Runs once as the property initializer. Assigning EmbeddedPublicKeyBase64 later replaces
        /// it. Any failure reading the environment falls back to the default key.
        /// </summary>
        private static string ResolveInitialKey()
        {
            try
            {
                var env = Environment.GetEnvironmentVariable("COP_MANIFEST_PUBLIC_KEY");
                if (!string.IsNullOrWhiteSpace(env))
                    return env.Trim();
            }
            catch { /* ignore */ }
            return DefaultPublicKeyBase64;
        }

        /// <summary>
        /// Ed25519 signatures are exactly 64 bytes. Malformed base64 returns false instead of
        /// throwing.
        /// </summary>
        public static bool HasValidSignatureShape(string signatureBase64)
        {
            if (string.IsNullOrWhiteSpace(signatureBase64))
                return false;
            try
            {
                var bytes = Convert.FromBase64String(signatureBase64.Trim());
                return bytes != null && bytes.Length == 64;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Ed25519 public keys are exactly 32 bytes.
        /// </summary>
        public static bool HasValidPublicKeyShape(string publicKeyBase64)
        {
            if (string.IsNullOrWhiteSpace(publicKeyBase64))
                return false;
            try
            {
                var bytes = Convert.FromBase64String(publicKeyBase64.Trim());
                return bytes != null && bytes.Length == 32;
            }
            catch
            {
                return false;
            }
        }

        public static bool HasValidManifestSha256(string manifestSha256)
        {
            if (string.IsNullOrWhiteSpace(manifestSha256))
                return false;
            // A SHA-256 digest is 32 bytes, so it is 64 hex digits in either case after trimming.
            return Regex.IsMatch(manifestSha256.Trim(), @"^[0-9a-fA-F]{64}$");
        }

        /// <summary>
        /// Lanza si la firma no tiene formato válido, si el manifestSha256 informado no es un sha256 hex
        /// o si, con clave embebida valida, la firma no verifica sobre el manifestSha256.
        /// </summary>
        public static void EnsureAcceptable(string manifestSha256, string signatureBase64, Action<string> log = null)
        {
            // A no-op logger lets the steps below call log without null checks.
            log = log ?? (_ => { });
            if (!HasValidSignatureShape(signatureBase64))
                throw new InvalidOperationException("El build de cliente no trae una firma Ed25519 valida (campo signature).");
            // A missing manifestSha256 passes this check; only a present but malformed one throws.
            // Whether a missing one is fatal depends on the key check below.
            if (!string.IsNullOrWhiteSpace(manifestSha256) && !HasValidManifestSha256(manifestSha256))
                throw new InvalidOperationException("manifestSha256 invalido en RemoteVersion.");

            var key = EmbeddedPublicKeyBase64;
            // Without a usable key this returns after the shape checks, and no cryptographic
            // verification happens.
            if (string.IsNullOrWhiteSpace(key) || !HasValidPublicKeyShape(key))
            {
                // Sin clave valida en este binario: solo se confia en el manifestSha256.
                log("Firma presente (shape OK); sin clave publica embebida — solo se confia en match de manifestSha256.");
                return;
            }
            // Once a valid key exists, manifestSha256 becomes mandatory.
            if (!HasValidManifestSha256(manifestSha256))
                throw new InvalidOperationException("RemoteVersion no trae el manifestSha256 sobre el que se verifica la firma.");
            // The signed message is the 32 raw digest bytes, not the 64-character hex text. For
            // example, "ab..." decodes to byte 0xAB. Verifying over the hex string would fail.
            var digest = Hex.Decode(manifestSha256.Trim());
            var verifier = new Ed25519Signer();
            verifier.Init(false, new Ed25519PublicKeyParameters(Convert.FromBase64String(key.Trim()), 0));
            verifier.BlockUpdate(digest, 0, digest.Length);
            if (!verifier.VerifySignature(Convert.FromBase64String(signatureBase64.Trim())))
                throw new InvalidOperationException("La firma Ed25519 del build de cliente no corresponde al manifestSha256.");
            log("Firma Ed25519 verificada con la clave publica embebida.");
        }
    }
}
