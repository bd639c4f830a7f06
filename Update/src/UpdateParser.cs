/*
 * Verifies and parses a downloaded update list. ParseUpdateData rejects empty input and can check
 * an RSA signature over the raw bytes. Only after that does it decode the bytes as UTF-8 JSON and
 * read the Products array into ProductInformation objects. CheckSignature hashes the data with
 * SHA-256 once and tries each configured PEM public key in turn, accepting the first that
 * verifies. A key becomes an RSA provider by stripping the PEM armor, base64-decoding it and
 * walking the DER structure by hand for modulus and exponent.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Update.Exceptions;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Update
{
    public class UpdateParser
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(UpdateParser));

        private readonly string[] publicKeys;

        public UpdateParser(string[] publicKeys)
        {
            this.publicKeys = publicKeys;
        }

        public UpdateParser(string publicKey)
        {
            publicKeys = new string[] { publicKey };
        }

        public List<ProductInformation> ParseUpdateData(byte[] json, byte[] signature, bool checkSignature)
        {
            if (json == null || json.Length == 0)
            {
                log.Warn("No update data found");
                throw new UpdateAccessException("No update data found");
            }

            // Verification runs on the exact received bytes before any parsing, so the signature
            // must cover this same byte sequence.
            if (checkSignature)
            {
                CheckSignature(json, signature);
            }

            // The top-level value must be a JSON object; JObject.Parse throws for arrays or
            // malformed text, and that exception is not wrapped.
            dynamic content = JObject.Parse(Encoding.UTF8.GetString(json));
            return content.Products.ToObject<List<ProductInformation>>();
        }

        private void CheckSignature(byte[] json, byte[] signature)
        {
            if (signature == null || signature.Length == 0)
            {
                log.Warn("no update signature data available");
                throw new UpdateIntegrityException("no update signature data available");
            }

            // Stays false when publicKeys is empty, so the check then fails below.
            bool signatureMatches = false;
            try
            {
                SHA256 sha256 = SHA256.Create();
                log.Debug("computing hash");
                byte[] hash = sha256.ComputeHash(json);
                log.Debug($"computed hash: {BitConverter.ToString(hash)}");
                log.Debug("Decrypting signature");

                foreach (var key in publicKeys)
                {
                    log.Debug($"Checking signature with public key");
                    // When DecodeX509PublicKey returns null, calling VerifyHash on it throws, and
                    // the catch below reports that as an integrity failure.
                    using (RSACryptoServiceProvider rsa = DecodeX509PublicKey(Convert.FromBase64String(TryDecodeOpenSSLKey(key))))
                    {
                        // RSACryptoServiceProvider.VerifyHash checks PKCS#1 v1.5 padding against
                        // the given SHA-256 OID.
                        signatureMatches = rsa.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA256"), signature);
                    }
                    log.Debug($"signatureMatches: {signatureMatches}");

                    // A non-matching key moves on to the next one, and the first match ends the
                    // loop.
                    if (signatureMatches) break;
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
                // Only the message is carried over; the original exception is logged but not
                // attached as the inner exception.
                throw new UpdateIntegrityException("Update signature check failed: " + ex.Message);
            }

            if (!signatureMatches)
            {
                log.Warn("Signature validation failed");
                throw new UpdateIntegrityException("Signature validation failed");
            }
            else
            {
                log.Debug("signature matches");
            }
        }

        public String TryDecodeOpenSSLKey(String input)
        {
            // Convert.FromBase64String ignores the line breaks left inside the key, so only the
            // armor lines and outer whitespace are removed.
            return input.Replace("-----BEGIN PUBLIC KEY-----", "")
            .Replace("-----END PUBLIC KEY-----", "").Trim();
        }

        /// <summary>
        /// Walks a DER SubjectPublicKeyInfo: outer SEQUENCE, algorithm SEQUENCE, BIT STRING, inner
        /// SEQUENCE, then INTEGER modulus and INTEGER exponent. Returns null on any unexpected tag
        /// or length form, or on any exception while reading. The outer structures are accepted
        /// only with one- or two-byte long-form lengths.
        /// </summary>
        private static RSACryptoServiceProvider DecodeX509PublicKey(byte[] x509Key)
        {
            // encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
            byte[] seqOid = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

            // ---------  Set up stream to read the asn.1 encoded SubjectPublicKeyInfo blob  ------
            using (MemoryStream mem = new MemoryStream(x509Key))
            {
                using (BinaryReader binr = new BinaryReader(mem))    //wrap Memory Stream with BinaryReader for easy reading
                {
                    try
                    {
                        // BinaryReader reads little-endian, so 0x8130 is the bytes 30 81: a
                        // SEQUENCE tag with a one-byte length, which is skipped because the walk
                        // does not need it.
                        ushort twobytes = binr.ReadUInt16();
                        switch (twobytes)
                        {
                            case 0x8130:
                                binr.ReadByte();    //advance 1 byte
                                break;
                            case 0x8230:
                                binr.ReadInt16();   //advance 2 bytes
                                break;
                            default:
                                return null;
                        }

                        byte[] seq = binr.ReadBytes(15);
                        if (!CompareBytearrays(seq, seqOid))   //make sure Sequence for OID is correct
                        {
                            return null;
                        }

                        twobytes = binr.ReadUInt16();
                        if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                        {
                            binr.ReadByte();    //advance 1 byte
                        }
                        else if (twobytes == 0x8203)
                        {
                            binr.ReadInt16();   //advance 2 bytes
                        }
                        else
                        {
                            return null;
                        }

                        // The first content byte of a BIT STRING counts unused bits, and it must
                        // be zero here.
                        byte bt = binr.ReadByte();
                        if (bt != 0x00)     //expect null byte next
                        {
                            return null;
                        }

                        twobytes = binr.ReadUInt16();
                        if (twobytes == 0x8130)
                        {
                            binr.ReadByte();    //advance 1 byte
                        }
                        else if (twobytes == 0x8230)
                        {
                            binr.ReadInt16();   //advance 2 bytes
                        }
                        else
                        {
                            return null;
                        }

                        // This is the one length actually used: 02 81 gives a one-byte modulus
                        // length, and 02 82 a two-byte big-endian one.
                        twobytes = binr.ReadUInt16();
                        byte lowbyte = 0x00;
                        byte highbyte = 0x00;

                        if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                        {
                            lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
                        }
                        else if (twobytes == 0x8202)
                        {
                            highbyte = binr.ReadByte();
                            lowbyte = binr.ReadByte();
                        }
                        else
                        {
                            return null;
                        }

                        // Example: bytes 02 82 01 01 give highbyte 0x01 and lowbyte 0x01, so
                        // modint is {01, 01, 00, 00} and modsize is 257.
                        byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
                        int modsize = BitConverter.ToInt32(modint, 0);

                        // Peeks at the first modulus byte by reading it and seeking back one
                        // position.
                        byte firstbyte = binr.ReadByte();
                        binr.BaseStream.Seek(-1, SeekOrigin.Current);

                        // DER adds a leading 0x00 when the top bit is set, to keep the INTEGER
                        // positive. RSAParameters takes the bare magnitude, so the 257 of the
                        // example becomes 256 bytes, a 2048-bit modulus.
                        if (firstbyte == 0x00)
                        {   //if first byte (highest order) of modulus is zero, don't include it
                            binr.ReadByte();    //skip this null byte
                            modsize -= 1;   //reduce modulus buffer size by 1
                        }

                        byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

                        if (binr.ReadByte() != 0x02)            //expect an Integer for the exponent data
                        {
                            return null;
                        }

                        // The length is a single short-form byte, and the exponent bytes stay
                        // big-endian, as RSAParameters expects.
                        int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
                        byte[] exponent = binr.ReadBytes(expbytes);

                        // ------- create RSACryptoServiceProvider instance and initialize with public key -----
                        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                        RSAParameters RSAKeyInfo = new RSAParameters
                        {
                            Modulus = modulus,
                            Exponent = exponent
                        };
                        // ImportParameters can throw for inconsistent values, and the catch below
                        // then returns null.
                        rsa.ImportParameters(RSAKeyInfo);

                        return rsa;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Compares element by element; unequal lengths, including a short ReadBytes result, return
        /// false first, which also keeps b[i] in bounds.
        /// </summary>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }

            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                {
                    return false;
                }
                i++;
            }

            return true;
        }
    }
}
