/*
 * Moves one file between this client and the server as an ordered run of XCom records, and packs
 * or unpacks MS-DOS date and time words. SendFile sends a create-directory record, then an
 * open-file record carrying the file's last-write date, time and type. It then sends one write
 * record per chunk of up to 9000 characters or bytes, a (52, 3) record and an OK result.
 * ReceiveFile reads that same run back, in the same order, into a file under the session's
 * temporary directory. Both sides reuse one write record object across chunks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LorvaVel
{
    [ComVisible(false)]
    class XComFileSystem
    {
        private XComFileSystem() //no instances
        {
        }

        /// <summary>
        /// Any exception inside the try, from opening, reading or sending, becomes an ER result
        /// record, a SendTransaction call and an XComLOBFileException built from message 33 with
        /// the path and the original message; the success path never calls SendTransaction.
        /// </summary>
        internal static void SendFile(bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, string sourceFilePathName, string destinationFileName, char type, MultilingualString strings, Logger log)
        {
            FileStream sourceStream = null;
                       
            try
            {
                // FileMode.Open throws when the file is missing, which reaches the catch with
                // sourceStream still null, so no close is attempted.
                sourceStream = new FileStream(sourceFilePathName, System.IO.FileMode.Open);

                FileInfo fileInfo = new FileInfo(sourceFilePathName);
                DateTime dt = fileInfo.LastWriteTime;
                DateTime dt2 = fileInfo.LastWriteTime;
                DateTime dt3 = fileInfo.LastWriteTime;
                short yr = (short) dt.Year;
                short mnth = (short) dt2.Month;
                short day = (short) dt3.Day;
                // The stamp uses local last-write time; day 15, month 7 and year 1980 + 43 pack to
                // (43 << 9) | (7 << 5) | 15 = 22255, and years from 2044 set bit 15 so the short
                // goes negative.
                short dostime1 = XComFileSystem.LOFileTimeToDosDate(day, mnth, yr);

                DateTime t = fileInfo.LastWriteTime;
                DateTime t2 = fileInfo.LastWriteTime;
                DateTime t3 = fileInfo.LastWriteTime;
                short sec = (short) t.Second;
                short min = (short) t2.Minute;
                short hr = (short) t3.Hour;
                // Seconds are halved with truncation, so 14:35:47 packs to (14 << 11) | (35 << 5)
                // | 23 = 29815 and unpacks as 14:35:46.
                short dostime2 = XComFileSystem.LOFileTimeToDosTime(hr, min, sec);

                // ReceiveFile strips the leading '*' from this path and uses the rest as a
                // subfolder of its temporary directory.
                XComRecordCreateTransferDirectory createDir = new XComRecordCreateTransferDirectory("*LTPP", strings, log);
                createDir.BufferRecord(connected, connectionType, dataConversion);
                comms.SendRecord(connected, createDir);

                XComRecordOpenTransferFile openFile = new XComRecordOpenTransferFile(destinationFileName, dostime1, dostime2, type, strings, log);
                openFile.BufferRecord(connected, connectionType, dataConversion);
                comms.SendRecord(connected, openFile);

                XComRecordWriteTransferFile writeFile = new XComRecordWriteTransferFile(strings, log);
                if (type == 2)
                {
                    StreamReader sourceReader = new StreamReader(sourceStream);
                    char[] chunk = new char[9000];
                    int chunkPos = 0;
                    int d = sourceReader.Read();
                    // Character 13 is dropped, so CR LF reaches the record as LF alone, and a
                    // chunk holds up to 9000 kept characters rather than 9000 read ones.
                    while ((chunkPos < 9000) && (d != -1))
                    {
                        if (d != 13)
                        {
                            chunk[chunkPos] = (char) d;
                            chunkPos++;
                        }
                        d = sourceReader.Read();
                    }
                    // A file that is empty, or holds only character 13, leaves chunkPos at zero,
                    // so no write record is sent and the open-file record is followed directly by
                    // the close record.
                    while (chunkPos > 0)
                    {
                        writeFile.BufferRecordTextData(connected, connectionType, dataConversion, chunk, chunkPos);
                        writeFile.BufferRecord(connected, connectionType, dataConversion);
                        comms.SendRecord(connected, writeFile);
                        // BufferReset zeroes the length field and old data and moves the write
                        // position back to offset 14; without it the next chunk would be appended
                        // after this one.
                        writeFile.BufferReset();
                        chunkPos = 0;
                        d = sourceReader.Read();
                        while ((chunkPos < 9000) && (d != -1))
                        {
                            if (d != 13)
                            {
                                chunk[chunkPos] = (char)d;
                                chunkPos++;
                            }
                            d = sourceReader.Read();
                        }
                    }
                }
                else
                {
                    BinaryReader sourceReader = new BinaryReader(sourceStream);
                    byte[] chunk = new byte[9000];
                    // Read can return fewer than 9000 bytes before the end, and each record
                    // carries only numberOfBytes; a return of 0 ends the loop, so an empty file
                    // sends no write record.
                    int numberOfBytes = sourceReader.Read(chunk, 0, 9000);
                    while (numberOfBytes > 0)
                    {
                        writeFile.BufferRecordBinaryData(connected, connectionType, dataConversion, chunk, numberOfBytes);
                        writeFile.BufferRecord(connected, connectionType, dataConversion);
                        comms.SendRecord(connected, writeFile);
                        writeFile.BufferReset();
                        numberOfBytes = sourceReader.Read(chunk, 0, 9000);
                    }
                }
            }
            catch (System.Exception err)
            {
                // The stream is closed here because the throw below skips the close that follows
                // the try.
                if (sourceStream != null)
                {
                    sourceStream.Close();
                }

                XComRecordTransferResult trnsfrRslt = new XComRecordTransferResult("ER", strings, log);
                trnsfrRslt.BufferRecord(connected, connectionType, dataConversion);
                comms.SendRecord(connected, trnsfrRslt);
                comms.SendTransaction(connected, connectionType, dataConversion);

                throw (new XComLOBFileException(
                    string.Format(strings.MString(33),
                                  sourceFilePathName, err.Message
                    )
                ));
            }

            sourceStream.Close();

            // ReceiveFile reads a record built with the same (52, 3) arguments once its write loop
            // ends, and then the result, so this order must stay fixed.
            XComRecord closeFile = new XComRecord(52, 3, strings, log);
            closeFile.BufferRecord(connected, connectionType, dataConversion);
            comms.SendRecord(connected, closeFile);

            XComRecordTransferResult xferResult = new XComRecordTransferResult("OK", strings, log);
            xferResult.BufferRecord(connected, connectionType, dataConversion);
            comms.SendRecord(connected, xferResult); //signify end of file transfer                                       

        }

        /// <summary>
        /// The counterpart of SendFile: reads create directory, open file, the write records, close
        /// (52) and the result in the same order, writes the file under the session's temporary
        /// directory with the server's date and time, and returns its local path. Text files (type 2)
        /// are translated to client bytes; other types are kept as they arrive.
        /// </summary>
        internal static string ReceiveFile(bool connected, ConnectionType connectionType, XCom comms, XComDataConversion dataConversion, MultilingualString strings, Logger log)
        {
            XComRecordCreateTransferDirectory createDir = new XComRecordCreateTransferDirectory(strings, log);
            comms.ReceiveRecord(connected, false, createDir);
            createDir.SetFromBuffer(connectionType, dataConversion);
            XComRecordOpenTransferFile openFile = new XComRecordOpenTransferFile(strings, log);
            comms.ReceiveRecord(connected, false, openFile);
            openFile.SetFromBuffer(connectionType, dataConversion);

            // TrimStart('*') turns the sent path into a plain folder name, and Path.GetFileName
            // drops any directory part of the server's name, so the file lands directly in that
            // folder.
            string directory = Path.Combine(comms.TempDirectory, createDir.Path.Trim().TrimStart('*'));
            Directory.CreateDirectory(directory);
            string fileName = Path.Combine(directory, Path.GetFileName(openFile.Name.Trim()));
            // FileMode.Create overwrites an existing file of that name; the using block closes it
            // before the close and result records are read.
            using (FileStream target = new FileStream(fileName, System.IO.FileMode.Create))
            {
                XComRecordWriteTransferFile writeFile = new XComRecordWriteTransferFile(strings, log);
                // Loops while the call with true returns 51, the number write records are
                // constructed with; each pass then receives with false and decodes.
                while (comms.ReceiveRecord(connected, true, writeFile) == 51)
                {
                    comms.ReceiveRecord(connected, false, writeFile);
                    writeFile.SetFromBuffer(connectionType, dataConversion);
                    // GetDataAsText returns a new array of exactly Length bytes, and Data is the
                    // record's 9000-byte array, so writing Length bytes from offset 0 fits either.
                    byte[] data = openFile.Type == 2 ? writeFile.GetDataAsText(connectionType, dataConversion) : writeFile.Data;
                    target.Write(data, 0, writeFile.Length);
                }
            }
            comms.ReceiveRecord(connected, false, new XComRecord(52, 3, strings, log));
            XComRecordTransferResult result = new XComRecordTransferResult(strings, log);
            comms.ReceiveRecord(connected, false, result);
            result.SetFromBuffer(connectionType, dataConversion);
            // A non-OK result throws after the file is already written and closed, so the file
            // stays in the temporary directory.
            if (result.Result != "OK")
                throw new XComLOBFileException(string.Format(strings.MString(33), fileName, result.Result));

            short day = 0, month = 0, year = 0, hour = 0, minute = 0, second = 0;
            LODosDateToFileTime(openFile.Date, ref day, ref month, ref year);
            LODosTimeToFileTime(openFile.Time, ref hour, ref minute, ref second);
            // The checks stop at the first false one, so DaysInMonth only sees months 1 to 12 and
            // DateTime never gets out-of-range fields; a year of exactly 1980, as a zero date word
            // gives, keeps the write time set while writing.
            if (year > 1980 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month) && hour < 24 && minute < 60 && second < 60)
                System.IO.File.SetLastWriteTime(fileName, new DateTime(year, month, day, hour, minute, second));
            return fileName;
        }

        //Create an MS-DOS time stamp
        internal static short LOFileTimeToDosDate(short day, short month, short year)
        {
            //The format of an MS-DOS date has the following bit layout: 
            //bits: 0-4 = day (1-31), 5-8 = month (1-12), 9-15 = year offset from 1980 (add 1980 to get actual year)
            return (short) (((year - 1980) << 9) | (month << 5) | day);
        }
        
        //Given an MS-DOS time stamp break it down and return the component parts
        internal static void LODosDateToFileTime(short date, ref short day, ref short month, ref short year)
        {
            day = (short)(date & 0x1F); //date mask = 0000.0000.0001.1111
            month = (short)((date & 0X1E0) >> 5); //month mask = 0000.0001.1110.0000
            // Shifting the sign-extended value and masking with 0x7F recovers offsets 64 to 127
            // from words the short cast made negative; 22255 gives day 15, month 7, year 1980 +
            // 43.
            year = (short) ((date >> 9 & 0x7F) + 1980); //year mask 0111.1111.0000.0000
        }
        
        //Create MS-DOS time
        internal static short LOFileTimeToDosTime(short hour, short minute, short second)
        {
            //The format of an MS-DOS time has the following bit layout: 
            //bits: 0-4 = second counted in two second increments, 5 - 10 = minute (range 0-59), 11-15 = hour (range 0-23)
            return (short) ((hour << 11) | (minute << 5) | (second/2));
        }
        
        //Given an MS-DOS time stamp break it down and return the component parts
        internal static void LODosTimeToFileTime(short time, ref short hour, ref short minute, ref short second)
        {
            second = (short) (time & 0x1F); //second mask = 0000.0000.0001.1111
            minute = (short) ((time & 0x7E0) >> 5); //minute mask = 0000.0111.1110.0000
            // Masking with 0x1F after the shift recovers hours 16 to 23, whose words are negative
            // as shorts.
            hour = (short) ((time >> 11) & 0x1F); //hour mask 1111.1000.0000.0000
            // Seconds were stored halved, so only even values come back; 29815 gives 23 * 2 = 46.
            second = (short)(second * 2);
        }
    }


}
