/*
 * Deserializes sound pack project XML into ProjectFileM objects, either from one path on disk or
 * from every "ssp" file the platform file service lists, keyed by file name in Packs. The file
 * service is resolved lazily through DependencyService on first use.
 */
namespace PackFileService
{
    using Contract;

    using SoundPackService.Contract;

    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using Xamarin.Forms;

    using Contract.Interface;

    public class PackFileManager
    {
        private PackFileManager _packManager;

        private IFileService _fileService;

        public ProjectFileM Read(string pathName)
        {
            using (var f = File.OpenRead(pathName))
            {
                var reader = new XmlTextReader(f);
                // A null resolver stops the reader from fetching external entities or DTDs
                // referenced by the file.
                reader.XmlResolver = null;
                // extraTypes lets the serializer read elements of the three derived initiator
                // types.
                var deserializer = new XmlSerializer(
                    typeof(ProjectFileM),
                    extraTypes: new[] { typeof(RangeScheduledSoundInitiator), typeof(CyclicRangeScheduledSoundInitiator), typeof(ManualScheduledSoundInitiator) });

                var projectFile = (ProjectFileM)deserializer.Deserialize(reader);
                // Set after deserialization, so the result always carries the path it was read
                // from.
                projectFile.FilePathName = pathName;

                return projectFile;
            }
        }

        public void PlayPack(string name)
        {

        }

        private PackFileManager PackManager => _packManager ?? (_packManager = new PackFileManager());

        private IFileService FileService => _fileService ?? (_fileService = DependencyService.Get<IFileService>());

        public Dictionary<string, ProjectFileM> Packs = new Dictionary<string, ProjectFileM>();

        public void LoadAllPacks()
        {
            // Clearing first makes a reload replace earlier packs rather than merge with them.
            Packs.Clear();
            var fileNames = FileService?.GetFiles("ssp");
            if (fileNames == null)
            {
                return;
            }
            foreach (var item in fileNames)
            { 
                // _fileService is set by the FileService getter above.
                var file = _fileService.Read(item);

                var reader = new XmlTextReader(new MemoryStream(Encoding.UTF8.GetBytes(file)));
                reader.XmlResolver = null;
                var deserializer = new XmlSerializer(
                    typeof(ProjectFileM),
                    extraTypes: new[] { typeof(RangeScheduledSoundInitiator), typeof(CyclicRangeScheduledSoundInitiator), typeof(ManualScheduledSoundInitiator) });
                    
                var pack = (ProjectFileM)deserializer.Deserialize(reader);

                // Add throws on a duplicate name, leaving Packs partly filled.
                Packs.Add(item, pack);
            }
        }

    }
}
