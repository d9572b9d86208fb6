/*
 * Reads and writes server files as text lines or raw bytes, and copies files between client and
 * server, all through a session taken from the shared context. Each public operation takes a fresh
 * session handle inside a using block, calls one session method, and then checks for failure
 * twice. First it passes an operation-specific exception type to ExceptionHelper.ThrowOnFail, then
 * it requires the returned status string to equal "OK" and throws that same exception type
 * otherwise. The many WriteTextFile and WriteBinaryFile overloads all funnel into the one six- or
 * five-parameter overload of each, filling in defaults along the way. Private helpers translate
 * the public enums into the session's own enums.
 */
using System.Collections.Generic;
using LorvaVel;

namespace LorvaVel.EntityModel
{
    public class DaltavoServices
    {
        private const TextFileLineBreakType defaultLineBreak = TextFileLineBreakType.CarriageReturnLineFeed;

        /// <summary>
        /// Source of every session used here; no session is kept between calls, so each operation
        /// opens and releases its own.
        /// </summary>
        private readonly Context context;

        /// <summary>
        /// Internal, so only code in the same assembly can create the service around a context.
        /// </summary>
        internal DaltavoServices(Context context)
        {
            this.context = context;
        }

        public string[] ReadTextFile(string path)
        {
            // Without an explicit line break, lines are assumed to end in carriage return plus
            // line feed.
            return ReadTextFile(path, TextFileLineBreakType.CarriageReturnLineFeed);
        }

        public string[] ReadTextFile(string path, TextFileLineBreakType lineBreak)
        {
            // The using block disposes the handle when the method returns or throws, including
            // when the read fails.
            using (SessionHandle sh = GetSession())
            {
                // The Session obtained by explicit conversion makes the calls, while the handle is
                // kept only so it can be disposed.
                Session session = (Session)sh;
                List<string> lines = new List<string>();
                // The session fills the supplied list with the file's lines and returns a status
                // string rather than the data.
                string result = session.ReadFileAsText(path, lines, MapLineBreakType(lineBreak));
                // Session-level failure is checked before the status string, so a failure recorded
                // on the session is raised as ServerFileReadException ahead of the generic message
                // below.
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileReadException));

                if (result != "OK")
                {
                    throw new ServerFileReadException("Fail to read file: " + path);
                }

