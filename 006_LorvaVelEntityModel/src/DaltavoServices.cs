using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace LorvaVel.EntityModel
{

    /// <summary>
    /// Daltavo server side file/program/command related services. This class is
    /// accessibile via <see cref="Context.Services"/>.
    /// </summary>
    public class DaltavoServices
    {

        /// <summary>
        /// Used by every overload that takes no line-break argument, so reads and writes default to
        /// CR+LF endings.
        /// </summary>
        private const TextFileLineBreakType defaultLineBreak = TextFileLineBreakType.CarriageReturnLineFeed;

        private readonly Context context;

        internal DaltavoServices(Context context)
        {
            this.context = context;
        }


        /// <summary>
        /// Read a text file from the Server.
        /// </summary>
        public string[] ReadTextFile(string path)
        {
            // Delegates with CR+LF, so a file with other line endings may not split as expected;
            // pass a line-break type to override.
            return ReadTextFile(path, defaultLineBreak);
        }

        /// <summary>
        /// Read a text file from the Server.
        /// </summary>
        public string[] ReadTextFile(string path, TextFileLineBreakType lineBreak)
        {
            // The session handle is disposed when the block exits, including when one of the
            // exceptions below is thrown.
            using (SessionHandle sessionHandle = GetSession())
            {
                Session session = (Session)sessionHandle;
                List<String> lines = new List<string>();
                String result = session.ReadFileAsText(path, lines, MapLineBreakType(lineBreak));
                // Session-level failures are raised first; the result code check below covers a
                // call that completed but did not report success.
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileReadException));
                if (result != "OK") {
                    throw new ServerFileReadException("Fail to read file: " + path);
                }
                return lines.ToArray();
            }
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, string ccsid, FileAuthority authority)
        {
            using (SessionHandle sessionHandle = GetSession()) {
                Session session = (Session)sessionHandle;
                // A null CCSID is sent as an empty string, so the session call never receives null
                // for this argument.
                if (ccsid == null) {
                    ccsid = "";
                }
                // The session flag means "replace", so it is the inverse of append: append=false
                // overwrites the file.
                String result = session.WriteFileAsText(path, lines, !append, MapLineBreakType(lineBreak), false, ccsid, authority);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileWriteException));
                if (result != "OK") {
                    throw new ServerFileWriteException("Fail to write file: " + path);
                }
            }
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, string ccsid) {
            // Files written without an explicit authority get ReadExecuteOnly.
            WriteTextFile(path, lines, append, lineBreak, ccsid, FileAuthority.ReadExecuteOnly);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, FileAuthority authority) {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, null, authority);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append) {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, null);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak) {
            WriteTextFile(path, lines, append, lineBreak, null);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, FileAuthority authority) {
            WriteTextFile(path, lines, append, lineBreak, null, authority);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, string ccsid) {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, ccsid);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, string ccsid, FileAuthority authority) {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, ccsid, authority);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines) {
            // With no append flag the file is overwritten.
            WriteTextFile(path, lines, false);
        }

        /// <summary>
        /// Write to a text file on the server.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, FileAuthority authority) {
            // Overwrites rather than appends, with the caller's authority.
            WriteTextFile(path, lines, false, authority);
        }

        // ----------------------------------------------------------------
        // BINARY FILE
        // ---------------------------------------------------------------- 

        /// <summary>
        /// Read a binary file from the server.
        /// </summary>
        public byte[] ReadBinaryFile(string path)
        {
            using (SessionHandle sessionHandle = GetSession())
            {
                Session session = (Session)sessionHandle;
                List<byte> buffer = new List<byte>();
                // The session fills the buffer; it is only returned after both failure checks
                // pass.
                String result = session.ReadFileAsBinary(path, buffer);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileReadException));
                if (result != "OK") {
                    throw new ServerFileReadException("Fail to read file: " + path);
                }
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, bool append, string ccsid, FileAuthority authority)
        {
            using (SessionHandle sessionHandle = GetSession())
            {
                Session session = (Session)sessionHandle;
                // Same null-to-empty CCSID rule as the text write path.
                if (ccsid == null) {
                    ccsid = "";
                }
                // As with text writes, !append turns the caller's flag into the session's replace
                // flag.
                String result = session.WriteFileAsBinary(path, bytes, !append, ccsid, authority);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileWriteException));
                if (result != "OK") {
                    throw new ServerFileWriteException("Fail to write file: " + path);
                }                
            }
        }

        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, bool append, string ccsid) {
            WriteBinaryFile(path, bytes, append, ccsid, FileAuthority.ReadExecuteOnly);
        }

        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, bool append, FileAuthority authority) {
            WriteBinaryFile(path, bytes, append, null, authority);
        }

        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, bool append) {
            WriteBinaryFile(path, bytes, append, null);
        }

        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, FileAuthority authority) {
            WriteBinaryFile(path, bytes, false, authority);
        }
        
        /// <summary>
        /// Write binary data to a file on the server.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes) {
            // Overwrites the file with the default CCSID and ReadExecuteOnly authority.
            WriteBinaryFile(path, bytes, false);
        }


        /// <summary>
        /// Transfer a file from the local machine to the server.
        /// </summary>
        public void TransferFileToServer(string sourcePath, string targetPath, FileTransferMode mode)
        {
            using (SessionHandle sessionHandle = GetSession()) {
                Session session = (Session)sessionHandle;
                // The transfer mode is mapped to the session's own file mode before the copy.
                String result = session.CopyFileToServer(sourcePath, targetPath, MapTransferMode(mode));
                ExceptionHelper.ThrowOnFail(session, typeof(FileTransferException));
                if (result != "OK") {
                    throw new FileTransferException("Fail to transfer file to the server: " + sourcePath);
                }
            }
        }

        /// <summary>
        /// Transfer a file from the server to the local machine.
        /// </summary>
        public void TransferFileToClient(string sourcePath, string targetPath, FileTransferMode mode) {
            using (SessionHandle sessionHandle = GetSession()) {
                Session session = (Session)sessionHandle;
                String result = session.CopyFileToClient(sourcePath, targetPath, MapTransferMode(mode));
                ExceptionHelper.ThrowOnFail(session, typeof(FileTransferException));
                if (result != "OK") {
                    throw new FileTransferException("Fail to transfer file to client: " + sourcePath);
                }
            }
        }


        private FileLineTerminator MapLineBreakType(TextFileLineBreakType lineBreak)
        {
            // Starts as Any, so an enum value not listed below falls back to accepting any line
            // terminator.
            FileLineTerminator fileLineTerminator = FileLineTerminator.Any;
            switch (lineBreak) {
                case TextFileLineBreakType.Any                  : fileLineTerminator = FileLineTerminator.Any; break;
                case TextFileLineBreakType.CarriageReturn       : fileLineTerminator = FileLineTerminator.Cr; break;                    
                case TextFileLineBreakType.CarriageReturnLineFeed:fileLineTerminator = FileLineTerminator.CrLf; break;    
                case TextFileLineBreakType.LineFeed             : fileLineTerminator = FileLineTerminator.Lf; break;     
                case TextFileLineBreakType.LineFeedCarriageReturn:fileLineTerminator = FileLineTerminator.LfCr; break;              
                case TextFileLineBreakType.NewLine              : fileLineTerminator = FileLineTerminator.Nl; break;          
                case TextFileLineBreakType.None                 : fileLineTerminator = FileLineTerminator.None; break;
            }
            return fileLineTerminator;
        }

        private FileMode MapTransferMode(FileTransferMode mode) {
            // Every mode other than Binary, including any added later, is transferred as ASCII.
            return mode == FileTransferMode.Binary ? FileMode.Binary : FileMode.Ascii;
        }
    
        private SessionHandle GetSession() {
            // Service calls are not tied to an entity, so no owner is passed.
            return context.GetSession(null, true);
        }
    }
}
