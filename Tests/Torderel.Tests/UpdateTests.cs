/*
 * Tests the update check: UpdateService against a local LorreTix test server that serves a feed
 * file written for each test, and UpdateParser's signature check with throwaway RSA keys. The
 * constructor writes the feed to a temp file and starts the server on a free port; Dispose stops
 * the server before the file is deleted. Check drives a service through Start and TriggerUpdate
 * and waits for UpdateChecked. Pem and Der build a PEM public key from a key's parameters, so the
 * parser can be given keys that exist only in memory.
 */
using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DE.Zalritec.Torderel.Configuration;
using RestSharp;
using Servers;
using Update;
using Update.Exceptions;
using Xunit;

namespace Torderel.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Feed entries are chosen by this product uid; the "other" product's 9.0 must never be
        /// offered.
        /// </summary>
        private const string Product = "6f535c22-3ee1-4e10-8dfb-35fe82dcf168";

        /// <summary>
        /// For this product the feed holds an older release, a beta, a release in lower case with a
        /// padded comment, and 2.0, so channel match, version order and comment trimming are all
        /// exercised.
        /// </summary>
        private static readonly byte[] Feed = Encoding.UTF8.GetBytes(@"{""Products"":[
            {""ProductUid"":""other"",""Versions"":[{""Version"":""9.0"",""Channel"":""Release""}]},
            {""ProductUid"":""" + Product + @""",""Versions"":[
                {""Version"":""2.0"",""Channel"":""Release""},{""Version"":""3.0"",""Channel"":""Beta""},
                {""Version"":""0.9"",""Channel"":""Release""},{""Version"":""2.5"",""Channel"":""release"",""Comment"":"" new ""}]}]}");

        private readonly string feedFile = Path.Combine(Path.GetTempPath(), "update-feed-" + Guid.NewGuid() + ".json");
        private readonly StubApi server;

        public UpdateTests()
        {
            File.WriteAllBytes(feedFile, Feed);
            server = new LorreTixApi(TestProfile.FreePort(), feedFile).Start();
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(feedFile);
        }

        private class Factory : IUpdateConnectionFactory
        {
            public RestClient GetRestClient() => new RestClient();
        }

        private static UpdateService Check(UpdateService service)
        {
            // Start alone does not check; TriggerUpdate asks for a check, and the wait of up to 20
            // seconds fails the test if UpdateChecked never turns true.
            service.Start();
            service.TriggerUpdate();
            Assert.True(SpinWait.SpinUntil(() => service.UpdateChecked, 20000));
            return service;
        }

        [Fact]
        public void ChoosesNewestUpdateOfProductAndChannel()
        {
            var service = Check(new UpdateService(new Factory(), "1.0", "Release", false, false, server.BaseUrl + "product-updates.json"));

            Assert.Null(service.ErrorMessage);
            // From current version 1.0 on Release: 0.9 is older, 3.0 is Beta and 9.0 is another
            // product, leaving 2.5 and 2.0, newest first; "release" matches "Release", so the
            // channel is compared without case.
            Assert.Equal(new[] { "2.5", "2.0" }, service.Updates.Select(u => u.Version));
            Assert.Equal("new", service.LatestUpdate.Comment);
        }

        [Fact]
        public void FeedWithoutSignatureIsRefused()
        {
            var settings = new SettingsModel { UpdateChannel = "Release", UpdateActive = true, UpdateUrl = server.BaseUrl + "product-updates.json" };
            var service = Check(new UpdateService(new Factory(), settings));

            // The settings-based constructor asks for a signature, which the server does not give,
            // so the check ends with this message and no update.
            Assert.Equal("no update signature data available", service.ErrorMessage);
            Assert.False(service.IsUpdateAvailable);
        }

        [Fact]
        public void ParserAcceptsOnlyDataSignedByOneOfItsKeys()
        {
            using var key = new RSACryptoServiceProvider(1024);
            using var otherKey = new RSACryptoServiceProvider(1024);
            // Keys are tried in turn; the signing key is placed second, so a match on any of the
            // keys is enough.
            var parser = new UpdateParser(new[] { Pem(otherKey), Pem(key) });
            var signature = key.SignData(Feed, "SHA256");

            Assert.Equal(2, parser.ParseUpdateData(Feed, signature, true).Count);

            var tampered = (byte[])Feed.Clone();
            // Flipping one bit near the end keeps the length but changes the bytes the signature
            // covers.
            tampered[tampered.Length - 3] ^= 1;
            Assert.Throws<UpdateIntegrityException>(() => parser.ParseUpdateData(tampered, signature, true));
            Assert.Throws<UpdateIntegrityException>(() => new UpdateParser(Pem(otherKey)).ParseUpdateData(Feed, signature, true));
            Assert.Throws<UpdateIntegrityException>(() => parser.ParseUpdateData(Feed, null, true));
            // Empty data fails as an access error and not as an integrity error, even though the
            // signature is present.
            Assert.Throws<UpdateAccessException>(() => parser.ParseUpdateData(new byte[0], signature, true));
        }

        // PEM "PUBLIC KEY" (DER SubjectPublicKeyInfo) of a test key pair.
        private static string Pem(RSACryptoServiceProvider rsa)
        {
            var p = rsa.ExportParameters(false);
            var algorithm = Der(0x30, new byte[] { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 });
            // Prefixing a zero byte keeps the modulus read as a positive integer when its top bit
            // is set.
            var key = Der(0x30, Der(0x02, new byte[] { 0 }.Concat(p.Modulus).ToArray()), Der(0x02, p.Exponent));
            var spki = Der(0x30, algorithm, Der(0x03, new byte[] { 0 }.Concat(key).ToArray()));
            return "-----BEGIN PUBLIC KEY-----\n" + Convert.ToBase64String(spki, Base64FormattingOptions.InsertLineBreaks) + "\n-----END PUBLIC KEY-----";
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var body = parts.SelectMany(part => part).ToArray();
            // Short DER form below 128 bytes; above that, 0x81 plus one length byte or 0x82 plus
            // two bytes, e.g. a 140-byte body gets 0x81 0x8C and a 270-byte body 0x82 0x01 0x0E.
            var length = body.Length < 128 ? new[] { (byte)body.Length }
                : body.Length < 256 ? new byte[] { 0x81, (byte)body.Length } : new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length };
            return new[] { tag }.Concat(length).Concat(body).ToArray();
        }
    }
}
