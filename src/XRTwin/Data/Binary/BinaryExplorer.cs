/*
 * Reads a binary file in order through a sliding in-memory window. The constructor parses a
 * 10-byte file header, a 32-bit size and three 16-bit version parts. After that, chunk headers,
 * type-specific special headers and raw byte ranges are read from one reused buffer. Each read
 * first calls TryRead, which reloads the window from the current logical position when the
 * requested bytes do not fit. An optional callback is told about each reload, with the last
 * headers read.
 */
using System;
using System.IO;
using UnityEngine;
using BitConverter = System.BitConverter;

namespace XRTwin.Data.Binary
{
    public class BinaryExplorer : IDisposable
    {
        /// <summary>
        /// Thrown by ReadRawData when one request is larger than DESIRED_WINDOW_SIZE, because a
        /// returned segment must lie inside a single window.
        /// </summary>
        public class RequestSizeTooBigException : Exception
        {
            public RequestSizeTooBigException(int p_windowSize, uint p_amount) : base(
                $"Asked {p_amount} amount of bytes but current buffer size is {p_windowSize}")
            {
            }
        }

        /// <summary>
        /// p_call names the reading method and its byte count. ReadHeader passes null for both
        /// headers, and ReadSpecialHeader passes null for the special header.
        /// </summary>
        public delegate void WindowMovedHandler(string p_call, ChunkHeader? p_header,
            ISpecialHeader p_specialHeader);

        /// <summary>
        /// 50 * 1024 * 1024 = 52,428,800 bytes. The field is static and writable, so a change
        /// affects later window allocations and the ReadRawData limit of every instance.
        /// </summary>
        public static int DESIRED_WINDOW_SIZE = 50 * 1024 * 1024; // DESIRED { 50 MB }
        public const int HEADER_SIZE = 10;

        #region Constructions

        /// <summary>
        /// Header layout: a 32-bit size at byte 0, then 16-bit major, minor and patch parts at
        /// bytes 4, 6 and 8, ending at byte 10.
        /// </summary>
        private const int SIZE_OFFSET = 0;
        private const int MAJOR_OFFSET = 4;
        private const int MINOR_OFFSET = 6;
        private const int PATCH_OFFSET = 8;

        #endregion

        #region Debugging

        private bool m_hasDelegate;
        private WindowMovedHandler m_onWindowMoved;

        #endregion

        #region Delegates

        /// <summary>
        /// Current position of the buffer.
        /// </summary>
        public uint FilePosition => m_bufferFilePosition + m_bufferPosition;

        /// <summary>
        /// Size of the whole file.
        /// </summary>
        public uint FileSize => (uint) m_fileStream.Length;

        /// <summary>
        /// Buffer data.
        /// </summary>
        public ref byte[] Content => ref m_bufferContent;

        /// <summary>
        /// Size of the file stored in the 10-byte header.
        /// </summary>
        public uint DataModelSize => m_hierarchySize;

        /// <summary>
        /// Version of the file stored in the header.
        /// </summary>
        public Version SceneVersion => m_version;

        #endregion
        #region File
        private readonly FileStream m_fileStream;
        /// <summary>
        /// Null when the major, minor and patch parts all equal the low 16 bits of the size field.
        /// </summary>
        private readonly Version m_version;
        private readonly uint m_hierarchySize;

        #endregion

        #region Buffering

        /// <summary>
        /// Allocated at full capacity by the constructor, or on the first load at the smaller of
        /// the remaining length and the capacity. Later loads refill this same array, so segments
        /// from ReadRawData change after a reload.
        /// </summary>
        private byte[] m_bufferContent;
        private uint m_bufferPosition;
        /// <summary>
        /// Count of valid bytes, which can be less than the array length near the end of the file.
        /// </summary>
        private uint m_bufferSize;
        /// <summary>
        /// File offset of the window's first byte. FilePosition adds m_bufferPosition to it.
        /// </summary>
        private uint m_bufferFilePosition;

        #endregion

        #region Printing Debug Info

        /// <summary>
        /// ReadHeader clears the special header, so the callback never pairs a new chunk with an
        /// earlier chunk's special header.
        /// </summary>
        private ChunkHeader? m_lastHeader;
        private ISpecialHeader m_lastSpecialHeader;

