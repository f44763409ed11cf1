/*
 * Text log writer whose constructor creates any missing directory and creates or empties the file.
 * Each write reopens the file in append mode and closes it again, so nothing stays open between
 * calls. Messages are single lines with a severity prefix or an indent, and titles are framed by
 * lines of '#'.
 */
using System.IO;

namespace GARTATRO.Utility
{
    public class LogFile
    {
        private readonly string m_fileName;
        private StreamWriter m_sw;

        public LogFile(string p_logFileName)
        {
            m_fileName = p_logFileName;
            m_fileName = p_logFileName;
            var l_path = Path.GetDirectoryName(p_logFileName);

            // A bare file name has an empty directory part, so no directory is created for it.
            if (!Directory.Exists(l_path) && l_path != "")
                Directory.CreateDirectory(l_path);

            using (m_sw = File.CreateText(m_fileName))
            {
                m_sw.Write("");
            }
        }

        public void WriteWarning(string p_msg)
        {
            WriteMsg("Warning : " + p_msg);
        }

        public void WriteInfo(string p_msg)
        {
            WriteMsg("Information : " + p_msg);
        }

        public void WriteError(string p_msg)
        {
            WriteMsg("Error : " + p_msg);
        }

        public void WriteMsg(string p_msg)
        {
            using (m_sw = File.AppendText(m_fileName))
            {
                m_sw.WriteLine(p_msg);
            }
        }

        public void WriteSubMsg(string p_msg)
        {
            WriteMsg("     " + p_msg);
        }

        /// <summary>
        /// Writes the three framing lines inside one open, so they stay together in the file.
        /// </summary>
        public void WriteTileMsg(string p_title)
        {
            using (m_sw = File.AppendText(m_fileName))
            {
                var dec = "############################################################";
                m_sw.WriteLine(dec);
                m_sw.WriteLine("#### " + p_title);
                m_sw.WriteLine(dec);
            }
        }
    }
}