                return lines.ToArray();
            }
        }

        /// <summary>
        /// Every text-write overload ends here. The session's flag is the inverse of append, so
        /// append = true passes false and the file is not replaced. The authority is cast between
        /// two enums of the same name, which converts by underlying value, so the two enums' values
        /// must line up.
        /// </summary>
        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, string ccsid, FileAuthority authority)
        {
            using (SessionHandle sh = GetSession())
            {
                Session session = (Session)sh;
                // A missing ccsid is sent as an empty string, never as null.
                if (ccsid == null) { ccsid = ""; }
                string msg = session.WriteFileAsText(path, lines, !append, MapLineBreakType(lineBreak), false, ccsid, (LorvaVel.FileAuthority)authority);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileWriteException));

                if (msg != "OK")
                {
                    throw new ServerFileWriteException("Fail to write file: " + path);
                }
            }
        }

        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, string ccsid)
        {
            // When no authority is given, files are written as ReadExecuteOnly.
            WriteTextFile(path, lines, append, lineBreak, ccsid, FileAuthority.ReadExecuteOnly);
        }

        public void WriteTextFile(string path, string[] lines, bool append, FileAuthority authority)
        {
            // Defaults to carriage return plus line feed with no ccsid.
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, null, authority);
        }

        public void WriteTextFile(string path, string[] lines, bool append)
        {
            // For example, WriteTextFile(p, l, true) goes to the five-argument overload with a
            // null ccsid, then to the full one with ReadExecuteOnly, and the ccsid becomes "".
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, null);
        }

        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak)
        {
            WriteTextFile(path, lines, append, lineBreak, null);
        }

        public void WriteTextFile(string path, string[] lines, bool append, TextFileLineBreakType lineBreak, FileAuthority authority)
        {
            WriteTextFile(path, lines, append, lineBreak, null, authority);
        }

        public void WriteTextFile(string path, string[] lines, bool append, string ccsid)
        {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, ccsid);
        }

        public void WriteTextFile(string path, string[] lines, bool append, string ccsid, FileAuthority authority)
        {
            WriteTextFile(path, lines, append, TextFileLineBreakType.CarriageReturnLineFeed, ccsid, authority);
        }

        public void WriteTextFile(string path, string[] lines)
        {
            // With no append flag the call passes false, so the file's contents are replaced.
            WriteTextFile(path, lines, false);
        }

        public void WriteTextFile(string path, string[] lines, FileAuthority authority)
        {
            WriteTextFile(path, lines, false, authority);
        }

        /// <summary>
        /// Follows the same session, failure check and "OK" check as ReadTextFile, but the list
        /// collects raw bytes.
        /// </summary>
        public byte[] ReadBinaryFile(string path)
        {
            using (SessionHandle sh = GetSession())
            {
                Session session = (Session)sh;
                List<byte> bytes = new List<byte>();
                string result = session.ReadFileAsBinary(path, bytes);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileReadException));

                if (result != "OK")
                {
                    throw new ServerFileReadException("Fail to read file: " + path);
                }

                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Every binary-write overload ends here, with the same inverted append flag, null-ccsid
        /// handling and enum cast as the text writer, but with no line-break setting.
        /// </summary>
        public void WriteBinaryFile(string path, byte[] bytes, bool append, string ccsid, FileAuthority authority)
        {
            using (SessionHandle sh = GetSession())
            {
                Session session = (Session)sh;
                if (ccsid == null) { ccsid = ""; }
                string msg = session.WriteFileAsBinary(path, bytes, !append, ccsid, (LorvaVel.FileAuthority)authority);
                ExceptionHelper.ThrowOnFail(session, typeof(ServerFileWriteException));

                if (msg != "OK")
                {
                    throw new ServerFileWriteException("Fail to write file: " + path);
                }
            }
        }

        public void WriteBinaryFile(string path, byte[] bytes, bool append, string ccsid)
        {
            // The default authority is again ReadExecuteOnly.
            WriteBinaryFile(path, bytes, append, ccsid, FileAuthority.ReadExecuteOnly);
        }

        public void WriteBinaryFile(string path, byte[] bytes, bool append, FileAuthority authority)
        {
            WriteBinaryFile(path, bytes, append, null, authority);
        }

        public void WriteBinaryFile(string path, byte[] bytes, bool append)
        {
            WriteBinaryFile(path, bytes, append, null);
        }

        public void WriteBinaryFile(string path, byte[] bytes, FileAuthority authority)
        {
            WriteBinaryFile(path, bytes, false, authority);
        }

        public void WriteBinaryFile(string path, byte[] bytes)
        {
            // Overwrites the file, with no ccsid and ReadExecuteOnly authority.
            WriteBinaryFile(path, bytes, false);
        }

        /// <summary>
        /// Copies a client file to the server. The mode picks binary or text copying, and an error
        /// message names only the source path.
        /// </summary>
        public void TransferFileToServer(string sourcePath, string targetPath, FileTransferMode mode)
        {
            using (SessionHandle sh = GetSession())
            {
                Session session = (Session)sh;
                string result = session.CopyFileToServer(sourcePath, targetPath, MapTransferMode(mode));
                ExceptionHelper.ThrowOnFail(session, typeof(FileTransferException));

                if (result != "OK")
                {
                    throw new FileTransferException("Fail to transfer file to the server: " + sourcePath);
                }
            }
        }
        
        /// <summary>
        /// Mirrors TransferFileToServer in the opposite direction, with the same failure checks.
        /// </summary>
        public void TransferFileToClient(string sourcePath, string targetPath, FileTransferMode mode)
        {
            using (SessionHandle sh = GetSession())
            {
                Session session = (Session)sh;
                string result = session.CopyFileToClient(sourcePath, targetPath, MapTransferMode(mode));
                ExceptionHelper.ThrowOnFail(session, typeof(FileTransferException));

                if (result != "OK")
                {
                    throw new FileTransferException("Fail to transfer file to client: " + sourcePath);
                }
            }
        }

        private FileLineTerminator MapLineBreakType(TextFileLineBreakType lineBreak)
        {
            // Starts at All, so any value not matched below, such as an undefined number cast to
            // the enum, also maps to All, the same as Any.
            FileLineTerminator result = FileLineTerminator.All;
            switch (lineBreak)
            {
                case TextFileLineBreakType.Any:
                    result = FileLineTerminator.All;
                    break;
                case TextFileLineBreakType.CarriageReturn:
                    result = FileLineTerminator.CarriageReturn;
                    break;
                case TextFileLineBreakType.CarriageReturnLineFeed:
                    result = FileLineTerminator.CarriageReturnLineFeed;
                    break;
                case TextFileLineBreakType.LineFeed:
                    result = FileLineTerminator.LineFeed;
                    break;
                case TextFileLineBreakType.LineFeedCarriageReturn:
                    result = FileLineTerminator.LineFeedCarriageReturn;
                    break;
                case TextFileLineBreakType.NewLine:
                    result = FileLineTerminator.NewLine;
                    break;
                case TextFileLineBreakType.None:
                    result = FileLineTerminator.None;
                    break;
            }
            return result;
        }

        private FileMode MapTransferMode(FileTransferMode mode)
        {
            // Only Binary selects binary mode, and every other value, including undefined ones,
            // falls back to text.
            return mode == FileTransferMode.Binary ? FileMode.Binary : FileMode.Text;
        }

        private SessionHandle GetSession()
        {
            // Every public operation obtains its session through this one call, so a change to how
            // sessions are acquired applies to all of them.
            return context.GetSession(null, true);
        }
    }
}
