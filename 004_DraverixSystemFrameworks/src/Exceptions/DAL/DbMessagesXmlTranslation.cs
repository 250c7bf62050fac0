/*
 * Builds, once per process, a lookup of database error translations read from an XML source named
 * by the ErpDbMessagesFile setting, and answers lookups by error number and extracted message
 * values. Each message element stores its translation under its id attribute and a key joined from
 * its keys/key texts. When the setting is absent, the map stays empty and every lookup returns
 * null.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;

using Draverix.SystemFrameworks.Exceptions;
using Draverix.SystemFrameworks.ApplicationConfiguration;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	/// <summary>
	/// Loads database message translations from an XML file.
	/// </summary>
	public class DbMessagesXmlTranslation
	{
		private static string ERP_DB_MESSAGES_FILE_KEY= "ErpDbMessagesFile";
		private Hashtable messageMapFromXmlFile=new Hashtable();

		/// <summary>
		/// Built during type initialization, so a loading error, such as a duplicate key, surfaces
		/// as a TypeInitializationException on first use of the class.
		/// </summary>
		private static DbMessagesXmlTranslation theOnlyInstance=new DbMessagesXmlTranslation();
		private DbMessagesXmlTranslation()
		{
			LoadDbMessagesFromXml();
		}

		private void LoadDbMessagesFromXml()
		{
			XmlDocument doc=new XmlDocument();
			doc.XmlResolver=null;
			string resourceName=null;
			try
			{				
				resourceName=AppSettings.GetValue(ERP_DB_MESSAGES_FILE_KEY);
			} 
			catch (ArgumentNullException)
			{
				return;
			}
			if( resourceName == null )
			{
				//config file name not set, probably we are in TEST runtime environment
				return;
			}

			// The setting is first tried as an embedded resource of the entry assembly, prefixed
			// with that assembly's name; with no such resource or no entry assembly, it is read as
			// a file path.
			Assembly assemblyEntry=Assembly.GetEntryAssembly();

			Stream xmlResourceStream=null;
			if(assemblyEntry != null)
			{
				xmlResourceStream=assemblyEntry.GetManifestResourceStream(assemblyEntry.GetName().Name+"."+resourceName);
			}
			
			StreamReader streamReader;
			
			if(xmlResourceStream != null)
			{
				streamReader = new StreamReader(xmlResourceStream);
			}
			else
			{
				streamReader = new StreamReader(resourceName);	
			}
			
			string xmlContent = streamReader.ReadToEnd();
			doc.LoadXml(xmlContent);

			XmlNodeList messageList=doc.SelectNodes("//message");
			for(int i=0;i<messageList.Count;i++)
			{
				XmlElement xmlElement=(XmlElement)messageList[i];
				string messageId=xmlElement.Attributes["id"].Value;
				XmlNode xmlNodeTranslation=xmlElement.SelectSingleNode("translation");
				string translation=xmlNodeTranslation.InnerText;
				XmlNodeList keyList=xmlElement.SelectNodes("keys/key");
				StringCollection keys=new StringCollection();
				for(int j=0;j<keyList.Count;j++)
				{
					XmlElement keyElement=(XmlElement)keyList[j];
					keys.Add(keyElement.InnerText);
				}
				StringDictionary messageUnderMessageId;
				// The same id with the same joined key throws; an equal key under a different id
				// is allowed.
				string key=BuildKey(keys);
				if(messageMapFromXmlFile.ContainsKey(messageId))
				{
					messageUnderMessageId=(StringDictionary)messageMapFromXmlFile[messageId];
					if(messageUnderMessageId.ContainsKey(key))
					{
						throw new BaseApplicationException("Duplicate key "+key);
					}
					messageUnderMessageId.Add(key,translation);
				}
				else
				{
					messageUnderMessageId=new StringDictionary();
					messageUnderMessageId.Add(key,translation);
					messageMapFromXmlFile.Add(messageId,messageUnderMessageId);
				}
			}

		}

		/// <summary>
		/// Upper-cases each value and joins them with underscores, e.g. {"PRIMARY KEY","PK_X"}
		/// gives "PRIMARY KEY_PK_X"; an empty collection gives an empty key.
		/// </summary>
		private string BuildKey(StringCollection col)
		{
			StringBuilder res = new StringBuilder("");
			for(int i=0;i<col.Count;i++)
			{
				res.Append(col[i].ToUpper()+"_");
			}
			if(res.Length>0)
			{
				res = res.Remove(res.Length-1,1);
			}
			return res.ToString();
		}

		/// <summary>
		/// Looks up the number's text form, then the built key; returns null when either level is
		/// missing.
		/// </summary>
		internal string FindMessage(int noError, StringCollection keys)
		{
			string key=BuildKey(keys);
			if(messageMapFromXmlFile.ContainsKey(noError.ToString()))
			{
				StringDictionary mediumKeyMap=(StringDictionary)messageMapFromXmlFile[noError.ToString()];
				if(mediumKeyMap.ContainsKey(key))
				{
					return mediumKeyMap[key];
				}
				else
				{
					return null;
				}
			}
			
			return null;
		}
		internal static DbMessagesXmlTranslation GetInstance()
		{
			return theOnlyInstance;
		}
	}
}
