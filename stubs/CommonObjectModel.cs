// A plain stand-in for the Crystal Reports runtime, not the engine itself: the bytes of an export,
// written from GaltaVex's own calls.
using System.IO;

namespace CrystalDecisions.ReportAppServer.CommonObjectModel
{
    public class ByteArray
    {
        private byte[] bytes;

        internal ByteArray(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public void Save(string fileName, bool overwrite)
        {
            using (FileStream file = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                file.Write(bytes, 0, bytes.Length);
        }
    }
}
