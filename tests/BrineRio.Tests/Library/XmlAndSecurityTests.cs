/*
 * Tests XML helpers for hierarchical data binding and attribute or element lookup, and security
 * helpers: RSA encryption and signing, password-based encryption, MD5 fingerprints and
 * SecureString conversion. Each test uses small inline XML or short strings and checks round trips
 * or exact outputs.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml;
using System.Xml.Linq;
using BrineRio.Linq.Xml;
using BrineRio.Security;
using Xunit;

namespace BrineRio.Tests.Library
{
    public class XmlAndSecurityTests
    {
        [Fact]
        public void HierarchyDataGivesXPathsAndChildren()
        {
            // The text node between the books is skipped, so only the two book elements are
            // enumerated.
            var doc = XDocument.Parse("<catalog><book/>text<book><title>T</title></book></catalog>");
            var books = doc.ToHierarchicalEnumerable().Cast<XElement>().ToList();
            Assert.Equal(2, books.Count);
            var second = (XHierarchyData)new XHierarchicalEnumerable(doc).GetHierarchyData(books[1]);
            // Paths use each element's 1-based position among siblings of the same name.
            Assert.Equal("/catalog/book[2]", second.Path);
            Assert.True(second.HasChildren);
            Assert.Equal("/catalog/book[2]/title[1]", ((XHierarchyData)second.GetChildren().GetHierarchyData(books[1].Element("title"))).Path);
            Assert.Equal("catalog", ((XElement)second.GetParent().Item).Name.LocalName);
            // An item that is not an element gives null.
            Assert.Null(new XHierarchicalEnumerable(doc).GetHierarchyData("no element"));
        }

        [Fact]
        public void AttributeAndElementHelpers()
        {
            var elem = XElement.Parse("<a x='1'><b>v</b></a>");
            Assert.Equal("1", elem.GetAttributeValue("x"));
            Assert.Null(elem.GetAttributeValue("y"));
            Assert.Equal("v", elem.GetElementValue("b"));
            Assert.Null(elem.GetElementValue("c"));
            elem.RemoveAttribute("x");
            Assert.Null(elem.Attribute("x"));

            var node = new XmlDocument();
            node.LoadXml("<a x='1'/>");
            Assert.Equal("1", node.DocumentElement.GetValueOrNull("x"));
            Assert.Null(node.DocumentElement.GetValueOrNull("y"));
        }

        [Fact]
        public void EncryptionRoundTripsAndSigns()
        {
            var owner = new Encryption();
            var sender = new Encryption(owner.GetPublicKey());
            var message = sender.EncryptMessage("secret text");
            // The sender encrypts with the owner's public key; the message goes through its string
            // form and back before the owner decrypts it.
            Assert.Equal("secret text", owner.DecryptMessage(CipherMessage.GetCipherMessage(message.ToString())));
            var other = new MemoryStream();
            new SoapFormatter().Serialize(other, new Note { Text = "text" });
            // A SOAP payload of another type is rejected with SerializationException.
            Assert.Throws<SerializationException>(() => CipherMessage.GetCipherMessage(System.Text.Encoding.ASCII.GetString(other.ToArray())));
            // Encrypted with the public key alone and decrypted with the key pair.
            Assert.Equal("hi", Encryption.RSADecryptString(Encryption.RSAEncryptString("hi", owner.GetPublicKey()), owner.GetPrivateAndPublicKey()));

            var signature = owner.SignMessage("data");
            // Signed with the owner's private key and checked by a holder of the public key only;
            // other data fails.
            Assert.True(sender.VerifySignature(signature, "data"));
            Assert.False(sender.VerifySignature(signature, "other"));

            var cipher = Encryption.SimpleEncryptString("plain", "pass");
            Assert.Equal("plain", Encryption.SimpleDecryptString(cipher, "pass"));
            // A wrong password makes decryption throw; ThrowsAny also accepts derived exception
            // types.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Encryption.SimpleDecryptString(cipher, "wrong"));
        }

        /// <summary>
        /// [Serializable] is needed for SoapFormatter to write this type.
        /// </summary>
        [System.Serializable]
        private class Note { public string Text; }

        [Fact]
        public void FingerprintsAndSecureStrings()
        {
            // 32 uppercase hex digits are the 16-byte MD5 digest.
            Assert.Matches("^[0-9A-F]{32}$", "abc".ToMd5Fingerprint());
            Assert.Equal("abc".ToMd5Fingerprint(), "abc".ToMd5Fingerprint());
            Assert.NotEqual("abc".ToMd5Fingerprint(), "abd".ToMd5Fingerprint());
            Assert.Equal("pa55", "pa55".ToSecureString().ToClearTextString());
            // A null SecureString gives null rather than throwing.
            Assert.Null(((System.Security.SecureString)null).ToClearTextString());
        }
    }
}
