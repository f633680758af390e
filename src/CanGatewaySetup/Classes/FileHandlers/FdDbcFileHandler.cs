/*
 * Loads and saves CAN FD DBC files through the library reader and writer, keeping the last loaded
 * file and its FileInfo as properties.
 */
using System.IO;
using System.Threading.Tasks;
using Melmevo.FileRoutines.Can_Fd_Files;
using Melmevo.DataSource.CanFd.Interfaces;

namespace CanGatewaySetup.Classes
{
    public sealed class FdDbcFileHandler
    {
        public ICanFdFile CanFdFile { get; private set; }
        public FileInfo Details { get; private set; }

        public async Task Load(string filename)
        {
            // Reading runs as a separate task, so an awaiting caller is not blocked while the file
            // is parsed.
            await Task.Factory.StartNew(() =>
            {
                CanFdDbcFileReader fdFileReader = new CanFdDbcFileReader(filename);
                CanFdFile = fdFileReader.Load();
                // Details is set only when the reader returns a file; on null, CanFdFile becomes
                // null while Details keeps any earlier value.
                if (CanFdFile != null)
                {
                    Details = new FileInfo(filename);
                }
            });
        }

        public void Save(string filename, ICanFdFile canFdFile)
        {
            CanFdDbcFileWriter writerFd = new CanFdDbcFileWriter(canFdFile);
            writerFd.Save(filename);
        }
        
        /// <summary>
        /// Returns whatever the writer's stream Save returns.
        /// </summary>
        public string Save(MemoryStream memoryStream, ICanFdFile canFdFile)
        {
            CanFdDbcFileWriter writerFd = new CanFdDbcFileWriter(canFdFile);
            return writerFd.Save(memoryStream);
        }
    }
}