        /// <summary>
        /// Constructs a new <see cref="BinaryExplorer"/> object.
        /// </summary>
        /// <param name="p_path">Path of the file.</param>
        /// <param name="p_onWindowMovedDelegate">Delegate function to get called everytime window moves.</param>
        public BinaryExplorer(string p_path, WindowMovedHandler p_onWindowMovedDelegate = null, bool p_loadWindow = true)
        {
            m_fileStream = File.OpenRead(p_path);

            m_hasDelegate = p_onWindowMovedDelegate != null;
            m_onWindowMoved = p_onWindowMovedDelegate;

            m_lastHeader = null;
            m_lastSpecialHeader = null;

            #region Read Header

            // A file shorter than 10 bytes throws here, before the size and version are parsed.
            byte[] l_headerContent = new byte[HEADER_SIZE];
            if (m_fileStream.Read(l_headerContent, 0, HEADER_SIZE) != HEADER_SIZE)
            {
                throw new Exception("File is smaller than header size.");
            }

            // BitConverter uses the machine's byte order, which is little-endian on common
            // platforms.
            m_hierarchySize = BitConverter.ToUInt32(l_headerContent, SIZE_OFFSET);
            m_version = new Version(BitConverter.ToUInt16(l_headerContent, MAJOR_OFFSET),
                BitConverter.ToUInt16(l_headerContent, MINOR_OFFSET),
                BitConverter.ToUInt16(l_headerContent, PATCH_OFFSET));

            // If every bit of version is equal to size basically, the file hasn't had updated till now.
            ushort l_masterVersion = (ushort) m_hierarchySize;
            // Example: a size field of 0x00050003 has a low half of 3, so a stored 3.3.3 is
            // dropped and SceneVersion returns null, while 3.3.4 is kept.
            if (m_version.Major == l_masterVersion && m_version.Minor == l_masterVersion &&
                m_version.Build == l_masterVersion)
            {
                m_version = null;
            }

            #endregion

            // Buffer initialization
            m_bufferFilePosition = HEADER_SIZE;
            // With p_loadWindow false the array stays null and m_bufferSize stays 0. The first
            // non-empty read then allocates and loads the window through TryRead, and FilePosition
            // already reports 10.
            if (p_loadWindow)
            {
                m_bufferContent = new byte[DESIRED_WINDOW_SIZE];
                LoadWindow();
            }
        }

        /// <summary>
        /// The stream's current position becomes the new window offset, and the in-window offset
        /// restarts at 0.
        /// </summary>
        private void LoadWindow()
        {
            m_bufferPosition = 0;

            m_bufferFilePosition = (uint) m_fileStream.Position;
            // Near the end of the file the request shrinks. For example, 30 bytes left gives a
            // 30-byte read.
            int l_requestedSize = (int) Math.Min(m_fileStream.Length - m_fileStream.Position, DESIRED_WINDOW_SIZE);

            if (m_bufferContent == null || m_bufferContent.Length == 0)
            {
                m_bufferContent = new byte[l_requestedSize];
            }

            m_bufferSize = (uint) m_fileStream.Read(m_bufferContent, 0, l_requestedSize);
        }

        /// <summary>
        /// Returns true only on a reload. Example: with 100 valid bytes, offset 95 and a 10-byte
        /// request, the stream moves to window start + 95. Those 5 unread bytes then begin the new
        /// window, so nothing is skipped.
        /// </summary>
        private bool TryRead(uint p_amount)
        {
            if (m_bufferPosition + p_amount > m_bufferSize)
            {
                m_fileStream.Position = m_bufferFilePosition + m_bufferPosition;
                LoadWindow();

                return true;
            }

            return false;
        }

        #endregion
        #region Reading

        /// <summary>
        /// Returns <see cref="ChunkHeader"/> at this location in buffer stream.
        /// </summary>
        /// <returns>Value of <see cref="ChunkHeader"/>.</returns>
        public ChunkHeader ReadHeader()
        {
            // The bytes are made resident before decoding. The callback fires only when a reload
            // happened.
            if (TryRead(ChunkHeader.HEADER_SIZE) && m_hasDelegate)
            {
                m_onWindowMoved($"ReadHeader({ChunkHeader.HEADER_SIZE}bytes)", null, null);
            }

            ChunkHeader l_header = ChunkHeader.Load(ref m_bufferContent, (int) m_bufferPosition);
            m_bufferPosition += ChunkHeader.HEADER_SIZE;
            m_lastHeader = l_header;
            m_lastSpecialHeader = null;

            return l_header;
        }

