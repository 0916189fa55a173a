/*
 * Sends a source stream to a device or file in three ways: an XModem-1K upload with CRC-16 over a
 * Stream or a SerialPort, plain chunked copies, and conversion of a binary image into Intel HEX
 * records. Each method polls CheckCancelStatus as it goes and stops quietly when it returns true.
 * The uploads and the copies raise Progress with the source position and length. The uploads and
 * the hex conversion set source.Position to 0 first, so their sources must be seekable. Only the
 * Copy overloads add to bytesCopied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace Lormerio.Platforms
{
    [ComVisible(false)]
    public class StreamConverter
    {
        /// <summary>
        /// Nothing in this class resets this total, so it counts every Copy call made on this
        /// instance.
        /// </summary>
        public long bytesCopied;
        public event ProgressEventHandler Progress = null;
        /// <summary>
        /// Returning true ends the current loop early without raising an error. During an upload,
        /// the end-of-transmission byte is still sent afterwards.
        /// </summary>
        public event CheckCancelStatusEventHandler CheckCancelStatus = null;
        public event WriteStringHandler WriteString = null;

        /// <summary>
        /// Uploads the whole source as XModem-1K. Each block is read, framed and checksummed,
        /// written, and then answered by the receiver before the next block is sent. The target
        /// must be readable as well as writable. A TimeoutException from its ReadByte counts as no
        /// reply yet. Errors reported by the receiver are thrown as exceptions carrying the text
        /// from GetErrorString.
        /// </summary>
        public void TransferXModem1K(Stream target, Stream source)
        {
            byte bindex = 0;
            byte eotReply = 0;
            byte[] buffer;
            int bytesRead = 1024;
            byte reply = 0;
            bool parse = false;
            byte[] errorbuf = new byte[5];
            int errorbufcount = 0;
            // The upload always starts from the first byte of the source, whatever its position
            // was.
            source.Position = 0;
            // The loop goes on only while the previous read filled a whole block, so a short block
            // is always the last one. Example: a 2500-byte source is sent as blocks of 1024, 1024
            // and 452 data bytes.
            while (bytesRead == 1024)
            {   // while we still have a source file to transfer

                if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                    break;

                // Create our temporary buffer to hold header + data + CRC
                byte[] toSend = new byte[1029];
                // A new array for each block means the unused tail of a short final block is sent
                // as zero bytes.
                toSend.Initialize();

                // On first pass, toSend array has: STX, 1, 254
                toSend[0] = 2;     // Start Of Text is the indicator

                // Block numbers start at 1 and wrap from 255 to 0 because bindex is a byte. The
                // next byte is the complement, so block 3 is sent as 3, 252.
                bindex++;
                toSend[1] = bindex;
                toSend[2] = (byte)(255 - bindex);

                bytesRead = source.Read(toSend, 3, 1024); // Read the next buffer of data

                // A source whose length is a multiple of 1024 ends on this extra empty read, so no
                // empty block is sent.
                if (bytesRead == 0)
                    break;
                /* Calculate the CRC-16 and add to end of buffer */
                int crc = 0;
                //             Calculate the CRC16 value for the current block.
                for (int j = 0; j < 1024; j++)
                {
                    // Computes CRC-16 with polynomial (1<<12)+(1<<5)+1 = 0x1021 and start value 0,
                    // one bit at a time from the top. It always covers all 1024 data bytes,
                    // including any zero padding. Bits above 16 build up in crc but are dropped
                    // when the two bytes are stored.
                    crc ^= toSend[3 + j] << 8;
                    for (int i = 0; i < 8; ++i)
                    {
                        if ((crc & (1 << 15)) != 0)
                            crc = (crc << 1) ^ ((1 << 12) + (1 << 5) + 1);
                        else
                            crc = crc << 1;
                    }
                }


                // The frame ends with the CRC's high byte followed by its low byte, making 1029
                // bytes in all.
                toSend[1027] = (byte)((crc >> 8) & 255);
                toSend[1028] = (byte)(crc & 255);

                target.Write(toSend, 0, 1029); // write it!

                // check result of transction
                reply = 0;
                // Waits for an acknowledgement byte of 6. A timeout leaves reply at 0 and the wait
                // repeats, so a silent receiver holds the loop until cancellation.
                while ((reply != 6))
                {
                    if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                        break;
                    try
                    {
                        reply = 0;
                        int read = target.ReadByte();
                        if (read == -1)
                            throw new EndOfStreamException();
                        reply = (byte)read;
                    }
                    catch (TimeoutException)
                    {
                    }
                    // Byte 69, the character 'E', starts an error report. From then on, up to five
                    // bytes that Char.IsNumber accepts are collected as the error code.
                    if (reply == 69)
                        parse = true;
                    if (parse)
                    {
                        if ((errorbufcount < errorbuf.Length) && Char.IsNumber((char)reply))
                            errorbuf[errorbufcount++] = reply;
                    }
                    // Byte 36, the character '$', ends the session. After a short final block with
                    // no error report, it means success, and the method returns without sending
                    // the end-of-transmission byte. Otherwise it fails. Example: receiving E, 0,
                    // 0, 0, 2, 0, $ throws the message for code 00020.
                    if (reply == 36)
                    {
                        // Is this an end of file condition?
                        if ((!parse) && (bytesRead < 1024))
                        {
                            return;
                        }

                        throw new Exception(GetErrorString(errorbuf));
                    }
                    // A NAK (21) gets no resend; it throws with whatever error digits have been
                    // collected.
                    if (reply == 21)
                    {
                        throw new Exception(GetErrorString(errorbuf));
                    }
                }   // end of while writing 1029 bytes

                // Progress is raised once per block, after its reply loop, using int casts of the
                // source position and length.
                if (Progress != null)
                    Progress(this, new ProgressEventArgs((int)source.Position, (int)source.Length));
            }   // end of while more data


            // End-of-transmission (4) follows the last block and is also sent after a cancel.
            buffer = new byte[1];
            buffer[0] = 4;
            target.Write(buffer, 0, 1);
            if (reply != 36)
            {
                eotReply = 0;
                // Waits for 6 or 36. Timeouts repeat the wait and cancellation stops it.
                while ((eotReply != 6) && (eotReply != 36))
                {
                    try
                    {
                        if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                            break;
                        int read = target.ReadByte();
                        if (read == -1)
                            throw new EndOfStreamException();
                        eotReply = (byte)read;
                    }
                    catch (TimeoutException)
                    {
                    }
                }
            }

        }
        /// <summary>
        /// Serial-port version of the Stream overload, with the same framing, CRC and reply
        /// handling. The only difference is that SerialPort.ReadByte's result is cast straight to a
        /// byte, with no end-of-stream check.
        /// </summary>
        public void TransferXModem1K(SerialPort target, Stream source)
        {
            byte bindex = 0;
            byte eotReply = 0;
            byte[] buffer;
            int bytesRead = 1024;
            byte reply = 0;
            bool parse = false;
            byte[] errorbuf = new byte[5];
            int errorbufcount = 0;
            source.Position = 0;
            while (bytesRead == 1024)
            {   // while we still have a source file to transfer

                if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                    break;

                // Create our temporary buffer to hold header + data + CRC
                byte[] toSend = new byte[1029];
                toSend.Initialize();

                // On first pass, toSend array has: STX, 1, 254
                toSend[0] = 2;     // Start Of Text is the indicator

                bindex++;
                toSend[1] = bindex;
                toSend[2] = (byte)(255 - bindex);

                bytesRead = source.Read(toSend, 3, 1024); // Read the next buffer of data

                if (bytesRead == 0)
                    break;
                /* Calculate the CRC-16 and add to end of buffer */
                int crc = 0;
                //             Calculate the CRC16 value for the current block.
                for (int j = 0; j < 1024; j++)
                {
                    crc ^= toSend[3 + j] << 8;
                    for (int i = 0; i < 8; ++i)
                    {
                        if ((crc & (1 << 15)) != 0)
                            crc = (crc << 1) ^ ((1 << 12) + (1 << 5) + 1);
                        else
                            crc = crc << 1;
                    }
                }


                toSend[1027] = (byte)((crc >> 8) & 255);
                toSend[1028] = (byte)(crc & 255);

                target.Write(toSend, 0, 1029); // write it!

                // check result of transction
                reply = 0;
                while ((reply != 6))
                {
                    if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                        break;
                    try
                    {
                        reply = 0;
                        // A timeout leaves reply at 0, so the checks below see nothing and the
                        // loop reads again.
                        reply = (byte)(target.ReadByte());
                    }
                    catch (TimeoutException)
                    {
                    }
                    if (reply == 69)
                        parse = true;
                    if (parse)
                    {
                        if ((errorbufcount < errorbuf.Length) && Char.IsNumber((char)reply))
                            errorbuf[errorbufcount++] = reply;
                    }
                    if (reply == 36)
                    {
                        // Is this an end of file condition?
                        if ((!parse) && (bytesRead < 1024))
                        {
                            return;
                        }

                        throw new Exception(GetErrorString(errorbuf));

                    }
                    if (reply == 21)
                    {
                        throw new Exception(GetErrorString(errorbuf));
                    }
                }   // end of while writing 1029 bytes

                if (Progress != null)
                    Progress(this, new ProgressEventArgs((int)source.Position, (int)source.Length));
            }   // end of while more data

            buffer = new byte[1];
            buffer[0] = 4;
            target.Write(buffer, 0, 1);
            if (reply != 36)
            {
                eotReply = 0;
                while ((eotReply != 6) && (eotReply != 36))
                {
                    try
                    {
                        if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                            break;
                        eotReply = (byte)target.ReadByte();
                    }
                    catch (TimeoutException)
                    {
                    }
                }
            }

        }

        /// <summary>
        /// The five collected bytes are read as ASCII and matched against known codes. If fewer
        /// than five digits arrived, the remaining zero bytes become NUL characters, no case
        /// matches, and only the prefix is returned. Unknown codes also get the prefix without a
        /// description. "Unknown" is returned only if decoding throws.
        /// </summary>
        private string GetErrorString(byte[] errCode)
        {
            string s = "Unknown";
            try
            {
                string code = System.Text.Encoding.ASCII.GetString(errCode);
                s = "The remote device cancelled the operation:\n      E" + code + ": ";
        switch (code)
        {
            case "00001":
                s = s + "An attempt to write a page of data to the serial flash device failed";
                break;
            case "00002":
                s = s + "DstLoadr timed out waiting for data from the Xmodem host system.\nUsually means communications between host and target has failed.";
                break;
            case "00003":
                s = s + "Either the host sent a command line larger than DstLoadr can accept\nor a hex file record is larger than the hex parser can accept.";
                break;
            case "00005":
                s = s + "This indicates an attempt to open a serial or parallel download when one is already in progress.";
                break;
            case "00006":
                s = s + "This indicates a failure to open the requested file for writing to the serial flash device.";
                break;
            case "00007":
                s = s + "This indicates that a file to be downloaded to serial flash memory does not have a valid header.";
                break;
            case "00008":
                s = s + "An attempt was made to read a non-existent file from serial flash.";
                break;
            case "00009":
                s = s + "This indicates that a file to be downloaded to serial flash memory does not have a valid header.";
                break;
            case "00010":
                s = s + "This indicates that parsing the hex file being downloaded has failed.";
                break;
            case "00011":
                s = s + "This indicates the file type being downloaded is not supported by the operation in progress.";
                break;
            case "00012":
                s = s + "This indicates the memory type being downloded is not supported by the operation in progress.";
                break;
            case "00013":
                s = s + "This indicates a syntax error in the Xmodem protocol.";
                break;
            case "00014":
                s = s + "This indicates DstLoadr was unable to negotiate an acceptable Xmodem transfer with the host system.";
                break;
            case "00015":
                s = s + "This indicates a general internal error within the Xmodem state machine.";
                break;
            case "00016":
                s = s + "This indicates the host system attempted a Ymodem transfer, which is not supported by DstLoadr.";
                break;
            case "00017":
                s = s + "This indicates an internal problem within DstLoadr when attempting to read from or write to the serial flash memory.";
                break;
            case "00018":
                s = s + "This indicates that an attempt was made to reference a non-existent sector of parallel flash memory.";
                break;
            case "00019":
                s = s + "This indicates an attempt is being made to program code into a non-existent region of parallel flash memory.";
                break;
            case "00020":
                s = s + "This indicates a checksum failure with a received binary file.";
                break;
            case "00021":
                s = s + "This indicates that the number of bytes received for a binary file does not match the size field within the file header.";
                break;
            case "00022":
                s = s + "This indicates the parallel flash memory timed out during an erase or a program operation.";
                break;
            case "00023":
                s = s + "This indicates that an area of flash memory to be written to is not erased.";
                break;
            case "00024":
                s = s + "This indicates that the file is out of bounds of available parallel flash memory.";
                break;
            case "00025":
                s = s + "This indicates the binary file to be written was built for an address\nmode different from that currently in effect with the CPU.";
                break;
            case "00026":
                s = s + "This will be returned in response to a request to read or write the serial flash and\nDstLoadr is unable to read the serial flash ID number or does not support that part.";
                break;
            case "00027":
                s = s + "This indicates that an attempt was made to write past the end of a storage device.";
                break;
        }
        }
        catch
        {
        }
        return s;

        }

        /// <summary>
        /// Copies from the source's current position in 256-byte chunks until a read returns 0 or
        /// cancellation is requested. Each written chunk is added to bytesCopied and followed by a
        /// Progress event.
        /// </summary>
        public void Copy(SerialPort target, Stream source)
        {
            int bytesRead = 256;
            byte[] buffer = new byte[256];
            while (bytesRead > 0)
            {
                if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                    break;
                bytesRead = source.Read(buffer, 0, 256);
                if (bytesRead > 0)
                {
                    target.Write(buffer, 0, bytesRead);
                    bytesCopied += bytesRead;
                    if (Progress != null)
                        Progress(this, new ProgressEventArgs((int)source.Position, (int)source.Length));
                }
            }
        }

        /// <summary>
        /// Runs the same loop as the SerialPort overload, but writes to any Stream.
        /// </summary>
        public void Copy(Stream target, Stream source)
        {
            int bytesRead = 256;
            byte[] buffer = new byte[256];
            while (bytesRead > 0)
            {
                if ((CheckCancelStatus != null) && (CheckCancelStatus()))
                    break;

                bytesRead = source.Read(buffer, 0, 256);
                if (bytesRead > 0)
                {
                    target.Write(buffer, 0, bytesRead);
                    bytesCopied += bytesRead;
                    if (Progress != null)
                        Progress(this, new ProgressEventArgs((int)source.Position, (int)source.Length));
                }
            }
        }
        // Reads only a certain number of bytes from a stream
        public void Copy(Stream target, Stream source, int length)
        {
            // Makes a single Read call. If it returns fewer than length bytes, only those are
            // copied and no further reads are made. A zero result copies nothing and raises no
            // progress.
            byte[] buffer = new byte[length];
            int bytesRead = source.Read(buffer, 0, length);
            if (bytesRead > 0)
            {
                MemoryStream memStream = new MemoryStream(buffer, 0, bytesRead);
                memStream.CopyTo(target);
                bytesCopied += bytesRead;
                if (Progress != null)
                    Progress(this, new ProgressEventArgs((int)source.Position, (int)source.Length));
            }
        }
        /// <summary>
        /// Writes one Intel HEX record: ':', then the byte count, the 16-bit address, the record
        /// type and the data, all in hex. A final checksum makes all these bytes sum to 0 modulo
        /// 256. Example: the end-of-file record (no data, address 0, type 1) sums to 1, so its
        /// checksum is 0xFF and the line is ":00000001FF" plus CRLF.
        /// </summary>
        private void WriteHexLine(Stream target, int offset, byte recordType, byte[] data)
        {
            target.WriteByte((byte)':');

            string line = String.Format("{0:X2}{1:X4}{2:X2}", data.Length, offset, recordType);

            byte sum = (byte)(data.Length);
            byte ofh = (byte)((offset >> 8) & 255);
            byte ofl = (byte)(offset & 255);

            byte checksum = (byte)(sum + ofh + ofl + recordType);

            for (int i = 0; i < data.Length; i++)
            {
                line += String.Format("{0:X2}", data[i]);
                checksum += data[i];
            }

            // When the byte sum is already 0, 256 - 0 cast to a byte is 0, so the checksum still
            // fits in two digits.
            line += String.Format("{0:X2}", (byte)(256 - checksum));

            line += "\r\n";

            // After the colon, the line holds only hex digits and CRLF, so each character fits in
            // one byte.
            for (int i = 0; i < line.Length; i++)
                target.WriteByte((byte)(line[i]));
        }
        /// <summary>
        /// Writes an extended-address record (type 04, address 0) whose two data bytes come from
        /// Record. It is written before each segment's data records.
        /// </summary>
        private void WriteHexLineELAR(Stream target, int Record)
        {
            byte[] data = new byte[2];
            data[0] = (byte)(Record >> 16);
            data[1] = (byte)(Record);
            WriteHexLine(target, 0, 0x04, data);
        }

        /// <summary>
        /// Converts the whole source, from position 0, into Intel HEX. Each segment starts with a
        /// type-04 record, followed by 32-byte data records whose addresses begin at offset, and
        /// the output ends with the end-of-file record. Example with offset 0 and 70000 bytes:
        /// segment 0 gets 2048 full records and the address reaches 65536. It then wraps to 0 with
        /// record 1, and segment 1 gets 139 full records plus one of 16 bytes.
        /// </summary>
        public void BinToHex(Stream target, Stream source, int offset)
        {
            int record = 0;
            int ofs = offset;
            int segmentLine = 32;
            source.Position = 0;

            // The outer loop repeats only after a full 32-byte read. A source that ends exactly at
            // a segment boundary therefore still gets one more type-04 record, with no data,
            // before the end record.
            while (segmentLine == 32)
            {
                if (CheckCancelStatus != null && CheckCancelStatus())
                    break;

                // Extended Load Address Record
                WriteHexLineELAR(target, record);

                while (segmentLine == 32 && ofs < 65536)
                {
                    byte[] nextBytes = new byte[32];
                    segmentLine = source.Read(nextBytes, 0, 32);
                    // Take trims the record to the bytes actually read, so a short last record
                    // carries only real data.
                    if (segmentLine > 0) WriteHexLine(target, ofs, 0x00, nextBytes.Take(segmentLine).ToArray());
                    ofs += segmentLine;
                }

                // Only a full segment moves on to the next one, and ofs then restarts at 0, not at
                // the starting offset.
                if (ofs >= 65536)
                {
                    ofs = 0;
                    record++;
                }
            }

            // End Of File Record
            WriteHexLine(target, 0, 0x01, new byte[0]);
        }

    }
}
