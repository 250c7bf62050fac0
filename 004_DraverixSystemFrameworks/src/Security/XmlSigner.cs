using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace Draverix.SystemFrameworks.Security
{
	/// <summary>
	/// Summary description for XmlSigner.
	/// </summary>
	public class XmlSigner
	{
		public const string Id = "DraverixSignedXml";

		private XmlSigner()
		{
		}

		/// <summary>
		/// Wraps the content in an Object with Id DraverixSignedXml and returns an enveloping
		/// Signature that references it as "#DraverixSignedXml".
		/// </summary>
		public static XmlElement GetSignedXml(XmlElement element, AsymmetricAlgorithm key)
		{
			// Do not sign a signature element. Use its content.
			if(element.LocalName == "Signature")
			{
				// Throws an ArgumentException if we don't have a signature element with the propper Id
				element = GetContent(element);
			}


			SignedXml signedXml = new SignedXml();

			signedXml.SigningKey = key;

			// Create a data object to hold the data to sign.
			DataObject dataObject = new DataObject();
			// The element's child nodes become the object's data; the element's own tag is not
			// kept.
			dataObject.LoadXml(element);
			
			// Set after LoadXml, so it overrides any Id read from the element.
			dataObject.Id = Id;

			// Add the data object to the signature.
			signedXml.AddObject(dataObject);

			// Create a reference to be signed.
			Reference reference = new Reference();
			reference.Uri = "#" + Id;

			// Add the reference to the SignedXml object.
			signedXml.AddReference(reference);
			// Compute the signature.
			signedXml.ComputeSignature();
			// No KeyInfo is added, so a checker must supply the key, as CheckSignature does.
			return signedXml.GetXml();
		}

		/**
		 * Checkl the signature of the spcified XML element
		 * @param	signature	The XML signature
		 * @param	key			The key used for validatation 
		 * @return	true if we have a valid signature and false otherwise	
		 * @throws	ApplicationException	If the element is not a Signature element
		 */
		
		public static bool CheckSignature(XmlElement signature, AsymmetricAlgorithm key)
		{
			// Only the local name is checked, not the namespace.
			if(signature.LocalName != "Signature")
			{
				throw new ApplicationException("This is not a Signature element!");
			}

			SignedXml signedXml = new SignedXml();
			signedXml.LoadXml(signature);

			return signedXml.CheckSignature(key);			
		}

		public static XmlElement GetContent(XmlElement element)
		{
			// Searches descendants at any depth by tag name. Exactly one match with the expected
			// Id is accepted.
			XmlNodeList childList = element.GetElementsByTagName("Object");

			// Be a bit carefull. We don't want other elements to be signed ops.
			// Throw an exception if we don't have exactly ONE child with the expected Id
			if(childList.Count != 1 || childList[0].Attributes["Id"] == null ||
				childList[0].Attributes["Id"].Value != Id)
			{
				throw new ArgumentException("element", 
					"Invalid signed XML. Expected an 'Object' element with the Id " + Id);
			}

			return (XmlElement) childList[0];
		}

		public static string GetLicenseContent(XmlElement element)
		{
			XmlElement content = GetContent(element);

			// Verify we have the proper license element and that is contains at least the minimal
			// information we need - Id and Expiration Day
			if(content.FirstChild == null ||
				content.FirstChild.Attributes["Id"] == null ||
				content.FirstChild.Attributes["Id"].Value.Length == 0 || 
				content.FirstChild.Attributes["ExpirationDate"] == null ||
				content.FirstChild.Attributes["ExpirationDate"].Value.Length == 0)
			{
				throw new ArgumentException("element", 
					"Invalid signed XML. Expected an 'License' element with non empty Id and ExpirationDate");
			}

			return content.FirstChild.InnerXml;
		}
	}
}
