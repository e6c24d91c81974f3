/*
 * Packs OpenDocument files as zip archives for the exports and for the .odt save. Write first
 * builds the manifest from the document's media type and the list of parts, then writes the
 * entries in a fixed order: mimetype, the manifest, then each part that has data, in list order.
 * Put writes one entry with the stream's default settings.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;

namespace DataExchange
{
    /// <summary>Writes OpenDocument packages: the files written here and the .odt save.</summary>
    internal static class OpenDocument
    {
        public const string Formula = "application/vnd.oasis.opendocument.formula";

        /// <summary>
        /// Writes mimetype first and stored, then META-INF/manifest.xml listing every part, then
        /// the parts. A part without data, such as an embedded object's folder, is listed only.
        /// </summary>
        public static void Write(Stream stream, string mimeType, IList<(string Path, string MediaType, byte[] Data)> parts)
        {
            // The root entry "/" carries the document's media type; each part is then listed with
            // its own media type, and paths are inserted as given.
            StringBuilder manifest = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\">"
                + "<manifest:file-entry manifest:full-path=\"/\" manifest:version=\"1.2\" manifest:media-type=\"" + mimeType + "\"/>");
            foreach (var part in parts)
                manifest.Append("<manifest:file-entry manifest:full-path=\"" + part.Path + "\" manifest:media-type=\"" + part.MediaType + "\"/>");
            manifest.Append("</manifest:manifest>");

            using (ZipOutputStream zip = new ZipOutputStream(stream))
            {
                // Zip64 is turned off so no Zip64 extra data goes into the entry headers.
                zip.UseZip64 = UseZip64.Off;
                byte[] mime = Encoding.ASCII.GetBytes(mimeType);
                Crc32 crc = new Crc32();
                crc.Update(mime);
                // The OpenDocument format requires the mimetype entry to come first and be
                // uncompressed, so readers can detect the type from the file's leading bytes; a
                // stored entry needs its size and CRC, computed over the same bytes, before its
                // data is written.
                zip.PutNextEntry(new ZipEntry("mimetype") { CompressionMethod = CompressionMethod.Stored, Size = mime.Length, Crc = crc.Value });
                zip.Write(mime, 0, mime.Length);
                Put(zip, "META-INF/manifest.xml", Encoding.UTF8.GetBytes(manifest.ToString()));
                foreach (var part in parts)
                    if (part.Data != null)
                        Put(zip, part.Path, part.Data);
            }
        }

        static void Put(ZipOutputStream zip, string path, byte[] data)
        {
            zip.PutNextEntry(new ZipEntry(path));
            zip.Write(data, 0, data.Length);
        }
    }
}
