// Stand-in for WebSupergoo ABCpdf's XImage (not served): the picture that AddImageObject places. JPEG
// and PNG files are handed on to PDFsharp as they are; other formats (BMP, TIFF, GIF) are turned into
// PNG through System.Drawing first.
using System.Drawing.Imaging;
using System.IO;

namespace WebSupergoo.ABCpdf5
{
    public class XImage
    {
        internal byte[] Data { get; private set; }

        public void SetFile(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            bool png = data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            if (!jpeg && !png)
                using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(data)))
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    data = ms.ToArray();
                }
            Data = data;
        }
    }
}
