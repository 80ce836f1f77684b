/*
 * Holds one file pairing: a source and a destination path, plus a source and a destination file
 * name. All four are plain get/set properties over fields that start as empty strings, and
 * assigned values are not checked.
 */
namespace PCBL
{
    class VerFile
    {
        private string srcFile = "";
        private string destFile = "";
        private string srcFName = "";
        private string destFName = "";

        public VerFile()
        {
        }

        public string SrcFile
        {
            get { return srcFile; }
            set { srcFile = value; }
        }
        public string DestFile
        {
            get { return destFile; }
            set { destFile = value; }
        }
        public string SrcFName
        {
            get { return srcFName; }
            set { srcFName = value; }
        }
        public string DestFName
        {
            get { return destFName; }
            set { destFName = value; }
        }

    }
}
