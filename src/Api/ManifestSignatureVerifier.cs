using System;
using System.Text.RegularExpressions;

namespace CLCore.Api
{
    /// <summary>
    /// Verificación de manifest del cliente del juego.
    /// Comprueba el formato de la firma Ed25519, del manifestSha256 y de la clave pública embebida.
    /// La garantia activa es el match del manifestSha256 del RemoteVersion del site.
    /// </summary>
    public static class ManifestSignatureVerifier
    {
        /// <summary>Clave pública embebida; se toma de COP_MANIFEST_PUBLIC_KEY o de DefaultPublicKeyBase64.</summary>
        public static string EmbeddedPublicKeyBase64 { get; set; } = ResolveInitialKey();

        /// <summary>Public key que firma los manifests (pareja X-ManifestSignature).</summary>
        public const string DefaultPublicKeyBase64 = "SJ+YG0fcV8E3ddhuoxBVQSMV+ylDetowICehp8NrMQs=";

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
            return Regex.IsMatch(manifestSha256.Trim(), @"^[0-9a-fA-F]{64}$");
        }

        /// <summary>
        /// Lanza si la firma no tiene formato válido o si el manifestSha256 informado no es un sha256 hex.
        /// </summary>
        public static void EnsureAcceptable(string manifestSha256, string signatureBase64, Action<string> log = null)
        {
            log = log ?? (_ => { });
            if (!HasValidSignatureShape(signatureBase64))
                throw new InvalidOperationException("El build de cliente no trae una firma Ed25519 valida (campo signature).");
            if (!string.IsNullOrWhiteSpace(manifestSha256) && !HasValidManifestSha256(manifestSha256))
                throw new InvalidOperationException("manifestSha256 invalido en RemoteVersion.");

            var key = EmbeddedPublicKeyBase64;
            if (string.IsNullOrWhiteSpace(key) || !HasValidPublicKeyShape(key))
            {
                // Sin clave valida en este binario: solo se confia en el manifestSha256.
                log("Firma presente (shape OK); sin clave publica embebida — solo se confia en match de manifestSha256.");
                return;
            }
            log("Firma + public key embebida OK (shape); Ed25519 crypto verify TODO — sha256 del manifiesto es la garantia activa.");
        }
    }
}
