/*
 * Checks three rules with local inputs only: how ServerMapper orders the catalog and folds in
 * local preferences, how ManifestSignatureVerifier accepts an Ed25519 signature over a manifest
 * hash, and how CLClient exchanges lines with a TCP server run inside the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CLCore.Api;
using CLCore.Models;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

namespace CLCore.Tests
{
    public class ServerRulesTests
    {
        private static CatalogServerDto Catalog(string slug, double score, bool featured = false)
        {
            return new CatalogServerDto { Slug = slug, Score = score, Promotion = new PromotionDto { IsFeatured = featured } };
        }

        [Fact]
        public void MergeOrdersCatalogAndKeepsLocalPreferences()
        {
            var manual = new ServerConfiguration { ServerName = "Mine", LoginHost = "my.host" };
            // The favourite is written with spaces, the local "low" entry overrides its connection
            // fields, "top" carries a local IsManual flag, and the slugless server exists only
            // here.
            var prefs = new LoaderConfig
            {
                FavoriteSlugs = new List<string> { " low " },
                Servers = new List<ServerConfiguration>
                {
                    new ServerConfiguration { Slug = "low", LoginHost = "near.low", LoginPort = 9959, ExecutableName = "Game.exe" },
                    new ServerConfiguration { Slug = "top", IsManual = true },
                    manual
                }
            };

            // Expected order: featured "star", then score high to low ("top" 9, "low" 1), then
            // local servers; the null catalog entry is dropped, and the expected null slug is the
            // manual server's.
            var list = ServerMapper.MergeCatalogWithPrefs(
                new[] { Catalog("low", 1), Catalog("top", 9), Catalog("star", 0, featured: true), null }, prefs);

            Assert.Equal(new[] { "star", "top", "low", null }, list.Select(s => s.Slug));
            var low = list[2];
            Assert.True(low.IsFavorite);
            Assert.Equal("near.low 9959 Game.exe", low.LoginHost + " " + low.LoginPort + " " + low.ExecutableName);
            // A local IsManual on a slug the catalog has does not carry over.
            Assert.False(list[1].IsFavorite || list[1].IsManual);
            // The merge returns the caller's own instance and flags it, so it changes the
            // preferences passed in.
            Assert.Same(manual, list[3]);
            Assert.True(manual.IsManual);
        }

        [Fact]
        public void ManifestSignatureIsVerifiedWithTheEmbeddedKey()
        {
            var privateKey = new Ed25519PrivateKeyParameters(new SecureRandom());
            // The hash is 64 hex digits; the signer takes the 32 bytes they decode to, not the
            // text.
            var sha = new string('a', 64);
            var signer = new Ed25519Signer();
            signer.Init(true, privateKey);
            signer.BlockUpdate(Hex.Decode(sha), 0, 32);
            var signature = Convert.ToBase64String(signer.GenerateSignature());
            var logged = new List<string>();
            // The embedded key is static, so it is swapped for this run's public key and put back
            // in finally.
            var embedded = ManifestSignatureVerifier.EmbeddedPublicKeyBase64;
            ManifestSignatureVerifier.EmbeddedPublicKeyBase64 = Convert.ToBase64String(privateKey.GeneratePublicKey().GetEncoded());
            try
            {
                ManifestSignatureVerifier.EnsureAcceptable(sha, signature, logged.Add);

                Assert.Single(logged);
                // Each broken input must end in InvalidOperationException: a signature that
                // doesn't verify, another hash, a null hash, a 32-byte signature, non-base64 text
                // and a short hash. The logger argument can be left out.
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable(sha, Convert.ToBase64String(new byte[64])));
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable(new string('b', 64), signature));
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable(null, signature));
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable(sha, Convert.ToBase64String(new byte[32])));
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable(sha, "no es base64"));
                Assert.Throws<InvalidOperationException>(() => ManifestSignatureVerifier.EnsureAcceptable("xyz", signature));
            }
            finally
            {
                ManifestSignatureVerifier.EmbeddedPublicKeyBase64 = embedded;
            }
        }

        [Fact]
        public void LoaderPortLinesGetTheirReplies()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
            {
                using (var socket = listener.AcceptTcpClient())
                using (var reader = new System.IO.StreamReader(socket.GetStream()))
                using (var writer = new System.IO.StreamWriter(socket.GetStream()) { AutoFlush = true })
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        writer.WriteLine("OK " + line);
                }
            });
            server.Start();
            try
            {
                var client = new CLClient("127.0.0.1", (uint)((IPEndPoint)listener.LocalEndpoint).Port);
                // The server answers "ping" with "OK ping", yet the assertion wants "OK login
                // Ana", so that earlier reply must not be what SendAndGetMessage returns.
                client.Send("ping");
                Assert.Equal("OK login Ana", client.SendAndGetMessage("login Ana").MessageString);
                client.Disconnect();
                // The server thread ends only when ReadLine sees the connection closed, so the
                // join checks that Disconnect closed it within five seconds.
                Assert.True(server.Join(5000));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