        /// <summary>
        /// Returns <see cref="ISpecialHeader"/> at this location in buffer stream.
        /// </summary>
        /// <param name="p_type">Type of the special header.</param>
        /// <returns>Value of <see cref="ISpecialHeader"/>.</returns>
        public ISpecialHeader ReadSpecialHeader(ChunkHeader.ChunkType p_type)
        {
            // An unhandled chunk type returns null and consumes no bytes.
            ISpecialHeader l_specialHeader = null;
            switch (p_type)
            {
                case ChunkHeader.ChunkType.FIELD:
                    if (TryRead(FieldSpecialHeader.SIZE) && m_hasDelegate)
                    {
                        m_onWindowMoved($"ReadSpecialHeader({FieldSpecialHeader.SIZE}bytes)", m_lastHeader, null);
                    }

                    l_specialHeader = new FieldSpecialHeader(ref m_bufferContent, (int) m_bufferPosition);
                    m_bufferPosition += FieldSpecialHeader.SIZE;
                    break;

                case ChunkHeader.ChunkType.BEHAVIOUR:
                    if (TryRead(BehaviourSpecialHeader.SIZE) && m_hasDelegate)
                    {
                        m_onWindowMoved($"ReadSpecialHeader({BehaviourSpecialHeader.SIZE}bytes)", m_lastHeader, null);
                    }

                    l_specialHeader = new BehaviourSpecialHeader(ref m_bufferContent, (int) m_bufferPosition);
                    m_bufferPosition += BehaviourSpecialHeader.SIZE;
                    break;

                case ChunkHeader.ChunkType.ENTITY:
                    if (TryRead(EntitySpecialHeader.SIZE) && m_hasDelegate)
                    {
                        m_onWindowMoved($"ReadSpecialHeader({EntitySpecialHeader.SIZE}bytes)", m_lastHeader, null);
                    }

                    l_specialHeader = new EntitySpecialHeader(ref m_bufferContent, (int) m_bufferPosition);
                    m_bufferPosition += EntitySpecialHeader.SIZE;
                    break;
            }

            m_lastSpecialHeader = l_specialHeader;

            return l_specialHeader;
        }

        /// <summary>
        /// Returns a view over the window array, not a copy. Its bytes hold only until a later read
        /// reloads the window.
        /// </summary>
        public ArraySegment<byte> ReadRawData(uint p_amount)
        {
            if (TryRead(p_amount) && m_hasDelegate)
            {
                m_onWindowMoved($"ReadRawData({p_amount}bytes)", m_lastHeader, m_lastSpecialHeader);
            }

            if (p_amount > DESIRED_WINDOW_SIZE)
            {
                throw new RequestSizeTooBigException(DESIRED_WINDOW_SIZE, p_amount);
            }

            ArraySegment<byte> l_data = new ArraySegment<byte>(m_bufferContent, (int) m_bufferPosition, (int) p_amount);
            m_bufferPosition += p_amount;

            return l_data;
        }

        /// <summary>
        /// Skips p_amount.
        /// </summary>
        /// <param name="p_amount">Amount of bytes to skip.</param>
        public void Skip(uint p_amount)
        {
            // A range that does not fit triggers a reload at the current position before the
            // offset advances.
            if (TryRead(p_amount) && m_hasDelegate)
            {
                m_onWindowMoved($"Skip({p_amount}bytes)", m_lastHeader, m_lastSpecialHeader);
            }

            m_bufferPosition += p_amount;
        }

        /// <summary>
        /// Returns false and leaves the position unchanged when the move would pass the end of the
        /// file. The long cast keeps the sum from wrapping in uint.
        /// </summary>
        public bool Move(uint p_amount)
        {
            // Compares the absolute file position against the file length.
            if ((long) m_bufferFilePosition + m_bufferPosition + p_amount > m_fileStream.Length)
            {
                return false;
            }

            m_bufferPosition += p_amount;
            // The fit check uses the already advanced offset.
            if (TryRead(p_amount) && m_hasDelegate)
            {
                m_onWindowMoved($"Skip({p_amount}bytes)", m_lastHeader, m_lastSpecialHeader);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Only the file stream is released.
        /// </summary>
        public void Dispose()
        {
            m_fileStream?.Dispose();
        }
    }
}
