/*
 * Builds an in-memory list of DCC configurations by deserializing XML from embedded ".dcg"
 * resources, then from ".dcg" files listed by a platform file service, and answers lookups by GUID
 * against that list. LoadAllConfigs has to run before the lookups, because they only search the
 * list it fills; each reload clears the list and renumbers entries from zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Contract;
using Contract.Interface;
using System.Reflection;
using Xamarin.Forms;
using System.Linq.Expressions;

namespace DccConfigService
{
    public class ConfigFileManager
    {
        public List<DccConfigM> DccConfigs = new List<DccConfigM>();

        IFileService _fileService = null;
        IFileService FileService
        {
            get
            {
                // Resolves the global IFileService on first access and caches it; while the result
                // is null, each access asks DependencyService again.
                return _fileService =
                    _fileService ??
                     DependencyService.Get<IFileService>(DependencyFetchTarget.GlobalInstance);
            }
        }



        public void LoadAllConfigs()
        {
            DccConfigs.Clear();
            int nextId = 0;
            // The "None" placeholder with an empty GUID always takes Id 0, so loaded configs are
            // numbered from 1; for example, two resources and one file get 1, 2 and 3.
            DccConfigM noneConfig = new DccConfigM() { DccConfigGuid = Guid.Empty, VendorName = "None", DccConfigId = nextId++ };
            DccConfigs.Add(noneConfig);

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Any resource whose name contains ".dcg" anywhere qualifies, not only names ending
            // with it.
            foreach (string resourceName in assembly.GetManifestResourceNames().Where((n => n.Contains(".dcg"))))
            {
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    string sXml = new StreamReader(stream).ReadToEnd();
                    MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(sXml));
                    XmlTextReader xmlTextReader = new XmlTextReader(memoryStream);
                    XmlSerializer ser = new XmlSerializer(typeof(DccConfigM));
                    DccConfigM dc = (DccConfigM)ser.Deserialize(xmlTextReader);
                    dc.DccConfigId = nextId++;
                    DccConfigs.Add(dc);
                }
            }


            var externalDccConfigs = FileService?.GetFiles("dcg");
            foreach (string fileName in externalDccConfigs ?? Enumerable.Empty<string>())
            {
                string sXml = _fileService.Read(fileName);
                MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(sXml));
                XmlTextReader xmlTextReader = new XmlTextReader(memoryStream);
                xmlTextReader.XmlResolver = null;
                XmlSerializer ser = new XmlSerializer(typeof(DccConfigM));
                DccConfigM dc = (DccConfigM)ser.Deserialize(xmlTextReader);
                dc.DccConfigId = nextId++;
                DccConfigs.Add(dc);
            }

        }

        public DccConfigM FindDccConfig(Guid dccConfigGuid)
        {
            // Returns null when no entry matches; Guid.Empty matches the "None" placeholder.
            return DccConfigs.FirstOrDefault(dc => dc.DccConfigGuid == dccConfigGuid);
        }

        public IEnumerable<DccFunctionM> GetManualInitiators(Guid dccConfigGuid)
        {
            // The config lookup runs now, but the IsSpecial filter is deferred until the result is
            // enumerated.
            return FindDccConfig(dccConfigGuid).Functions.Where(dccf => dccf.IsSpecial);
        }



    }
}
