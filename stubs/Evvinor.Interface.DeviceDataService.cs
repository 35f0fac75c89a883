// Stand-in for the host program's interfaces Evvinor.Interface.DeviceDataService: the device's
// e-book data service, which the device service hands out, and a plain one of the stand-in phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.DeviceDataService
{
    public interface IEBook
    {
        void CheckScan(Action<uint> callback);
        void Load(Action<long, byte[]> callback);
        void DeInit();
        void EbookScan();
        void Refresh(byte[] data);
    }

    /// <summary>
    /// The e-book data service of the stand-in phone: a library of the phone's e-books, each a
    /// folder ("internal:/Ebook") and a file name, that a scan fills from the phone's e-book files
    /// and Refresh adds to. It answers through the phone, as the device service does.
    /// </summary>
    public class EBookService : IEBook
    {
        private readonly DeviceHelper _device;
        private readonly List<Tuple<string, string>> _library = new List<Tuple<string, string>>();
        private bool _scanned;

        public EBookService(DeviceHelper device)
        {
            _device = device;
        }

        /// <summary>
        /// Answers 0 (scanned), scanning the phone first where it has not been scanned.
        /// </summary>
        public void CheckScan(Action<uint> callback)
        {
            _device.Run(() =>
            {
                if (!_scanned)
                {
                    EbookScan();
                }
                callback(0u);
            });
        }

        /// <summary>
        /// Answers the whole library at once (0), as MediaItem elements with their Path and
        /// Filename; the stand-in keeps no other metadata.
        /// </summary>
        public void Load(Action<long, byte[]> callback)
        {
            _device.Run(() =>
            {
                XElement root = new XElement("MedialLibrary", _library.Select(book => new XElement("MediaItem",
                    new XAttribute("Type", "Ebook"),
                    new XElement("Path", book.Item1),
                    new XElement("Filename", book.Item2))));
                callback(0L, Encoding.UTF8.GetBytes(root.ToString()));
            });
        }

        /// <summary>
        /// Forgets the library; the next CheckScan scans again.
        /// </summary>
        public void DeInit()
        {
            _library.Clear();
            _scanned = false;
        }

        /// <summary>
        /// Fills the library with the phone's e-book files.
        /// </summary>
        public void EbookScan()
        {
            FileFormatManager formats = new FileFormatManager();
            _library.Clear();
            foreach (FileInfo_ file in _device.Files.Where(f => (formats.RetrieveFileMediaType(f.Path) & EMediaType.Ebook) == EMediaType.Ebook))
            {
                string path = Path.GetDirectoryName(DeviceHelper.RelativePath(file.ConInfo, file.Path));
                string memory = file.ConInfo.VolumeInfo == VolumeInfo.FixedVolume ? "internal:/" : "external:/";
                _library.Add(Tuple.Create(memory + path.Trim('\\').Replace('\\', '/'), Path.GetFileName(file.Path)));
            }
            _scanned = true;
        }

        /// <summary>
        /// Adds the MediaItem entries of the list (their Path and Filename) to the library.
        /// </summary>
        public void Refresh(byte[] data)
        {
            foreach (XElement item in XDocument.Parse(Encoding.UTF8.GetString(data)).Root.Elements("MediaItem"))
            {
                Tuple<string, string> book = Tuple.Create((string)item.Element("Path"), (string)item.Element("Filename"));
                if (!_library.Contains(book))
                {
                    _library.Add(book);
                }
            }
        }
    }
}
